/*
 * Runs one networked player in a Mirror game: the owning client reads input, moves and turns
 * locally, and sends commands, while the server handles stamina, punches, interactions, cheese
 * grating and the spawning of thrown items. SyncVars with hooks (name, team, score, stamina, held
 * item) carry server state back to every client and refresh the visuals and UI there.
 * OnStartAuthority must run before the owner-only paths, because it creates playerControls, which
 * HandleMovement and HandleCameraRotation read. All instances share the manager's GamePlayers
 * list, which the player lists and name-tag rotation iterate, and a lazily found Game that
 * receives item, grating and respawn events.
 */
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

/*
    Documentation: https://mirror-networking.gitbook.io/docs/guides/gameobjects
    API Reference: https://mirror-networking.com/docs/api/Mirror.NetworkBehaviour.html
*/

public class NetworkGamePlayer : NetworkBehaviour
{
    /// <summary>
    /// Activated only on the owning client, but every instance keeps the transform. Server-side
    /// raycasts in the commands aim along this camera's forward, and LateUpdate copies the synced
    /// pitch onto it for instances that are not owned.
    /// </summary>
    [Header("Camera")]
    [SerializeField] public Camera playerCamera;

    /// <summary>
    /// Assigned only in OnStartAuthority, so it stays null on instances without authority;
    /// OnDestroy checks for that.
    /// </summary>
    [Header("Inputs")] public PlayerControls playerControls;

    [Header("Physics")]
    [SerializeField] Rigidbody playerRigidBody;
    /// <summary>
    /// Set on the server through CmdSetDisplayName, which OnStartClient calls; the hook refreshes
    /// the name tag and every player list.
    /// </summary>
    [SerializeField][SyncVar(hook = nameof(HandleNameDisplayUpdate))] public string DisplayName = "Loading...";

    // Player's Skin
    [Header("Visible Third Person")]
    [SerializeField] Renderer[] playerThirdPersonMesh;
    [SerializeField] ItemDisplay itemDisplay;
    [SerializeField] Animator ThirdPersonAnimator;
    [SerializeField] NetworkAnimator ThirdPersonNetworkAnimator;
    [SerializeField] NameTextHandler nameTextHandler;
    /// <summary>
    /// Pitch in degrees, written by the server in CmdHandleCameraRotation after wrapping to 0..360
    /// and clamping to 0..90 or 270..360. LateUpdate applies it to the head, the arms and the
    /// camera of remote copies.
    /// </summary>
    [SyncVar] float headXRotation;
    [SerializeField] PlayerColor playerColor;

    [Header("Moves with Camera X")]
    [SerializeField] GameObject head;
    /// <summary>
    /// These bones get a pitch offset each LateUpdate while the Punch state plays, so the swing
    /// follows where the player looks.
    /// </summary>
    [SerializeField] GameObject[] armBones;

    [Header("Visible First Person")]
    [SerializeField] Renderer[] playerFirstPersonMesh;
    [SerializeField] ItemDisplay itemFirstPersonDisplay;

    // Player's Spawnable Objects
    [Header("SpawnablePrefabs")]
    [SerializeField] GroundItem groundItemPrefab;
    [SerializeField] RiseDough doughBallPrefab;

    // Game Facts
    [Header("Imporant Game Facts")]
    [SyncVar] public int PlayerNumber;
    /// <summary>
    /// Values 0 to 3 each pick a material colour in the hook and in OnStartClient; any other value
    /// leaves the colour unchanged.
    /// </summary>
    [SyncVar(hook=nameof(HandleTeamChange))] public int TeamNumber;
    /// <summary>
    /// The same range is used by the prompt, interact, hold-interact and punch raycasts on both
    /// client and server.
    /// </summary>
    [SerializeField] float raycastLength = 4.0f;
    [SyncVar(hook=nameof(HandleScoreChange))] public int Score = 0;
    /// <summary>
    /// FixedUpdate copies this into detectCollisions only while collisions are off, so once it
    /// turns them on, this code does not turn them back off.
    /// </summary>
    [SyncVar] public bool CanCollide;
    /// <summary>
    /// Checked by HandleMovement, so the owner cannot move until the server sets this.
    /// </summary>
    [SyncVar] public bool CanMove = false;
    /// <summary>
    /// Round-trip time in milliseconds, refreshed on each local punch.
    /// </summary>
    float ping;

    [Header("UI")]
    [SerializeField] TMP_Text playerScoreText;
    [SerializeField] TMP_Text nameText;
    [SerializeField] TMP_Text topText;
    [SerializeField] TMP_Text versionText;
    [SerializeField] TMP_Text promptText;
    [SerializeField] GameObject gameMenu;
    [SerializeField] GameObject playerList;
    [SerializeField] GameObject staminaBar;
    /// <summary>
    /// Indexed by PlayerNumber, so player numbers must fall in 0..3 or the list updates throw an
    /// index exception.
    /// </summary>
    [SerializeField] TMP_Text[] playerListNames = new TMP_Text[4];
    [SerializeField] TMP_Text[] playerListScores = new TMP_Text[4];

    [Header("Sounds")]
    [SerializeField] RandomSound punchSound;

    [Header("Misc")]
    [SerializeField] float moveSpeed = 5f;
    [SerializeField] float sensitivityX = -1.0f;
    [SerializeField] float sensitivityY = 1.0f;
    [SerializeField] Canvas nameCanvas;
    /// <summary>
    /// Owned by the server: it regenerates in FixedUpdate and drops in CmdFire, and can go below
    /// zero, for example 20 - 30 = -10. The hook redraws the stamina bar.
    /// </summary>
    [SyncVar(hook = nameof(HandleStaminaChange))] public float Stamina = MAX_STAMINA;
    public const float MAX_STAMINA = 100f;
    /// <summary>
    /// Each instance keeps its own copy: the server's copy gates CmdFire, and the owner's copy
    /// gates the predicted punch animation. Both count down every physics step.
    /// </summary>
    float punchCoolDown = 0f;
    /// <summary>
    /// Full pixel width of the stamina bar, read once in OnStartClient and used to scale the bar in
    /// HandleStaminaChange.
    /// </summary>
    public float MAX_STAMINA_WIDTH;
    /// <summary>
    /// Server-side flag set by CmdHoldInteract; while true, FixedUpdate calls HoldInteract every
    /// physics step.
    /// </summary>
    private bool isHoldInteracting = false;

    // Item Related
    [SyncVar(hook=nameof(HandleItemChange))] public Item item;

    // Private variables
    public bool isLeader;
    /// <summary>
    /// Cached by GetGame on first successful lookup.
    /// </summary>
    Game game;
    NetworkManagerMK room;

    /// <summary>
    /// Lazily casts the network manager singleton; if the cast gives null, the next access tries
    /// again.
    /// </summary>
    private NetworkManagerMK Room
    {
        get
        {
            if (room != null)
            {
                return room;
            }
            return room = NetworkManager.singleton as NetworkManagerMK;
        }
    }

    public void OnAwake()
    {
        item = new Item(Item.ItemID.EMPTY);
    }

    /// <summary>
    ///     Upon start authority, Player Attributes are initialized to proper values and local client input
    ///         is re-binded to player inputs.
    /// </summary>
    public override void OnStartAuthority()
    {
        // Enable Camera, Initialize References to PlayerControls, Rebind PlayerControls, Initialize Abilities
        playerCamera.gameObject.SetActive(true);
        // Controls are created and the saved rebinds loaded before the map is enabled and the
        // handlers are attached.
        playerControls = new PlayerControls();
        LoadRebinds();
        playerControls.Player.Enable();
        // Interact is attached to all three phases because it tells them apart: started and
        // canceled toggle holding, and performed triggers a single interaction.
        playerControls.Player.Interact.started += Interact;
        playerControls.Player.Interact.performed += Interact;
        playerControls.Player.Interact.canceled += Interact;
        playerControls.Player.DropItem.performed += DropItem;
        playerControls.Player.Fire.performed += Fire;
        playerControls.Player.GameMenu.performed += PauseGame;
        // The player list is shown only while the key is held: started opens it and canceled
        // closes it.
        playerControls.Player.PlayerList.started += OpenPlayerList;
        playerControls.Player.PlayerList.canceled += ClosePlayerList;

        // GetFloat returns 0 for a missing key, so the serialized defaults stay unless a
        // sensitivity was saved. X is negated because HandleCameraRotation subtracts the yaw
        // change.
        if (PlayerPrefs.GetFloat("Sensitivity") != 0)
        {
            sensitivityX = -1 * PlayerPrefs.GetFloat("Sensitivity");
            sensitivityY = 1 * PlayerPrefs.GetFloat("Sensitivity");
        }

        // Lock Cursor
        Cursor.lockState = CursorLockMode.Locked;
        // PauseGame unlocks the cursor and UnpauseGame locks it again.
        Cursor.visible = false;

        // Shut off mesh visible to other players
        itemDisplay.gameObject.SetActive(false);

        // Shut off player name visible to other players
        nameCanvas.gameObject.SetActive(false);

        // The owner hides its own third-person item display and name tag and starts its HUD at
        // zero score.
        playerScoreText.text = "Score: " + 0.ToString();
        versionText.text = Room.VersionText;

        // Late rebind to initial values
        ClearItem();
    }

    /// <summary>
    ///     NetworkBehavior callback upon start client; client's NetworkBehavior is destroyed between scene loads,
    ///         therefore client locally stores a persistent participants list
    /// </summary>
    public override void OnStartClient()
    {
        // Prevent destroy on scene load for self & overwrite old stand-in NetworkBehavior
        DontDestroyOnLoad(this.gameObject);
        // Applies the colour for the team value already synced at spawn; later changes go through
        // HandleTeamChange.
        switch (TeamNumber)
        {
            case 0:
                playerColor.SetPlayerColor(Resources.Load<Material>("Materials/Player-Default").color);
                break;
            case 1:
                playerColor.SetPlayerColor(Resources.Load<Material>("Materials/Player2").color);
                break;
            case 2:
                playerColor.SetPlayerColor(Resources.Load<Material>("Materials/Player3").color);
                break;
            case 3:
                playerColor.SetPlayerColor(Resources.Load<Material>("Materials/Player4").color);
                break;
        }
        versionText.text = Room.VersionText;
        // Add NetworkBehavior to PlayerList
        Room.AddToGamePlayers(this);
        // Collisions stay off until the server sets CanCollide, at which point FixedUpdate
        // switches them on.
        playerRigidBody.detectCollisions = false;

        // Reads the bar's width before any stamina update, because HandleStaminaChange scales
        // against this value.
        MAX_STAMINA_WIDTH = staminaBar.GetComponent<RectTransform>().sizeDelta.x;

        // Server Call To Change DisplayName
        CmdSetDisplayName(NetworkManagerMK.DisplayName);
    }

    /// <summary>
    /// On the server, this finds the leaving player's index in GamePlayers by PlayerNumber before
    /// removing it, so spectators can move their camera off it; if nothing matches, index stays 0.
    /// The held item is then dropped on the ground.
    /// </summary>
    public override void OnStopClient()
    {
        if (isServer)
        {
            int index = 0;
            for (int i = 0; i < Room.GamePlayers.Count; i++)
            {
                if (Room.GamePlayers[i].PlayerNumber == PlayerNumber)
                {
                    index = i;
                }
            }
            foreach (Spectre spectre in Room.GameSpectres)
            {
                spectre.ForceNextCamera(index);
            }
        }
        Room.GamePlayers.Remove(this);
        SrvThrowItemOnGround(true);
    }

    /// <summary>
    /// Only the owning instance has controls to disable and dispose. Removing again is a no-op if
    /// OnStopClient already removed this player.
    /// </summary>
    public void OnDestroy()
    {
        if (playerControls != null)
        {
            playerControls.Player.Disable();
            playerControls.Dispose();
        }
        Room.GamePlayers.Remove(this);
    }

    /// <summary>
    /// Function called on client, requests server to change display name variable
    /// </summary>
    /// <param name="displayName">target display name to change to</param>
    [Server]
    public void SetDisplayName(string displayName)
    {
        // Runs only on the server; the SyncVar hook then updates each client's display.
        DisplayName = displayName;
    }

    /// <summary>
    /// The server regenerates 15 stamina per second and clamps it at the maximum. For example, with
    /// a 0.02 s step it adds 0.3, and from 99.9 the sum 100.2 is replaced by 100.
    /// </summary>
    private void FixedUpdate()
    {
        if (isServer)
        {
            if (Stamina < MAX_STAMINA)
            {
                if (Stamina + (15f * Time.fixedDeltaTime) < MAX_STAMINA)
                {
                    Stamina = Stamina + (15f * Time.fixedDeltaTime);
                }
                else
                {
                    Stamina = MAX_STAMINA;
                }
            }

            if (isHoldInteracting)
            {
                HoldInteract();
            }
        }

        // Goes further below zero without limit; only a positive value blocks punching.
        punchCoolDown -= Time.fixedDeltaTime;

        // Runs on every instance, so each copy of this player turns collisions on once CanCollide
        // arrives.
        if (!playerRigidBody.detectCollisions)
        {
            playerRigidBody.detectCollisions = CanCollide;
        }

        // Regen, hold-interact and collision checks above run for every copy; only the owner reads
        // movement input.
        if (!isOwned)
        {
            return;
        }

        HandleMovement();
    }

    /// <summary>
    ///     NetworkBehaviour callback per frame, handles player movement updates only if has authority.
    /// </summary>
    private void Update()
    {
        // Runs for every player instance on each client, so every name tag turns to face the local
        // viewer.
        RotateNameToMainPlayer();

        if (!isOwned)
        {
            return;
        }

        HandleCameraRotation();
    }

    /// <summary>
    ///     Update player will rotate prior the cameras update, therefore lateupdate on animation is necessary.
    ///         This function updates cameras then enforces player third person visuals to next step in animation.
    /// </summary>
    private void LateUpdate()
    {
        // During the Punch state on layer 0, each arm bone is pitched by minus the head pitch. A
        // downward pitch between 25 and 270 is capped at an offset of 25, so headXRotation 60
        // subtracts only 25.
        if (ThirdPersonAnimator.GetCurrentAnimatorStateInfo(0).IsName("Punch"))
        {
            foreach (GameObject bone in armBones)
            {
                float newRotationX = bone.transform.eulerAngles.x - headXRotation;
                if (headXRotation < 270 && headXRotation > 25)
                {
                    newRotationX = bone.transform.eulerAngles.x - 25;
                }
                bone.transform.eulerAngles = new Vector3(newRotationX, bone.transform.eulerAngles.y, bone.transform.eulerAngles.z);
            }
        }
        // Applied in LateUpdate, after the Animator has posed the bones, so the synced pitch is
        // not overwritten by the animation.
        head.transform.eulerAngles = new Vector3(headXRotation, head.transform.eulerAngles.y, head.transform.eulerAngles.z);

        if (!isOwned)
        {
            // Remote copies have no local mouse input, so their camera pitch is taken from the
            // synced head pitch; the raycasts in this instance's commands then follow that
            // player's aim.
            playerCamera.transform.eulerAngles = new Vector3(headXRotation, playerCamera.transform.eulerAngles.y, playerCamera.transform.eulerAngles.z);
        }
    }

    /// <summary>
    /// Handle Client Inputs Movement: Assumes every NetworkGamePlayer instance contains 1 and only 1 instantiation
    ///     of the inputactions object script. Validates client authority, then sends inputs to server for accurate
    ///     state as well as locally applies inputs for buttery smooth movement.
    /// </summary>
    private void HandleMovement()
    {
        // This method is called from FixedUpdate, and only for the owner.
        if (!CanMove)
            return;

        // Read Movement
        Vector2 inputDirection = playerControls.Player.Move.ReadValue<Vector2>();

        // The server uses this input only to set the animator speed; the position change comes
        // from the Translate below.
        CmdHandleMovement(inputDirection);

        // Convert inputDirection from Local Space to World Space
        Vector3 forward = playerCamera.transform.forward;
        Vector3 right = playerCamera.transform.right;

        // Lock along x and z axis, do not allow player to move or fly in 3D space
        forward.y = 0;
        // Flattening and renormalizing keeps pitch from changing ground speed: a camera looking
        // down still moves the player at full speed forward.
        right.y = 0;

        // Normalize forward and right vectors
        forward = forward.normalized;
        right = right.normalized;

        // Create desired Movement Vector Dir, Apply Speed, then Translate / move player gameobject
        Vector3 forwardMove = inputDirection.y * forward;
        Vector3 rightMove = inputDirection.x * right;
        Vector3 move = forwardMove + rightMove;
        // The animator gets the unscaled magnitude, so a full forward input (0,1) gives 1.
        ThirdPersonAnimator.SetFloat("MoveSpeed", move.magnitude);

        // Scaled by the fixed step because this runs in FixedUpdate: with moveSpeed 5 and a 0.02 s
        // step, full input moves 0.1 units per step.
        move *= moveSpeed * Time.fixedDeltaTime;

        gameObject.transform.Translate(move, Space.World);
    }

    /// <summary>
    /// Server side movement validation. 
    /// </summary>
    /// <param name="inputDirection">Vector2 input direction</param>
    [Command]
    private void CmdHandleMovement(Vector2 inputDirection)
    {
        // Convert inputDirection from Local Space to World Space
        Vector3 forward = playerCamera.transform.forward;
        Vector3 right = playerCamera.transform.right;

        // Lock along x and z axis, do not allow player to move or fly in 3D space
        forward.y = 0;
        right.y = 0;

        // Normalize forward and right vectors
        forward = forward.normalized;
        right = right.normalized;

        // Create desired Movement Vector Dir, Apply Speed, then Translate / move player gameobject
        Vector3 forwardMove = inputDirection.y * forward;
        Vector3 rightMove = inputDirection.x * right;
        Vector3 move = forwardMove + rightMove;
        // Mirrors the client's direction maths only to drive the server's animator parameter; it
        // does not move the transform.
        ThirdPersonAnimator.SetFloat("MoveSpeed", move.magnitude);
    }

    /// <summary>
    /// Controls Client's Camera via Mouse Movements. Updates the camera once per Network Behavior (through Update() ).
    /// </summary>
    private void HandleCameraRotation()
    {
        // Get the current Camera Rotation
        Vector2 inputDirection = playerControls.Player.Look.ReadValue<Vector2>();
        // Position and forward are captured before this frame's rotation, so the prompt raycast
        // below uses the pre-rotation aim.
        var mainPosition = playerCamera.transform.position;
        var mainForward = playerCamera.transform.forward;
        float initRotation = playerCamera.transform.rotation.eulerAngles.x;
        float xRotation = playerCamera.transform.rotation.eulerAngles.x - inputDirection.y * sensitivityY * Time.fixedDeltaTime;

        // eulerAngles.x lies in 0..360, where 0..90 looks down and 270..360 looks up; anything in
        // between is clamped to straight down or straight up, for example 95 to 90 and 265 to 270.
        // A small negative result such as -3 passes through and reads back as 357.
        if (xRotation < 270 && xRotation > 90)
        {
            if (xRotation < 180)
            {
                xRotation = 90;
            }
            if (xRotation >= 180)
            {
                xRotation = 270;
            }
        }

        Vector3 newRotation = new Vector3(xRotation, playerCamera.transform.rotation.eulerAngles.y, playerCamera.transform.rotation.eulerAngles.z);

        playerCamera.transform.eulerAngles = newRotation;

        // Rotate Player in Y dir with Mouse x-axis movement
        Vector3 yRotationChange = new Vector3(0, inputDirection.x * sensitivityX * Time.fixedDeltaTime, 0);
        // Because sensitivityX is negative, subtracting turns positive horizontal input into
        // increasing yaw.
        transform.eulerAngles = transform.eulerAngles - yRotationChange;

        // Validate Player Rotation on Server
        CmdHandleCameraRotation(xRotation, initRotation);

        // Start raycast prompt
        RaycastHit hit;
        // The text is compared before it is assigned, so an unchanged prompt is not rewritten
        // every frame.
        if (!Physics.Raycast(new Ray(mainPosition, mainForward), out hit, raycastLength))
        {
            if (promptText.text != "")
            {
                promptText.text = "";
            }
            return;
        }

        GameObject hitObject = hit.transform.gameObject;
        // Prompts follow a fixed priority: any interactable first, then other players, then a
        // cheese grater only while holding block cheese. Players and the grater are recognised by
        // their object name prefixes.
        if (hitObject.GetComponentInParent<InteractableItem>() != null)
        {
            InteractableItem obj = hitObject.GetComponentInParent<InteractableItem>();
            if (promptText.text != obj.GetDisplayText(this))
            {
                promptText.text = obj.GetDisplayText(this);
            }
        }
        else if (hitObject.name.StartsWith("GamePlayer"))
        {
            if (promptText.text != "Press " + playerControls.Player.Fire.GetBindingDisplayString() + " to punch")
            {
                promptText.text = "Press " + playerControls.Player.Fire.GetBindingDisplayString() + " to punch";
            }
        }
        else if (hitObject.name.StartsWith("Cheese_Grater") && item.ID == Item.ItemID.BLOCK_CHEESE)
        {
            if (promptText.text != "Look up and down to grate")
            {
                promptText.text = "Look up and down to grate";
            }
        }
        else if (promptText. text != "")
        {
            promptText.text = "";
        }
        // End raycast prompt
    }

    /// <summary>
    /// Rotation variables must validate on the server (rotation originates from client, therefore must send to
    ///     server for proper updates on transform).
    /// </summary>
    /// <param name="xRotation">Relative angle (Camera) rotation in X Axis (Up and Down)</param>
    [Command]
    private void CmdHandleCameraRotation(float xRotation, float initXRotation)
    {
        // Non-finite pitch from the client is dropped, so headXRotation and the grating amount
        // keep their last valid values.
        if (float.IsNaN(xRotation) || float.IsInfinity(xRotation))
        {
            return;
        }

        // Keep the rotation within the same pitch range the client allows
        xRotation = Mathf.Repeat(xRotation, 360f);
        if (xRotation < 270 && xRotation > 90)
        {
            if (xRotation < 180)
            {
                xRotation = 90;
            }
            else
            {
                xRotation = 270;
            }
        }

        // Signed shortest difference from the previous synced pitch, so moving from 350 to 10
        // gives 20 rather than -340.
        float rotationChange = Mathf.DeltaAngle(headXRotation, xRotation);

        var mainPosition = playerCamera.transform.position;
        var mainForward = playerCamera.transform.forward;
        headXRotation = xRotation;

        RaycastHit hit;
        // This ray uses the camera pose from the server's copy; on a host the prompt text is
        // cleared just as on the client.
        if (!Physics.Raycast(new Ray(mainPosition, mainForward), out hit, raycastLength))
        {
            if (promptText.text != "")
            {
                promptText.text = "";
            }
            return;
        }

        // Grating needs all three at once: the grater in range, block cheese in hand, and a real
        // pitch change. Looking from 10 to 30 degrees grates 20.
        if (hit.transform.gameObject.name.StartsWith("Cheese_Grater") && item.ID == Item.ItemID.BLOCK_CHEESE && rotationChange != 0)
        {
            ChangeAmountGrated(Abs(rotationChange));
        }
    }

    private void playHitAnimation()
    {
        // Sets the trigger on the local Animator and through the NetworkAnimator, so clients see
        // the hit too; CmdFire calls this on the server for the punched player.
        ThirdPersonAnimator.SetTrigger("Hit");
        ThirdPersonNetworkAnimator.SetTrigger("Hit");
    }

    /// <summary>
    ///     Shuts off player name and item display canvas objects when inside of kitchen cameras
    /// </summary>
    public void TurnThirdPersonOnOff(bool change)
    {
        // Both the item display and the name tag are toggled together.
        itemDisplay.gameObject.SetActive(change);
        nameCanvas.gameObject.SetActive(change);
    }

    /// <summary>
    /// Handle Interact Used by the client
    /// </summary>
    private void Interact(InputAction.CallbackContext context)
    {
        // A press sends started, then performed, and a release sends canceled, so the server's
        // hold flag spans the whole press.
        if (context.started)
        {
            CmdHoldInteract(true);
        }
        if (context.canceled)
        {
            CmdHoldInteract(false);
        }

        if (!context.performed)
        {
            return;
        }

        CmdInteract();
    }

    /// <summary>
    /// Server side interaction: throws instant rise dough if held, otherwise interacts with the
    ///   item the player is looking at.
    /// </summary>
    [Command]
    private void CmdInteract()
    {
        var mainPosition = playerCamera.transform.position;
        var mainForward = playerCamera.transform.forward;

        // Instant rise dough is thrown along the aim without a raycast. SrvSpawnDoughBall checks
        // the ID again, and the item is cleared afterwards.
        if (item.ID == Item.ItemID.INSTANT_RISE_DOUGH)
        {
            SrvSpawnDoughBall(mainForward);
            ClearItem();
            return;
        }

        RaycastHit hit;
        if (!Physics.Raycast(new Ray(mainPosition, mainForward), out hit, raycastLength))
        {
            return;
        }

        GameObject objHit = hit.transform.gameObject;
        // Only objects with an InteractableItem on them or a parent react; anything else hit is
        // ignored.
        if (objHit.GetComponentInParent<InteractableItem>() != null)
        {
            objHit.GetComponentInParent<InteractableItem>().Interact(this);
        }
    }

    [Command]
    private void CmdHoldInteract(bool started)
    {
        // Read each physics step by FixedUpdate on the server.
        isHoldInteracting = started;
    }

    [Server]
    private void HoldInteract()
    {
        // Called every physics step while the hold flag is set, so HoldInteract on the target
        // repeats for as long as the button is held.
        var mainPosition = playerCamera.transform.position;
        var mainForward = playerCamera.transform.forward;

        RaycastHit hit;
        if (!Physics.Raycast(new Ray(mainPosition, mainForward), out hit, raycastLength))
        {
            return;
        }

        GameObject objHit = hit.transform.gameObject;
        if (objHit.GetComponentInParent<InteractableItem>() != null)
        {
            objHit.GetComponentInParent<InteractableItem>().HoldInteract(this);
        }
    }

    public void DropItem(InputAction.CallbackContext context)
    {
        if (!context.performed)
        {
            return;
        }

        // Skipping an empty hand avoids sending a command; SrvThrowItemOnGround also returns early
        // when empty.
        if (item.ID == Item.ItemID.EMPTY)
        {
            return;
        }

        ThrowItemOnGround(true);
    }

    public void Fire(InputAction.CallbackContext context)
    {
        if (!context.performed)
        {
            return;
        }

        // The command is sent before the local checks; the server applies its own stamina and
        // cooldown rules. The code below only predicts the animation and cooldown locally.
        CmdFire();

        // Uses the synced stamina and the local cooldown, so a punch the server would refuse is
        // not animated.
        if (Stamina < 0f || punchCoolDown > 0f)
        {
            return;
        }

        ping = (float)NetworkTime.rtt * 1000;

        // These brackets match CmdFire's cooldowns plus half the round trip in seconds. With rtt
        // 100 ms and stamina 90, cooldown = 0.2 + 100/2000 = 0.25 s. On the server's own instance
        // the cooldown is left to CmdFire.
        if (!isServer && Stamina > 80)
        {
            punchCoolDown = 0.2f + (ping / 2000);
        }
        else if (!isServer && Stamina > 65)
        {
            punchCoolDown = 0.4f + (ping / 2000);
        }
        else if (!isServer && Stamina > 35)
        {
            punchCoolDown = 0.6f + (ping / 2000);
        }
        else if (!isServer)
        {
            punchCoolDown = 0.8f + (ping / 2000);
        }

        var mainPosition = playerCamera.transform.position;
        var mainForward = playerCamera.transform.forward;

        RaycastHit hit;
        if (!Physics.Raycast(new Ray(mainPosition, mainForward), out hit, raycastLength))
        {
            ThirdPersonAnimator.SetTrigger("Punch");
            return;
        }

        GameObject objHit = hit.transform.gameObject;
        // Looking at lettuce while holding the kitchen knife skips the local punch animation; any
        // other hit, or a miss, plays it.
        if (objHit.name.StartsWith("Lettuce"))
        {
            if (item.ID != Item.ItemID.KITCHEN_KNIFE)
            {
                ThirdPersonAnimator.SetTrigger("Punch");
            }
        }
        else
        {
            ThirdPersonAnimator.SetTrigger("Punch");
        }
    }

    [ClientRpc]
    private void PlayPunchSound()
    {
        // A ClientRpc, so every client plays the sound on this attacker's object.
        punchSound.PlaySound();
    }

    [Command]
    private void CmdFire()
    {
        // Punches are refused below zero stamina or during cooldown, while exactly 0 is allowed.
        // After dropping to -10, about 0.67 s of regen at 15/s is needed before the next punch.
        if (Stamina < 0f || punchCoolDown > 0f)
        {
            return;
        }

        // Cost and cooldown grow as stamina falls. For example, 90 goes to 82 with a 0.2 s
        // cooldown, 70 goes to 54 with 0.4 s, 50 goes to 30 with 0.6 s, and 20 goes to -10 with
        // 0.8 s.
        if (Stamina > 80)
        {
            Stamina = Stamina - 8f;
            punchCoolDown = 0.2f;
        }
        else if (Stamina > 65)
        {
            Stamina = Stamina - 16f;
            punchCoolDown = 0.4f;
        }
        else if (Stamina > 35)
        {
            Stamina = Stamina - 20f;
            punchCoolDown = 0.6f;
        }
        else
        {
            Stamina = Stamina - 30f;
            punchCoolDown = 0.8f;
        }
        var mainPosition = playerCamera.transform.position;
        var mainForward = playerCamera.transform.forward;

        RaycastHit hit;
        if (!Physics.Raycast(new Ray(mainPosition, mainForward), out hit, raycastLength))
        {
            ThirdPersonNetworkAnimator.SetTrigger("Punch");
            return;
        }

        GameObject objHit = hit.transform.gameObject;
        // An interactable takes the punch, and the punch animation is still broadcast to everyone.
        if (objHit.GetComponentInParent<InteractableItem>() != null)
        {
            objHit.GetComponentInParent<InteractableItem>().PunchInteract(this);
        }
        ThirdPersonNetworkAnimator.SetTrigger("Punch");
        if (objHit.name.StartsWith("GamePlayer"))
        {
            // GetThrown runs only on the victim's owning client, which applies the knockback to
            // its own rigidbody. The same-team flag decides whether the victim drops its item.
            NetworkGamePlayer player = objHit.GetComponentInParent<NetworkGamePlayer>();
            player.GetThrown(playerCamera.transform.forward, player.TeamNumber == TeamNumber);
            player.playHitAnimation();
            PlayPunchSound();
        }
    }

    private void HandleNameDisplayUpdate(string oldName, string newName)
    {
        // Runs on each client when the name syncs and refreshes every player's copy of the list,
        // including this player's score entry.
        nameText.text = newName;
        nameTextHandler.UpdateTextLength();
        foreach (NetworkGamePlayer player in Room.GamePlayers)
        {
            player.CliUpdatePlayerListNames(false);
            player.UpdatePlayerListScores(PlayerNumber, Score);
        }
    }

    private void HandleItemChange(Item oldItem, Item newItem)
    {
        itemDisplay.SetItem(newItem);
        itemFirstPersonDisplay.SetItem(newItem);

        // Only the server notifies the game, and only once a Game exists in the scene.
        if (isServer && GetGame() != null)
        {
            game.PlayerItemSwitched(this, newItem);
        }
    }

    [Command]
    private void ThrowItemOnGround(bool clearItem)
    {
        // A command invoked by the owner from DropItem, GetThrown and GetExploded, so the drop
        // happens on the server.
        SrvThrowItemOnGround(clearItem);
    }

    public void ClearItem()
    {
        // Replaces the held item with a new empty Item. OnStartAuthority, CmdInteract and grating
        // all reset through here.
        item = new Item(Item.ItemID.EMPTY);
    }

    [Command]
    public void CmdClearItem()
    {
        ClearItem();
    }

    [Command]
    public void CmdSetDisplayName(string newName)
    {
        DisplayName = newName;
    }

    private void HandleScoreChange(int oldScore, int newScore)
    {
        // When another player's score changes, the local owner's list is updated too; this
        // instance's HUD text and list are updated either way.
        if (!isOwned)
        {
            foreach (NetworkGamePlayer player in Room.GamePlayers)
            {
                if (player.isOwned)
                {
                    player.UpdatePlayerListScores(PlayerNumber, newScore);
                }
            }
        }
        playerScoreText.text = "Score: " + newScore.ToString();
        UpdatePlayerListScores(PlayerNumber, newScore);
    }

    /// <summary>
    /// The function throws the current item away from the player and assigns it
    /// in the facing direction and a random angle.
    /// </summary>
    [Server]
    public void SrvThrowItemOnGround(bool clearItem)
    {
        // The item is copied into the ground item before the hand is cleared, and the ground item
        // appears 1 unit in front of the camera.
        Vector3 dir = playerCamera.transform.forward;

        if (item.ID == Item.ItemID.EMPTY)
        {
            return;
        }

        GroundItem fallenItem = Instantiate(groundItemPrefab);
        fallenItem.item = item;
        fallenItem.transform.position = playerCamera.transform.position + (dir * 1f);
        if (clearItem)
        {
            ClearItem();
        }
        NetworkServer.Spawn(fallenItem.gameObject);

        // Throw Item a bit
        Rigidbody rigidbody = fallenItem.gameObject.GetComponent<Rigidbody>();
        // The integer Random.Range excludes the upper bound, giving components -12..11. After
        // normalizing and adding the aim, the impulse has magnitude 1/3; an all-zero roll leaves
        // just the aim direction.
        Vector3 randDir = new Vector3(Random.Range(-12, 12), Random.Range(-12, 12), Random.Range(-12, 12));
        randDir = randDir.normalized + dir;
        rigidbody.AddForce(randDir.normalized / 3, ForceMode.Impulse);
        rigidbody.AddTorque(new Vector3(1f, 1f, 1f), ForceMode.Impulse);
    }

    [Server]
    private void SrvSpawnDoughBall(Vector3 dir)
    {
        if (item.ID != Item.ItemID.INSTANT_RISE_DOUGH)
        {
            return;
        }

        GameObject doughBall = Instantiate(doughBallPrefab.gameObject);
        // The ball spawns 2 units ahead and records the thrower's PlayerNumber before it is
        // spawned and pushed with an impulse of 10 along the aim.
        doughBall.transform.position = playerCamera.transform.position + (dir * 2);
        doughBall.GetComponent<RiseDough>().ThrownPlayerNumber = PlayerNumber;
        NetworkServer.Spawn(doughBall);
        doughBall.GetComponent<Rigidbody>().AddForce(dir * 10f, ForceMode.Impulse);
    }

    [Server]
    private void ChangeAmountGrated(float change)
    {
        // Update game
        if (GetGame() != null)
        {
            // The game receives the change truncated to an integer, so 12.7 degrees counts as 12.
            game.UpdateGame(new CheeseEvent(CheeseEvent.Type.GRATED, PlayerNumber, (int)change));
        }
        else
        {
            Debug.LogError("Player Game is Null for cheese grater");
        }

        item.AmountGrated -= change;
        // When the counter reaches zero it resets to the item's MAXGRATE, and any overshoot below
        // zero is discarded. Each reset counts one grate and spawns shredded cheese 0.5 units in
        // front of the camera.
        if (item.AmountGrated <= 0)
        {
            item.AmountGrated = item.GetData().MAXGRATE;
            item.NumTimesGrated += 1;

            Vector3 dir = playerCamera.transform.forward * 0.5f;

            if (item.ID == Item.ItemID.BLOCK_CHEESE)
            {
                GroundItem shreddedCheese = Instantiate(groundItemPrefab);
                shreddedCheese.item = new Item(Item.ItemID.SHREDDED_CHEESE);
                shreddedCheese.transform.position = playerCamera.transform.position + (dir * 1f);
                NetworkServer.Spawn(shreddedCheese.gameObject);

                // Throw Item a bit
                Rigidbody rigidbody = shreddedCheese.gameObject.GetComponent<Rigidbody>();
                Vector3 randDir = new Vector3(Random.Range(-12, 12), Random.Range(-12, 12), Random.Range(-12, 12));
                randDir = randDir.normalized + dir;
                rigidbody.AddForce(randDir.normalized / 3, ForceMode.Impulse);
                rigidbody.AddTorque(new Vector3(1f, 1f, 1f), ForceMode.Impulse);
            }

            // Clear the item once it has been grated enough times
            if (item.NumTimesGrated >= item.GetData().MAXTIMESGRATE)
            {
                ClearItem();
            }
        }
    }

    /// <summary>
    /// If player were to enter any object tagged as KillFloor, then it would
    /// respawn the player.
    /// <br/>
    /// The main purpose of KillFloor is to take care of when the player glitches
    /// out the map, when hit the boundary of the map.
    /// </summary>
    /// <param name="other">The collider of the object that the player interacts with</param>
    [ServerCallback]
    private void OnTriggerEnter(Collider other)
    {
        // ServerCallback, so respawning is decided only on the server, and only when a Game is
        // present.
        if (other.CompareTag("KillFloor") && GetGame() != null)
        {
            GetGame().RespawnPlayer(PlayerNumber);
        }
    }

    [TargetRpc]
    private void GetThrown(Vector3 dir, bool sameTeam)
    {
        // Lift is forced so the knockback always goes upward. Forward (0.8, 0, 0.6) becomes (0.8,
        // 0.5, 0.6), which normalizes to about (0.72, 0.45, 0.54) before the impulse of 10 is
        // applied.
        if (dir.y < 0.1)
        {
            dir.y = .1f;
        }
        dir.y *= 5f;
        dir = dir.normalized;
        playerRigidBody.AddForce(dir * 10f, ForceMode.Impulse);

        if (item.ID == Item.ItemID.EMPTY)
        {
            return;
        }

        // Only hits from another team knock the item loose.
        if (!sameTeam)
        {
            ThrowItemOnGround(true);
        }
    }

    [TargetRpc]
    public void GetExploded(Vector3 explosionPos, float force, bool dropItem)
    {
        // Points away from the explosion and uses the same lift as GetThrown, scaled by force
        // rather than a fixed 10.
        Vector3 dir = (transform.position - explosionPos);
        if (dir.y < 0.1)
        {
            dir.y = 0.1f;
        }
        dir.y *= 5f;
        dir = dir.normalized;
        dir *= force;
        playerRigidBody.AddForce(dir, ForceMode.Impulse);
        if (dropItem && item.ID != Item.ItemID.EMPTY)
        {
            ThrowItemOnGround(true);
        }
    }

    [TargetRpc]
    public void ChangeTopText(string text)
    {
        topText.text = text;
    }

    public void LoadRebinds()
    {
        // Saved overrides replace any existing ones, because of the second argument.
        playerControls.LoadBindingOverridesFromJson(PlayerPrefs.GetString("Rebinds"), true);
    }

    public void UpdateSens(float newSens)
    {
        // Only the owner's copy takes the new value; X is negated to match OnStartAuthority.
        if (!isOwned)
        {
            return;
        }

        sensitivityX = -1 * newSens;
        sensitivityY = newSens;
    }

    public void PauseGame(InputAction.CallbackContext context)
    {
        gameMenu.SetActive(true);
        // Disabling the whole asset also disables the GameMenu action, so play resumes only
        // through UnpauseGame.
        playerControls.Disable();
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    /// <summary>
    /// On Player unpause, it should return to the original state.
    /// </summary>
    public void UnpauseGame()
    {
        gameMenu.SetActive(false);
        playerControls.Enable();
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    // Player List Functions

    [TargetRpc]
    public void UpdatePlayerListNames(bool gameStart)
    {
        foreach (NetworkGamePlayer player in Room.GamePlayers)
        {
            // Fills both name and score for each player at their PlayerNumber slot on the targeted
            // client.
            playerListNames[player.PlayerNumber].text = player.DisplayName;
            playerListScores[player.PlayerNumber].text = player.Score.ToString();
        }
    }

    public void CliUpdatePlayerListNames(bool gameStart)
    {
        foreach (NetworkGamePlayer player in Room.GamePlayers)
        {
            playerListNames[player.PlayerNumber].text = player.DisplayName;
            // Scores are reset to 0 only when gameStart is true; names are always rewritten.
            if (gameStart)
            {
                playerListScores[player.PlayerNumber].text = 0.ToString();
            }
        }
    }

    public void UpdatePlayerListScores(int playerNumber, int score)
    {
        // playerNumber must be 0..3 to fit the four-slot array.
        playerListScores[playerNumber].text = score.ToString();
    }

    private void OpenPlayerList(InputAction.CallbackContext context)
    {
        playerList.SetActive(true);
    }

    private void ClosePlayerList(InputAction.CallbackContext context)
    {
        playerList.SetActive(false);
    }

    // Getters

    public Game GetGame()
    {
        if (game != null)
        {
            return game;
        }

        game = GameObject.FindObjectOfType<Game>();
        return game;
    }

    public NetworkAnimator GetNetworkAnimator()
    {
        return ThirdPersonNetworkAnimator;
    }

    [TargetRpc]
    public void SetPos(Vector3 pos)
    {
        gameObject.transform.position = pos;
    }

    [TargetRpc]
    public void SetRotation(Quaternion rotation)
    {
        gameObject.transform.rotation = rotation;
    }

    [ClientCallback]
    private void RotateNameToMainPlayer()
    {
        NetworkGamePlayer owningPlayer = null;
        // The last owned player found wins. Its yaw plus 90 turns this name tag toward the viewer;
        // a spectator is used only if no owned player exists, and without the 90 offset.
        foreach (NetworkGamePlayer player in Room.GamePlayers)
        {
            if (player.isOwned)
            {
                owningPlayer = player;
            }
        }

        if (owningPlayer != null)
        {
            Vector3 newRotation = new Vector3(0, owningPlayer.gameObject.transform.rotation.eulerAngles.y + 90, 0);
            nameCanvas.gameObject.transform.eulerAngles = newRotation;
            return;
        }

        Spectre owningSpectre = null;
        foreach (Spectre spectre in Room.GameSpectres)
        {
            if (spectre.isOwned)
            {
                owningSpectre = spectre;
            }
        }

        if (owningSpectre == null)
        {
            return;
        }

        Vector3 spectreRotation = new Vector3(0, owningSpectre.gameObject.transform.rotation.eulerAngles.y, 0);
        nameCanvas.gameObject.transform.eulerAngles = spectreRotation;
    }

    // Stamina System

    public void HandleStaminaChange(float oldStam, float newStam)
    {
        RectTransform rt = staminaBar.GetComponent<RectTransform>();
        Image image = staminaBar.GetComponent<Image>();
        // Width and colour scale with the stamina fraction. For example, 50 stamina on a 200-wide
        // bar gives width 100 and colour (0.5, 0.5, 0), shading from green at full to red at
        // empty; negative stamina shows an empty red bar.
        if (Stamina >= 0)
        {
            rt.sizeDelta = new Vector2(((Stamina / MAX_STAMINA) * MAX_STAMINA_WIDTH), rt.sizeDelta.y);
            image.color = new Color(1 - (Stamina / MAX_STAMINA), (Stamina / MAX_STAMINA), 0);
        }
        else
        {
            rt.sizeDelta = new Vector2(0, rt.sizeDelta.y);
            image.color = new Color(1, 0, 0);
        }
    }

    // Team Changing

    public void HandleTeamChange(int oldTeam, int newTeam)
    {
        Debug.Log("HandleTeamChange called!");
        // Same team-to-material mapping as OnStartClient, applied whenever the synced team
        // changes.
        switch (newTeam)
        {
            case 0:
                playerColor.SetPlayerColor(Resources.Load<Material>("Materials/Player-Default").color);
                break;
            case 1:
                playerColor.SetPlayerColor(Resources.Load<Material>("Materials/Player2").color);
                break;
            case 2:
                playerColor.SetPlayerColor(Resources.Load<Material>("Materials/Player3").color);
                break;
            case 3:
                playerColor.SetPlayerColor(Resources.Load<Material>("Materials/Player4").color);
                break; 
        }
    }

    // Math Functions
    private float Abs(float num)
    {
        // Used to turn the signed pitch change into a positive grating amount.
        if (num < 0)
        {
            return num * -1;
        }
        return num;
    }
}
