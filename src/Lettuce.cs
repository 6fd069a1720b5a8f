using Mirror;
using UnityEngine;

/// <summary>
/// A lettuce head: cut with the kitchen knife, it drops a lettuce after its item's MAXCUTS cuts.
/// </summary>
public class Lettuce : InteractableItem
{
    [SerializeField] GroundItem groundItemPrefab;
    Item lettuce = new Item(Item.ItemID.LETTUCE);

    public override void Interact(NetworkGamePlayer interactingPlayer) {}

    [Server]
    public override void PunchInteract(NetworkGamePlayer interactingPlayer)
    {
        if (interactingPlayer.item.ID != Item.ItemID.KITCHEN_KNIFE)
        {
            return;
        }
        lettuce.NumTimesCut += 1;
        if (lettuce.NumTimesCut < lettuce.GetData().MAXCUTS)
        {
            return;
        }

        GroundItem cutLettuce = Instantiate(groundItemPrefab);
        cutLettuce.item = new Item(Item.ItemID.LETTUCE);
        cutLettuce.transform.position = transform.position + transform.forward;
        NetworkServer.Spawn(cutLettuce.gameObject);
        lettuce = new Item(Item.ItemID.LETTUCE);
    }

    public override string GetDisplayText(NetworkGamePlayer interactingPlayer)
    {
        if (interactingPlayer.item.ID != Item.ItemID.KITCHEN_KNIFE)
        {
            return "";
        }
        return "Press " + interactingPlayer.playerControls.Player.Fire.GetBindingDisplayString() + " to cut";
    }
}
