/*
 * A station that forwards whatever the player holds to the game as a TurnInEvent, showing a prompt
 * only when the item matches lookingForID.
 */
using Mirror;
using UnityEngine;

public class TurnIn : InteractableItem
{
    [SerializeField] Game game;
    [SerializeField] Item.ItemID lookingForID;

    [Server]
    public override void Interact(NetworkGamePlayer interactingPlayer)
    {
        // The event is sent for any held item, matching or not, and the player's item is not
        // cleared here.
        game.UpdateGame(new TurnInEvent(interactingPlayer.PlayerNumber, interactingPlayer.item));

    }
	public override string GetDisplayText(NetworkGamePlayer interactingPlayer)
	{
		if(interactingPlayer.item.ID == lookingForID)
		{
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to give to customer";
        }
		return "";
	}
}
/// <summary>
/// Carries a turn-in's player number and item to Game.UpdateGame.
/// </summary>
public class TurnInEvent : MonoBehaviour
{
    public int PlayerNumber;
    public Item item;
    public TurnInEvent(int playerNumber, Item item)
    {
        this.PlayerNumber = playerNumber;
        this.item = item;
    }
}
