using Mirror;

/// <summary>
/// An item lying in the kitchen; an empty-handed player takes it.
/// </summary>
public class GroundItem : InteractableItem
{
    [SyncVar] public Item item;

    [Server]
    public override void Interact(NetworkGamePlayer interactingPlayer)
    {
        if (interactingPlayer.item.ID != Item.ItemID.EMPTY)
        {
            return;
        }
        interactingPlayer.item = item;
        NetworkServer.Destroy(gameObject);
    }

    public override string GetDisplayText(NetworkGamePlayer interactingPlayer)
    {
        if (interactingPlayer.item.ID != Item.ItemID.EMPTY)
        {
            return "";
        }
        return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to pick up " + item.ID;
    }
}
