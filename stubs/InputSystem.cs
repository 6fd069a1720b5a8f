// Stand-in for Unity's Input System (UnityEngine.InputSystem): not the package, only the actions,
// bindings and overrides that the game uses, and a device side that the host presses controls on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            public bool started, performed, canceled;
        }

        static readonly Vector2[] compositeParts = { new Vector2(0, 1), new Vector2(0, -1), new Vector2(-1, 0), new Vector2(1, 0) };
        public readonly string name;
        public InputActionMap actionMap;
        public event Action<CallbackContext> started, performed, canceled;
        internal readonly string[] bindings, overrides;

        /// <summary>
        /// Four bindings make a 2D composite: up, down, left, right.
        /// </summary>
        public InputAction(string name, params string[] bindings)
        {
            this.name = name;
            this.bindings = bindings;
            overrides = new string[bindings.Length];
        }

        public bool enabled => InputSystem.enabledActions.Contains(this);

        internal string EffectivePath(int index) => overrides[index] ?? bindings[index];

        public void Enable()
        {
            if (!enabled)
            {
                InputSystem.enabledActions.Add(this);
            }
        }

        public void Disable() => InputSystem.enabledActions.Remove(this);

        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 value = new Vector2(0, 0);
            for (int i = 0; i < bindings.Length && enabled; i++)
            {
                if (InputSystem.controls.TryGetValue(EffectivePath(i), out Vector2 control))
                {
                    value += bindings.Length == 4 ? compositeParts[i] : control;
                }
            }
            return (TValue)(object)value;
        }

        public string GetBindingDisplayString()
        {
            string path = EffectivePath(0);
            string control = path.Substring(path.LastIndexOf('/') + 1);
            return char.ToUpperInvariant(control[0]) + control.Substring(1);
        }

        void Raise(Action<CallbackContext> callbacks, CallbackContext context)
        {
            try
            {
                callbacks?.Invoke(context);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        internal void Press()
        {
            Raise(started, new CallbackContext { started = true });
            Raise(performed, new CallbackContext { performed = true });
        }

        internal void Release() => Raise(canceled, new CallbackContext { canceled = true });
    }

    public class InputActionMap
    {
        public readonly string name;
        public readonly InputAction[] actions;

        public InputActionMap(string name, params InputAction[] actions)
        {
            this.name = name;
            this.actions = actions;
            foreach (InputAction action in actions)
            {
                action.actionMap = this;
            }
        }

        public void Enable() => Array.ForEach(actions, a => a.Enable());

        public void Disable() => Array.ForEach(actions, a => a.Disable());
    }

    public interface IInputActionCollection2 : IEnumerable<InputAction> {}

    public static class InputActionRebindingExtensions
    {
        /// <summary>
        /// Reads overrides saved as {"bindings":[{"action":"Map/Action","path":"&lt;Device&gt;/control"}]};
        /// each replaces the action's first binding.
        /// </summary>
        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json, bool removeExisting = true)
        {
            if (removeExisting)
            {
                foreach (InputAction action in actions)
                {
                    Array.Clear(action.overrides);
                }
            }
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            foreach (JsonElement binding in JsonDocument.Parse(json).RootElement.GetProperty("bindings").EnumerateArray())
            {
                foreach (InputAction action in actions.Where(a => a.actionMap.name + "/" + a.name == binding.GetProperty("action").GetString()))
                {
                    action.overrides[0] = binding.GetProperty("path").GetString();
                }
            }
        }
    }

    /// <summary>
    /// The device side: a control held by its path, a 2D control with its value.
    /// </summary>
    public static class InputSystem
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static readonly Dictionary<string, Vector2> controls = new Dictionary<string, Vector2>();

        /// <summary>
        /// Stand-in only: holds the control and starts and performs each enabled action bound to it.
        /// </summary>
        public static void Press(string path, Vector2 value)
        {
            controls[path] = value;
            foreach (InputAction action in BoundTo(path))
            {
                action.Press();
            }
        }

        /// <summary>
        /// Stand-in only: lets the control go and cancels each enabled action bound to it.
        /// </summary>
        public static void Release(string path)
        {
            controls.Remove(path);
            foreach (InputAction action in BoundTo(path))
            {
                action.Release();
            }
        }

        static List<InputAction> BoundTo(string path) => enabledActions.Where(a => Enumerable.Range(0, a.bindings.Length).Any(i => a.EffectivePath(i) == path)).ToList();
    }
}
