/*
 * Networked taco built on the server by adding beef, then lettuce, then three portions of shredded
 * cheese, each accepted step consuming the player's held item. Status and cheese count are
 * SyncVars whose hooks turn on the matching mesh renderers. Status changes also report a TacoEvent
 * to the Game found when the server starts. When CanPickUp is set, interacting with any other item
 * picks the taco up as a TACO item whose DisplayLevel counts the built layers, and this network
 * object is destroyed.
 */
using Mirror;
using UnityEngine;

public class Taco : InteractableItem
{
	public enum Status { NONE, BEEF, LETTUCE, CHEESE };
    [SerializeField] private MeshRenderer Beef;
    [SerializeField] private MeshRenderer Lettuce; 
    [SerializeField] private MeshRenderer[] Cheese = new MeshRenderer[3];

    public bool CanPickUp;

	/// <summary>
	/// Set by OnStartServer and only on the server; it stays null if the scene has no root object
	/// named GameHandler.
	/// </summary>
	private Game game;

    /// <summary>
    /// Runs on every client and the server when the value changes; the hook's [ServerCallback] keeps
    /// game events to one per change.
    /// </summary>
    [SyncVar(hook = nameof(HandleLevelChangeServer))]
    public Status CurrentStatus; 

    public const Status Taco_Ready = Status.CHEESE; 
    [SyncVar(hook = nameof(HandleCheeseAmountChange))]
    private int numCheese;

    /// <summary>
    /// Recorded at the start of Interact so the event sent from the status hook names the player
    /// who caused the change; it is -1 until anyone interacts.
    /// </summary>
    private int lastPlayerToInteract = -1;

    private NetworkManagerMK room;

    private NetworkManagerMK Room
    {
        get
        {
            if (room != null) { return room; }
            return room = NetworkManager.singleton as NetworkManagerMK;
        }
    }

    /// <summary>
    /// Applies the state already synced at spawn, so a joining client shows every layer reached so
    /// far.
    /// </summary>
    public override void OnStartClient()
    {
        Beef.enabled = CurrentStatus >= Status.BEEF;
        Lettuce.enabled = CurrentStatus >= Status.LETTUCE;
        Cheese[0].enabled = numCheese >= 1;
        Cheese[1].enabled = numCheese >= 2;
        Cheese[2].enabled = numCheese >= 3;
        
    }

    public override void OnStartServer()
	{
        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        foreach (var rootObj in scene.GetRootGameObjects())
        {
            if(rootObj.name == "GameHandler")
			{
				game = rootObj.GetComponent<Game>();
				return;
			}
        }
	}
    [ServerCallback]
    private void HandleLevelChangeServer(Status oldLevel, Status newLevel)
    {
        game.UpdateGame(new TacoEvent(TacoEvent.Type.STATUSCHAGE, lastPlayerToInteract, this));
        // Forwards to the ClientRpc so that clients enable the renderers for the new status.
        HandleLevelChangeClient(oldLevel, newLevel);
    }
    private void HandleCheeseAmountChange(int oldLevel, int newLevel)
    {
        // Counts of up to three enable that many cheese renderers, so 2 turns on Cheese[0] and
        // Cheese[1]; nothing is ever disabled.
        if (newLevel - 1 < 3)
        { 
            for(int i = 0; i < newLevel; i++)
            { 
                Cheese[i].enabled = true; 
            } 
        } 
    }

    [ClientRpc]
    private void HandleLevelChangeClient(Status oldLevel, Status newLevel)
    {
        if (newLevel >= Status.BEEF)
        {
            Beef.enabled = true;
           
        }

        if (newLevel >= Status.LETTUCE)
        {
            Lettuce.enabled = true;
            
        }
    }
    [Server]
    public void UpdateCheeseAmount() 
    {
        numCheese = numCheese + 1; 
        // Only the third portion advances the status, and this assignment fires the status hook.
        if (numCheese == 3) 
        { 
            CurrentStatus = Status.CHEESE; 
        }
    }


    [Server]
    public override void Interact(NetworkGamePlayer interactingPlayer)
    {
        lastPlayerToInteract = interactingPlayer.PlayerNumber;

        switch (interactingPlayer.item.ID)
        {
            case Item.ItemID.BEEF:
                // An ingredient given out of order returns early, so the player keeps it and no
                // event is sent.
                if(CurrentStatus != Status.NONE) { return; }  
                CurrentStatus = Status.BEEF;
                interactingPlayer.ClearItem();

                break;
            case Item.ItemID.LETTUCE:
                if (CurrentStatus != Status.BEEF) { return; }
                CurrentStatus = Status.LETTUCE;
                interactingPlayer.ClearItem();

                break;
            case Item.ItemID.SHREDDED_CHEESE:
                if (CurrentStatus != Status.LETTUCE) { return; }
                UpdateCheeseAmount();
                game.UpdateGame(new TacoEvent(TacoEvent.Type.CHEESEADD, interactingPlayer.PlayerNumber, this));
                interactingPlayer.ClearItem();
                break;
            default:
                // Whatever the player holds is replaced by the taco.
                if (!CanPickUp) { return; }
                Item item = new Item(Item.ItemID.TACO);
				item.DisplayLevel = 0;

				// Example: LETTUCE with 2 cheese gives 1 + 1 + 2 = 4; a full taco gives 1 + 1 + 3
				// = 5.
				if (CurrentStatus >= Status.BEEF)
				{
					item.DisplayLevel += 1;
				}
                if(CurrentStatus >= Status.LETTUCE)
				{
                    item.DisplayLevel += 1;
                }
                item.DisplayLevel += numCheese;

                interactingPlayer.item = item;
                NetworkServer.Destroy(this.gameObject);
                break;
        }
    }
	/// <summary>
	/// The put-on prompt depends only on the held item, not on whether the current status would
	/// accept it.
	/// </summary>
	public override string GetDisplayText(NetworkGamePlayer interactingPlayer)
	{
		if (interactingPlayer.item.GetData().CanPutOnFood)
		{
			return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to put on taco";

		}
		if (CanPickUp)
		{
            return "Press " + interactingPlayer.playerControls.Player.Interact.GetBindingDisplayString() + " to pick up Taco";

        }
        return "";
	}
}
