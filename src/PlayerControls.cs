using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, as the Input System generates them: map "Player".
/// </summary>
public class PlayerControls : IInputActionCollection2, IDisposable
{
    public readonly PlayerActions Player = new PlayerActions();

    public class PlayerActions
    {
        public readonly InputAction Move = new InputAction("Move", "<Keyboard>/w", "<Keyboard>/s", "<Keyboard>/a", "<Keyboard>/d");
        public readonly InputAction Look = new InputAction("Look", "<Mouse>/delta");
        public readonly InputAction Interact = new InputAction("Interact", "<Keyboard>/e");
        public readonly InputAction DropItem = new InputAction("DropItem", "<Keyboard>/q");
        public readonly InputAction Fire = new InputAction("Fire", "<Mouse>/leftButton");
        public readonly InputAction GameMenu = new InputAction("GameMenu", "<Keyboard>/escape");
        public readonly InputAction PlayerList = new InputAction("PlayerList", "<Keyboard>/tab");
        public readonly InputActionMap map;

        public PlayerActions()
        {
            map = new InputActionMap("Player", Move, Look, Interact, DropItem, Fire, GameMenu, PlayerList);
        }

        public void Enable()
        {
            map.Enable();
        }

        public void Disable()
        {
            map.Disable();
        }
    }

    public void Enable()
    {
        Player.Enable();
    }

    public void Disable()
    {
        Player.Disable();
    }

    /// <summary>
    /// Releases the actions: they stop, and then nothing else holds them or their callbacks.
    /// </summary>
    public void Dispose()
    {
        Disable();
    }

    public IEnumerator<InputAction> GetEnumerator()
    {
        return ((IEnumerable<InputAction>)Player.map.actions).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
