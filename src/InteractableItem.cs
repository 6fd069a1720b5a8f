using Mirror;

/// <summary>
/// Something in the kitchen that a player can look at and interact with.
/// </summary>
public abstract class InteractableItem : NetworkBehaviour
{
    public abstract void Interact(NetworkGamePlayer interactingPlayer);

    public abstract string GetDisplayText(NetworkGamePlayer interactingPlayer);

    public virtual void HoldInteract(NetworkGamePlayer interactingPlayer) {}

    public virtual void PunchInteract(NetworkGamePlayer interactingPlayer) {}
}
