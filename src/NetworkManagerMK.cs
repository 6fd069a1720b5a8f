using Mirror;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's network manager: gives each connection a player while the four slots last, then a spectre.
/// </summary>
public class NetworkManagerMK : NetworkManager
{
    // The name that the local player chose.
    public static string DisplayName;

    [SerializeField] string versionText;
    [SerializeField] Spectre spectrePrefab;

    public string VersionText => versionText;
    public List<NetworkGamePlayer> GamePlayers { get; } = new List<NetworkGamePlayer>();
    public List<Spectre> GameSpectres { get; } = new List<Spectre>();

    public void AddToGamePlayers(NetworkGamePlayer player)
    {
        GamePlayers.Add(player);
    }

    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        if (GamePlayers.Count >= 4)
        {
            NetworkServer.AddPlayerForConnection(conn, Instantiate(spectrePrefab.gameObject));
            return;
        }

        // Its place is the first number that no player holds, so one who leaves frees a slot.
        int playerNumber = 0;
        while (GamePlayers.Exists(p => p.PlayerNumber == playerNumber))
        {
            playerNumber++;
        }
        NetworkGamePlayer player = Instantiate(playerPrefab).GetComponent<NetworkGamePlayer>();
        player.PlayerNumber = playerNumber;
        player.TeamNumber = playerNumber;
        player.CanMove = true;
        player.CanCollide = true;
        player.OnAwake();
        NetworkServer.AddPlayerForConnection(conn, player.gameObject);
        FindObjectOfType<Game>().RespawnPlayer(playerNumber);
    }
}
