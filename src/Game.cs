using Mirror;
using UnityEngine;

/// <summary>
/// The game's rules, on the server: spawning, scoring and what each player is told.
/// </summary>
public class Game : MonoBehaviour
{
    [SerializeField] Transform[] spawnPoints = new Transform[4];

    private NetworkGamePlayer GetPlayer(int playerNumber)
    {
        return (NetworkManager.singleton as NetworkManagerMK).GamePlayers.Find(player => player.PlayerNumber == playerNumber);
    }

    [Server]
    public void RespawnPlayer(int playerNumber)
    {
        NetworkGamePlayer player = GetPlayer(playerNumber);
        player.SetPos(spawnPoints[playerNumber].position);
        player.SetRotation(spawnPoints[playerNumber].rotation);
    }

    /// <summary>
    /// Only a taco is accepted: it scores its DisplayLevel and leaves the player's hands.
    /// </summary>
    [Server]
    public void UpdateGame(TurnInEvent turnInEvent)
    {
        if (turnInEvent.item.ID != Item.ItemID.TACO)
        {
            return;
        }
        NetworkGamePlayer player = GetPlayer(turnInEvent.PlayerNumber);
        player.Score += turnInEvent.item.DisplayLevel;
        player.ClearItem();
    }

    [Server]
    public void UpdateGame(TacoEvent tacoEvent)
    {
        if (tacoEvent.type == TacoEvent.Type.STATUSCHAGE && tacoEvent.taco.CurrentStatus == Taco.Taco_Ready)
        {
            tacoEvent.taco.CanPickUp = true;
        }
        if (tacoEvent.PlayerNumber >= 0)
        {
            GetPlayer(tacoEvent.PlayerNumber).Score += 1;
        }
    }

    [Server]
    public void UpdateGame(CheeseEvent cheeseEvent)
    {
        GetPlayer(cheeseEvent.PlayerNumber).Score += cheeseEvent.amount;
    }

    [Server]
    public void PlayerItemSwitched(NetworkGamePlayer player, Item item)
    {
        player.ChangeTopText(item.ID == Item.ItemID.EMPTY ? "" : "Holding " + item.ID);
    }
}
