using Mirror;
using UnityEngine;

/// <summary>
/// A spectator: follows a player's camera, the first player's at start.
/// </summary>
public class Spectre : NetworkBehaviour
{
    NetworkGamePlayer followedPlayer;

    private NetworkManagerMK Room => NetworkManager.singleton as NetworkManagerMK;

    public override void OnStartClient()
    {
        Room.GameSpectres.Add(this);
        if (Room.GamePlayers.Count > 0)
        {
            followedPlayer = Room.GamePlayers[0];
        }
    }

    private void LateUpdate()
    {
        if (followedPlayer != null)
        {
            transform.position = followedPlayer.playerCamera.transform.position;
            transform.eulerAngles = followedPlayer.playerCamera.transform.eulerAngles;
        }
    }

    /// <summary>
    /// Moves on to the next player when the one at index, who is leaving, is the one followed.
    /// </summary>
    public void ForceNextCamera(int index)
    {
        if (Room.GamePlayers[index] == followedPlayer)
        {
            followedPlayer = Room.GamePlayers[(index + 1) % Room.GamePlayers.Count];
        }
    }
}
