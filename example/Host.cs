using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part: holds the kitchen, hosts the game, runs the frames, presses the typed
/// controls and reads what the local player's screen shows.
/// </summary>
public class Host
{
    public readonly NetworkManagerMK Manager;
    readonly Dictionary<string, NetworkConnectionToClient> clients = new Dictionary<string, NetworkConnectionToClient>();
    static string heldControl;

    public Host()
    {
        Release();
        if (NetworkServer.active)
        {
            NetworkManager.singleton.StopHost();
        }
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            UnityEngine.Object.Destroy(root);
        }
        Manager = Kitchen.Build();
    }

    public NetworkGamePlayer Player => Manager.GamePlayers.Find(p => p.isOwned);

    /// <summary>
    /// The first name hosts; each further name joins as another client, which holds its own name.
    /// </summary>
    public void Start(params string[] names)
    {
        NetworkManagerMK.DisplayName = names[0];
        Kitchen.MainMenu.SetActive(false);
        Manager.StartHost();
        foreach (string name in names.Skip(1))
        {
            NetworkManagerMK.DisplayName = name;
            clients[name] = Manager.ConnectClient();
        }
        NetworkManagerMK.DisplayName = names[0];
        Frames(1);
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
        }
    }

    static void Release()
    {
        if (heldControl != null)
        {
            InputSystem.Release(heldControl);
            heldControl = null;
        }
    }

    /// <summary>
    /// Runs one input line; a control stays held until the next line. False once the host quits.
    /// </summary>
    public bool Do(string line)
    {
        Release();
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int Number(int index, int otherwise) => words.Length > index && int.TryParse(words[index], out int n) ? n : otherwise;
        switch (words.FirstOrDefault())
        {
            case null:
                return true;
            case "quit":
                Manager.StopHost();
                Kitchen.MainMenu.SetActive(true);
                return false;
            case "resume":
                Player.UnpauseGame();
                break;
            case "leave":
                if (words.Length > 1 && clients.Remove(words[1], out NetworkConnectionToClient conn))
                {
                    conn.Disconnect();
                }
                break;
            case "wait":
                Frames(Number(1, 1) - 1);
                break;
            case "delta":
                // The mouse moves this much each frame for the frames given, then rests.
                InputSystem.Press("<Mouse>/delta", new Vector2(Number(1, 0), Number(2, 0)));
                Frames(Number(3, 1));
                InputSystem.Release("<Mouse>/delta");
                break;
            default:
                heldControl = (words[0].EndsWith("Button") ? "<Mouse>/" : "<Keyboard>/") + words[0];
                InputSystem.Press(heldControl, new Vector2(1, 1));
                Frames(Number(1, 1) - 1);
                break;
        }
        Frames(1);
        return true;
    }

    static string Text(object player, string field) => Kitchen.Get<TMP_Text>(player, field).text;

    static string Shown(ItemDisplay display)
    {
        ItemMesh mesh = display.gameObject.GetComponentsInChildren<ItemMesh>().FirstOrDefault();
        if (mesh == null)
        {
            return "nothing";
        }
        MeshRenderer[] layers = mesh.gameObject.GetComponentsInChildren<MeshRenderer>();
        return mesh.gameObject.name + (mesh is TacoMesh ? $", {layers.Count(l => l.enabled)} of {layers.Length} layers" : "")
            + (mesh is SlicedBreadMesh ? $", depth {layers[0].transform.localScale.z:0.00}" : "");
    }

    public string Screen()
    {
        var screen = new StringBuilder();
        if (Kitchen.MainMenu.activeSelf)
        {
            screen.AppendLine("== Main menu ==");
        }
        NetworkGamePlayer you = NetworkServer.active ? Player : null;
        if (you != null)
        {
            Transform camera = you.playerCamera.transform;
            GameObject bar = Kitchen.Get<GameObject>(you, "staminaBar");
            screen.AppendLine($"You: player {you.PlayerNumber} {you.DisplayName}, team {you.TeamNumber}, at {you.transform.position}, turned {you.transform.eulerAngles.y:0}, pitch {camera.eulerAngles.x:0}, camera {(camera.gameObject.activeSelf ? "on" : "off")}");
            screen.AppendLine($"Prompt: {Text(you, "promptText")}");
            screen.AppendLine($"{Text(you, "playerScoreText")} | Top: {Text(you, "topText")} | {Text(you, "versionText")}");
            screen.AppendLine($"Stamina bar: {bar.GetComponent<RectTransform>().sizeDelta.x:0} wide, {bar.GetComponent<Image>().color}");
            screen.AppendLine("Holding: " + Shown(Kitchen.Get<ItemDisplay>(you, "itemFirstPersonDisplay")));
            if (Kitchen.Get<GameObject>(you, "gameMenu").activeSelf)
            {
                screen.AppendLine("== Paused == [Resume]");
            }
            if (Kitchen.Get<GameObject>(you, "playerList").activeSelf)
            {
                TMP_Text[] names = Kitchen.Get<TMP_Text[]>(you, "playerListNames"), scores = Kitchen.Get<TMP_Text[]>(you, "playerListScores");
                screen.AppendLine("Player list: " + string.Join(" | ", names.Select((n, i) => $"{n.text} {scores[i].text}")));
            }
            foreach (NetworkGamePlayer other in Manager.GamePlayers.Where(p => p != you))
            {
                Canvas tag = Kitchen.Get<Canvas>(other, "nameCanvas");
                float tagWidth = Kitchen.Get<RectTransform>(Kitchen.Get<NameTextHandler>(other, "nameTextHandler"), "backgroundImage").sizeDelta.x;
                screen.AppendLine($"Player {other.PlayerNumber} {other.DisplayName}, team {other.TeamNumber}, at {other.transform.position}, holding {other.item.ID}, name tag \"{Text(other, "nameText")}\" {tagWidth:0} wide turned {tag.transform.eulerAngles.y:0}");
            }
            screen.AppendLine($"Spectators: {Manager.GameSpectres.Count}");
        }
        screen.AppendLine($"Cursor: {Cursor.lockState}, {(Cursor.visible ? "visible" : "hidden")}");
        Taco taco = UnityEngine.Object.FindObjectOfType<Taco>();
        if (taco != null)
        {
            screen.AppendLine("Taco station: " + string.Join(" ", taco.gameObject.GetComponentsInChildren<MeshRenderer>().Where(r => r.enabled).Select(r => r.gameObject.name)) + (taco.CanPickUp ? " (ready)" : ""));
        }
        IEnumerable<GroundItem> items = SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<GroundItem>());
        screen.AppendLine("On the ground: " + string.Join(", ", items.Select(g => $"{g.item.ID} at {g.transform.position}")));
        return screen.ToString();
    }
}
