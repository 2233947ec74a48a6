/*
 * This is a Mirror-networked player for a multiplayer kitchen game, and it splits work between the
 * owning client and the server. The owning client reads input, moves and turns itself locally,
 * predicts punches, and sends commands. The server runs those commands to change stamina, score
 * and the held item, and to spawn ground items and dough balls. TargetRpcs carry knockback back to
 * the owning client. SyncVar hooks refresh the name label, item displays, stamina bar and the
 * player list on every client. All copies share Room.GamePlayers, which OnStartClient fills, and
 * OnStartAuthority must create playerControls before the owned-only Update and FixedUpdate paths
 * read it.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.SceneManagement;



public class NetworkGamePlayer : NetworkBehaviour {
    [Header("Camera")]
    [SerializeField] public Camera playerCamera;
    [Header("Inputs")]
    PlayerControls playerControls;

    [Header("Physics")]
    [SerializeField] private Rigidbody playerRigidBody;

    [Header("Visible Third Person")]
    [SerializeField] Renderer[] playerThirdPersonMesh;
    [SerializeField] ItemDisplay itemDisplay;
    [SerializeField] Animator ThirdPersonAnimator;
    [SerializeField] private NetworkAnimator ThirdPersonNetworkAnimator;
    [SerializeField] private NameTextHandler nameTextHandler;
    /// <summary>
    /// This is the camera pitch in degrees, written by CmdHandleCameraRotation. It is synced so
    /// every copy can tilt this player's head, arms and camera in LateUpdate.
    /// </summary>
    [SyncVar]
    private float headXRotation;
    [SerializeField] private PlayerColor playerColor;
    [Header("Moves with Camera X")]
    [SerializeField] private GameObject head;
    [SerializeField] private GameObject[] armBones;
    
    [Header("Visible First Person")]
    [SerializeField] Renderer[] playerFirstPersonMesh;
    [SerializeField] ItemDisplay itemFirstPersonDisplay;
    
    [Header("SpawnablePrefabs")]
    [SerializeField] GroundItem groundItemPrefab;
    [SerializeField] DoughBall doughBallPrefab;

    [Header("Imporant Game Facts")]
    [SyncVar] public int PlayerNumber;
    [SyncVar(hook = nameof(HandleNameDisplayUpdate))] public string DisplayName = "Loading...";
    [SyncVar(hook = nameof(HandleScoreChange))] public int Score;
    [SerializeField] private float raycastLength = 4f;
    /// <summary>
    /// FixedUpdate copies this into the rigidbody's collision detection, but only while detection
    /// is still off, so once collisions are on they stay on.
    /// </summary>
    [SyncVar] public bool CanCollide;
    [SyncVar] public bool CanMove;
    /// <summary>
    /// This is the round-trip time in whole milliseconds, refreshed in Fire and used to pad the
    /// client-side punch cooldown.
    /// </summary>
    float ping;

    [Header("UI")]
    [SerializeField] TMP_Text playerScoreText;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TMP_Text topText;
    [SerializeField] private TMP_Text versionText;
    [SerializeField] private TMP_Text promptText;
    [SerializeField] private GameObject gameMenu;
    [SerializeField] TMP_Text[] playerListNames = new TMP_Text[4];
    [SerializeField] TMP_Text[] playerListScores = new TMP_Text[4];
    [SerializeField] GameObject playerList;
    [SerializeField] GameObject staminaBar;
    [SerializeField] private Canvas nameCanvas;

    [Header("Misc")]
    [SerializeField] private float moveSpeed = 5f;
    [SerializeField] private float sensitivityX = -1f;
    [SerializeField] private float sensitivityY = 1f;
    
    /// <summary>
    /// This is the ceiling for Stamina. FixedUpdate regenerates toward it, and the HUD bar scales
    /// against it.
    /// </summary>
    [SerializeField] public const float MAX_STAMINA = 100f;
    [SyncVar(hook = nameof(HandleStaminaChange))] public float Stamina = MAX_STAMINA;
    /// <summary>
    /// This holds the seconds left before the next punch. It counts down every physics step on both
    /// server and client, and any value at or below zero means ready.
    /// </summary>
    float punchCoolDown = 0;
    /// <summary>
    /// This is the full bar width, read from the stamina bar's RectTransform in OnStartClient.
    /// HandleStaminaChange multiplies it by Stamina / MAX_STAMINA.
    /// </summary>
    public float MAX_STAMINA_WIDTH;
    /// <summary>
    /// The hook runs when the field is reassigned, which is why ClearItem assigns a new Item
    /// instead of editing this one.
    /// </summary>
    [SyncVar(hook = nameof(HandleItemChange))] public Item item = new Item(Item.ItemID.EMPTY);
    public bool isLeader;
    private NetworkManagerMK room;
    /// <summary>
    /// The property caches the Mirror singleton cast to NetworkManagerMK. If the active manager is
    /// another type, the cast gives null and the lookup is retried on the next access.
    /// </summary>
    private NetworkManagerMK Room{
        get{
            if(room != null){return room;}
            return room = NetworkManager.singleton as NetworkManagerMK;
        }
    }


    /// <summary>
    /// This runs only on the owning client. It activates this player's camera and builds and
    /// subscribes the input actions, so playerControls exists only on the owner.
    /// </summary>
    public override void OnStartAuthority(){
        playerCamera.gameObject.SetActive(true);

        // Begins the creation of the player controls
        playerControls = new PlayerControls();
        // Saved binding overrides are applied before the action map is enabled, so they hold from
        // the first input.
        LoadRebinds();
        playerControls.Player.Enable();
        playerControls.Player.Interact.performed += Interact;
        playerControls.Player.DropItem.performed += DropItem;
        playerControls.Player.Fire.performed += Fire;
        playerControls.Player.GameMenu.performed += PauseGame;
        playerControls.Player.PlayerList.started += OpenPlayerList;
        playerControls.Player.PlayerList.canceled += ClosePlayerList;
        // Unity returns 0 for a missing key, so 0 keeps the serialized defaults. Otherwise X is
        // negated, so a stored 2 gives X = -2 and Y = 2.
        if(PlayerPrefs.GetFloat("Sensitivity") != 0f){
            sensitivityX = -1f * PlayerPrefs.GetFloat("Sensitivity");
            sensitivityY = PlayerPrefs.GetFloat("Sensitivity");
        }

        //Lock and hide the cursor
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        //Set up UI
        itemFirstPersonDisplay.Name = item.Name;
        // The owner sees the first-person item display, so the third-person item and floating name
        // are hidden locally.
        itemDisplay.gameObject.SetActive(false);
        nameCanvas.gameObject.SetActive(false);
        playerScoreText.text = "Score: " + 0;
        versionText.text = Room.VersionText;
        ClearItem();

    }

    /// <summary>
    /// This runs on every client for every player object. It tints the model by PlayerNumber,
    /// registers the player in Room.GamePlayers, measures the stamina bar and calls
    /// CmdSetDisplayName with this machine's saved name.
    /// </summary>
    public override void OnStartClient() {
        DontDestroyOnLoad(gameObject);
        // A PlayerNumber outside 0–3 matches no case and leaves the colour as it was.
        switch(PlayerNumber)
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
        
        Room.AddToGamePlayers(this);
        // Collisions start off; FixedUpdate enables them once the server sets CanCollide.
        playerRigidBody.detectCollisions = false;
        MAX_STAMINA_WIDTH = staminaBar.GetComponent<RectTransform>().sizeDelta.x;
        Debug.Log("Stamina Width: " + MAX_STAMINA_WIDTH);
        Debug.Log(NetworkManagerMK.DisplayName);
        CmdSetDisplayName(NetworkManagerMK.DisplayName);

    }

    public override void OnStopClient() {
        // On the server, it finds the list index of the leaving player and passes it to every
        // spectre's ForceNextCamera. If no entry matches, the index stays 0.
        if(isServer){
            int index = 0;
            for(int i = 0; i < Room.GamePlayers.Count; i++){
                if (Room.GamePlayers[i].PlayerNumber == PlayerNumber){
                    index = i;
                }
            }
            foreach(Spectre spectre in Room.GameSpectres){
                spectre.ForceNextCamera(index);
            }
        }
        // The player leaves the shared list before its held item is dropped.
        Room.GamePlayers.Remove(this);
        SrvThrowItemOnGround(true);
    }

    public void OnDestroy() {
        // The null check covers copies that never got authority, because they never created
        // playerControls.
        playerControls?.Player.Disable();
        // List.Remove on an entry already removed by OnStopClient returns false and changes
        // nothing.
        Room.GamePlayers.Remove(this);
    }


    /*##############*/
    /* Server Funcs */
    /*##############*/







    [Server]
    public void SetDisplayName(string displayName){
        DisplayName = displayName;
    }






    /*##################*/
    /* Server Rpc Calls */
    /*##################*/






    [Command]
    private void CmdHandleMovement(Vector2 inputDirection){
        //Create a vector3 based off of the direction
        Vector3 forwardVector = playerCamera.transform.forward;
        Vector3 strafeVector = playerCamera.transform.right;
        // Dropping y and renormalizing keeps movement horizontal at any pitch. For example,
        // forward (0, 0.707, 0.707) becomes (0, 0, 1).
        forwardVector.y = 0;
        strafeVector.y = 0;
        forwardVector = forwardVector.normalized;
        strafeVector = strafeVector.normalized;

        Vector3 forwardMove = inputDirection.y * forwardVector;
        Vector3 strafeMove = inputDirection.x * strafeVector;
        Vector3 moveVector = forwardMove + strafeMove;

        ThirdPersonAnimator.SetFloat("MoveSpeed", moveVector.magnitude);
    }

    [Command]
    private void CmdHandleCameraRotation(float xRotation, float initXRotation){
        // This stores the new pitch for all clients. When the server's ray from this camera hits a
        // cheese grater within raycastLength while the player holds block cheese, the pitch change
        // is converted into grating.
        Vector3 rayPos = playerCamera.transform.position;
        Vector3 rayDir = playerCamera.transform.forward;
        headXRotation = xRotation;

        

        if(!Physics.Raycast(new Ray(rayPos, rayDir), out RaycastHit hit, raycastLength)){
            if(promptText.text != ""){
                promptText.text = "";
            }
            return;
        }
        GameObject lookingAt = hit.transform.gameObject;


        // For example, a pitch moving from 30 to 10 gives Abs(-20) = 20 of grating, while an
        // unchanged pitch grates nothing.
        if(lookingAt.name.StartsWith("Cheese_Grater") && item.ID == Item.ItemID.BLOCK_CHEESE && xRotation - initXRotation != 0f){
            ChangeAmountGrated(Abs(xRotation - initXRotation));
        }
    }

    [Command]
    private void CmdInteract(){
        Vector3 rayPos = playerCamera.transform.position;
        Vector3 rayDir = playerCamera.transform.forward;

        // Handles interacting with the instant rise dough, which is not a area-based interaction
        if(item.ID == Item.ItemID.INSTANT_RISE_DOUGH){
            // This must run before ClearItem, because SrvSpawnDoughBall checks that the item is
            // still instant-rise dough.
            SrvSpawnDoughBall(rayDir);
            ClearItem();
            return;
        }

        // Handles all area-based interactions
        if(!Physics.Raycast(new Ray(rayPos, rayDir), out RaycastHit hit, raycastLength)){
            return;
        }
        GameObject lookingAt = hit.transform.gameObject;
        InteractableItem script = lookingAt.GetComponentInParent<InteractableItem>();
        if(script != null)      // Checks if this is an interactable item
        {
            Debug.Log("Calling interactable item");
            script.Interact(this);
            return;
        }
        if(lookingAt.name.StartsWith("TurnIn") && item.ID == Item.ItemID.TACO)
        {
            SrvTurnIn(lookingAt.GetComponent<TurnIn>());
            ClearItem();
        }
    }

    [Command]
    private void CmdFire(){
        // Stamina can go negative after a costly punch, and while it is negative or cooling down
        // the punch is refused. At 100 stamina, three punches cost 8 each (100, 92, 84, 76), and
        // the fourth costs 16.
        if(Stamina < 0f || punchCoolDown > 0f){
            return;
        }
        if(Stamina > 80){
            Stamina = Stamina - 8f;
            punchCoolDown = 0.2f;
        } else if(Stamina > 65){
            Stamina = Stamina - 16f;
            punchCoolDown = 0.4f;
        } else if(Stamina > 35){
            Stamina = Stamina - 20f;
            punchCoolDown = 0.6f;
        } else {
            Stamina = Stamina - 30f;
            punchCoolDown = 0.8f;
        }


        Vector3 rayPos = playerCamera.transform.position;
        Vector3 rayDir = playerCamera.transform.forward;

        if(!Physics.Raycast(new Ray(rayPos, rayDir), out RaycastHit hit, raycastLength)){
            ThirdPersonNetworkAnimator.SetTrigger("Punch");
            return;
        }
        GameObject lookingAt = hit.transform.gameObject;


        if(lookingAt.name.StartsWith("Lettuce")){
            Lettuce script = lookingAt.GetComponentInParent<Lettuce>();
            if(item.ID == Item.ItemID.KITCHEN_KNIFE){
                script.Interact(this);
            }
            else{
                ThirdPersonNetworkAnimator.SetTrigger("Punch");
                // The impulse is the unit aim direction, which gives a light shove.
                script.gameObject.GetComponent<Rigidbody>().AddForce(rayDir, ForceMode.Impulse); 
            }
        } else {
            ThirdPersonNetworkAnimator.SetTrigger("Punch");
            if(lookingAt.name.StartsWith("GamePlayer")){
                // GetThrown is a TargetRpc, so the knockback runs on the hit player's owning
                // client, while playHitAnimation runs here on the server.
                NetworkGamePlayer playerScript = lookingAt.GetComponentInParent<NetworkGamePlayer>();
                playerScript.GetThrown(playerCamera.transform.forward);
                playerScript.playHitAnimation();
            }
        }
    }

    // THis is dropitem essentially
    [Command]
    private void ThrowItemOnGround(bool clearItem){
        SrvThrowItemOnGround(clearItem);
    }
    
    [Command]
    public void CmdClearItem(){
        ClearItem();
    }

    [Command]
    public void CmdSetDisplayName(string newName){
        DisplayName = newName;
    }






    /*###########*/
    /* Server Rpc */
    /*###########*/




    [Server]
    public void SrvThrowItemOnGround(bool clearItem){
        Vector3 dir = playerCamera.transform.forward;
        Debug.Log("Camera Forward: " + playerCamera.transform.forward);
        if(item == null || item.ID == Item.ItemID.EMPTY){
            return;
        }

        Debug.Log("Throwing Item on the Ground");
        GroundItem dropped = Instantiate(groundItemPrefab);
        // The ground object keeps the reference it got here, since ClearItem then gives the player
        // a new empty Item rather than changing this one.
        dropped.item = item;
        dropped.transform.position = playerCamera.transform.position + dir * 1f;
        
        if(clearItem){
            ClearItem();
        }

        NetworkServer.Spawn(dropped.gameObject);
        Rigidbody rb = dropped.gameObject.GetComponent<Rigidbody>();
        // Integer Random.Range excludes its max, so each part falls in -12..11. The random
        // direction is normalized, the forward direction is added, and the sum is normalized and
        // divided by 3, giving an impulse of about 0.33 leaning forward. A zero random vector
        // normalizes to zero, which leaves just the forward direction.
        Vector3 throwForce = new Vector3(UnityEngine.Random.Range(-12, 12), UnityEngine.Random.Range(-12, 12), UnityEngine.Random.Range(-12, 12));
        throwForce = throwForce.normalized + dir;
        rb.AddForce(throwForce.normalized/3f,  ForceMode.Impulse);
        rb.AddTorque(new Vector3(1f,1f,1f),  ForceMode.Impulse);
        
    }

    [Server]
    private void SrvTurnIn(TurnIn turnin){
        Score = Score + 1000;
        turnin.UpdateGame();

    }

    [Server]
    private void SrvSpawnDoughBall(Vector3 dir){
        if(item.ID != Item.ItemID.INSTANT_RISE_DOUGH)
        {
            return;
        }
        DoughBall dropped = Instantiate(doughBallPrefab);
        dropped.transform.position = playerCamera.transform.position + dir * 2f;
        dropped.ThrownPlayerNumber = PlayerNumber;
        
        NetworkServer.Spawn(dropped.gameObject);
        dropped.GetComponent<Rigidbody>().AddForce(dir * 10, ForceMode.Impulse);
    }

    [Server]
    private void ChangeAmountGrated(float change){
        Score = Score + (int) change;
        item.AmountGrated -= change;
        if(item.AmountGrated <= 0) {
            item.AmountGrated = 300f;
            item.NumTimesGrated++;

            // This half-length offset places the shredded cheese 0.5 units in front of the camera.
            Vector3 dir = playerCamera.transform.forward * 0.5f;

            // Spawns the shreaded cheese prefab every time the block cheese is graded.
            if(item.ID == Item.ItemID.BLOCK_CHEESE){
                GroundItem dropped = Instantiate(groundItemPrefab);
                dropped.item = new Item(Item.ItemID.SHREDDED_CHEESE);
                dropped.transform.position = playerCamera.transform.position + dir * 1f;
                
                NetworkServer.Spawn(dropped.gameObject);
                Rigidbody rb = dropped.gameObject.GetComponent<Rigidbody>();
                Vector3 throwForce = new Vector3(UnityEngine.Random.Range(-12, 12), UnityEngine.Random.Range(-12, 12), UnityEngine.Random.Range(-12, 12));
                throwForce = throwForce.normalized + dir;
                rb.AddForce(throwForce.normalized/3f,  ForceMode.Impulse);
                rb.AddTorque(new Vector3(1f,1f,1f),  ForceMode.Impulse);
            }

            // Destroys the block cheese once theres none left
            if(item.NumTimesGrated >= 3f){
                ClearItem();
            }
        }
    }




    /*##################*/ 
    /* Client Target Rpc*/
    /*##################*/



    [TargetRpc]
    private void GetThrown(Vector3 dir){
        if(dir.y < 0.1){
            dir.y = 0.1f;
        }
        dir.y *= 5f;
        dir = dir.normalized;
        playerRigidBody.AddForce(dir * 10, ForceMode.Impulse);
        if(item.ID == Item.ItemID.EMPTY){
            return;
        }
        // The drop goes back through the server command, because only the server spawns ground
        // items.
        ThrowItemOnGround(true);
    }
    
    [TargetRpc]
    public void GetExploded(Vector3 explosionPos, float force, bool dropItem){
        Vector3 dir = this.transform.position - explosionPos;
        if(dir.y < 0.1){
            dir.y = 0.1f;
        }
        dir.y *= 5f;
        dir = dir.normalized;
        dir *= force;

        playerRigidBody.AddForce(dir, ForceMode.Impulse);
        if(dropItem && item.ID != Item.ItemID.EMPTY){
            ThrowItemOnGround(true);
        }
    }

    [TargetRpc]
    public void ChangeTopText(string text){
        topText.text = text;
    }

    [TargetRpc]
    public void UpdatePlayerListNames(bool gameStart){
        foreach(NetworkGamePlayer player in Room.GamePlayers){
            playerListNames[player.PlayerNumber].text = player.DisplayName;
            playerListScores[player.PlayerNumber].text = player.Score.ToString();
        }
    }

    [TargetRpc]
    public void SetPos(Vector3 pos){
        this.gameObject.transform.position = pos;
    }
    [TargetRpc]
    public void SetRotation(Quaternion rotation){
        this.gameObject.transform.rotation = rotation;
    }





    /*##################*/
    /* Client Ran Stuff */
    /*##################*/






    private void FixedUpdate() {
        // Handles stamina increase
        if(isServer && Stamina < MAX_STAMINA){
            if(Stamina + 15f * Time.fixedDeltaTime < MAX_STAMINA){
                Stamina = Stamina + 15f * Time.fixedDeltaTime;
            } else{
                Stamina = MAX_STAMINA;
            }
        }
        
        // Handles the cooldown on each punch
        punchCoolDown -= Time.fixedDeltaTime;

        // Handles the collision stuff when the gameplay happens
        if(!playerRigidBody.detectCollisions){
            playerRigidBody.detectCollisions = CanCollide;
        }

        // Everything past this point reads playerControls, which only the owning client has.
        if(!isOwned) { return; }

        HandleMovement();
    }

    private void Update() {
        // This runs for every player copy, so every floating name turns toward the local viewer.
        RotateNameToMainPlayer();

        if(!isOwned) { return; }

        // Handles camera rotation and block info pops
        HandleCameraRotation();
    }

    private void LateUpdate(){

        // During a punch, the arm bones are pitched by the head pitch so the punch follows the
        // aim. Pitches in the downward 25–90 band are limited to a 25-degree offset. Running in
        // LateUpdate lets this override the animated pose for the frame.
        if(ThirdPersonAnimator.GetCurrentAnimatorStateInfo(0).IsName("Punch")){
            foreach(GameObject bone in armBones){
                float newEulerX = bone.transform.eulerAngles.x - headXRotation;
                if(headXRotation < 270 && headXRotation > 25){
                    newEulerX = bone.transform.eulerAngles.x - 25;
                }
                bone.transform.eulerAngles = new Vector3(newEulerX, bone.transform.eulerAngles.y, bone.transform.eulerAngles.z);
            }
        }
        head.transform.eulerAngles = new Vector3(headXRotation, head.transform.eulerAngles.y, head.transform.eulerAngles.z);
        // The owner drives its camera in HandleCameraRotation. Other copies, including the server
        // copy that commands raycast from, copy the synced pitch instead.
        if(!isOwned){
            playerCamera.transform.eulerAngles = new Vector3(headXRotation, playerCamera.transform.eulerAngles.y, playerCamera.transform.eulerAngles.z);
        }
    }

    private void HandleMovement(){
        // Without CanMove, neither the local move nor the animation command happens.
        if (!CanMove) { return; }
        //Find the direction the player is inputting
        Vector2 inputDirection = playerControls.Player.Move.ReadValue<Vector2>();
        CmdHandleMovement(inputDirection);
        
        //Create a vector3 based off of the direction
        Vector3 forwardVector = playerCamera.transform.forward;
        Vector3 strafeVector = playerCamera.transform.right;
        forwardVector.y = 0;
        strafeVector.y = 0;
        forwardVector = forwardVector.normalized;
        strafeVector = strafeVector.normalized;

        Vector3 forwardMove = inputDirection.y * forwardVector;
        Vector3 strafeMove = inputDirection.x * strafeVector;
        Vector3 moveVector = forwardMove + strafeMove;
        ThirdPersonAnimator.SetFloat("MoveSpeed", moveVector.magnitude);
        // Movement scales by speed and physics step. With moveSpeed 5 and a 0.02-second step, full
        // input moves 0.1 units per step.
        moveVector *= moveSpeed * Time.fixedDeltaTime;
        
        //Move the player client side
        gameObject.transform.Translate(moveVector, Space.World);
    }
    
    private void HandleCameraRotation(){
        Vector2 input = playerControls.Player.Look.ReadValue<Vector2>();

        //Save info about our ray
        Vector3 rayPos = playerCamera.transform.position;
        Vector3 rayDir = playerCamera.transform.forward;

        float initXRotation = playerCamera.transform.rotation.eulerAngles.x;
        float newXRotation = playerCamera.transform.rotation.eulerAngles.x - (input.y * sensitivityY * Time.fixedDeltaTime);
        // Euler x runs 0–360, so pitches in (90, 270) snap to the nearer limit. For example, 95
        // becomes 90 (straight down) and 265 becomes 270 (straight up).
        if(newXRotation < 270 && newXRotation > 90){
            if(newXRotation < 180){
                newXRotation = 90;
            }
            if(newXRotation >= 180){
                newXRotation = 270;
            }
        }

        playerCamera.transform.eulerAngles = new Vector3(newXRotation, playerCamera.transform.rotation.eulerAngles.y, playerCamera.transform.rotation.eulerAngles.z);

        // Yaw turns the whole player body, not just the camera. With the default negative
        // sensitivityX, subtracting this yields a positive yaw for positive input.
        Vector3 newYRotation = new Vector3(0, (input.x * sensitivityX * Time.fixedDeltaTime), 0);
        transform.eulerAngles = transform.eulerAngles -  newYRotation;

        // This is sent every frame, even without input, so the server's headXRotation and grating
        // check stay current.
        CmdHandleCameraRotation(newXRotation, initXRotation);

        if(!Physics.Raycast(new Ray(rayPos, rayDir), out RaycastHit hit, raycastLength)){
            if(promptText.text != ""){
                promptText.text = "";
            }
            return;
        }
        GameObject lookingAt = hit.transform.gameObject;
        // Prompts are chosen by the hit object's name prefix, in this order, and the first
        // matching branch wins. Each write sits behind a comparison with the current text.
        if(lookingAt.name.StartsWith("GroundItem"))
        {
            GroundItem groundItem = lookingAt.GetComponentInParent<GroundItem>();
            if(promptText.text != "Press " + playerControls.Player.Interact.GetBindingDisplayString() + " to pick up " + groundItem.item.DisplayName){
                promptText.text = "Press " + playerControls.Player.Interact.GetBindingDisplayString() + " to pick up " + groundItem.item.DisplayName;
            }
        }
        else if(lookingAt.name.StartsWith("GamePlayer")) {
            if(promptText.text != "Press " + playerControls.Player.Fire.GetBindingDisplayString() + "to punch"){
                promptText.text = "Press " + playerControls.Player.Fire.GetBindingDisplayString() + " to punch";
            }
        }
        else if(lookingAt.name.StartsWith("Oven")){
            Oven script = lookingAt.GetComponentInParent<Oven>();
            // Holding a grease bottle takes priority over every other oven prompt, including the
            // on-fire warning.
            if(item.ID == Item.ItemID.GREASE_BOTTLE){
                if(promptText.text != "Press " + playerControls.Player.Interact.GetBindingDisplayString() +  " to start grease fire"){
                    promptText.text = "Press " + playerControls.Player.Interact.GetBindingDisplayString() +  " to start grease fire";
                }
            }
            else if (script.IsOnFire){
                if(promptText.text != "The oven is on fire! You can't put anything in there!"){
                    promptText.text = "The oven is on fire! You can't put anything in there!";
                }
            }
            else if (item.ID != Item.ItemID.EMPTY && script.item.ID == Item.ItemID.EMPTY){  //Player has item but oven doesn't
                if(promptText.text != "Press " + playerControls.Player.Interact.GetBindingDisplayString() + " to put " + item.DisplayName + " in the oven"){
                    promptText.text = "Press " + playerControls.Player.Interact.GetBindingDisplayString() + " to put " + item.DisplayName + " in the oven";
                }
            }
            else if (item.ID != Item.ItemID.EMPTY && script.item.ID != Item.ItemID.EMPTY){ // Player has item and oven has item.
                if(promptText.text != "Press " + playerControls.Player.Interact.GetBindingDisplayString() + " to put " + item.DisplayName + " in the oven"){
                    promptText.text = "Press " + playerControls.Player.Interact.GetBindingDisplayString() + " to put " + item.DisplayName + " in the oven";
                }
            }
            else if (item.ID == Item.ItemID.EMPTY){ // Player doesn't have item but oven may or may not have one.
                if(promptText.text != "Press " + playerControls.Player.Interact.GetBindingDisplayString() + " to take " + script.item.DisplayName + " out of the oven" && script.item.ID != Item.ItemID.EMPTY){
                    promptText.text = "Press " + playerControls.Player.Interact.GetBindingDisplayString() + " to take " + script.item.DisplayName + " out of the oven";
                }
            }
        }
        else if(lookingAt.name.StartsWith("Cheese_Grater") && item.ID == Item.ItemID.BLOCK_CHEESE)
        {
            if(promptText.text != "Look up and down to grate"){
                    promptText.text = "Look up and down to grate";
            }

        }
        else if(lookingAt.name.StartsWith("Taco") && item.CanPutOnFood){
            if(promptText.text != "Press " + playerControls.Player.Interact.GetBindingDisplayString() + " to put on taco"){
                    promptText.text = "Press " + playerControls.Player.Interact.GetBindingDisplayString() + " to put on taco";
            }
        }
        else if(lookingAt.name.StartsWith("Taco")){
            Taco script = lookingAt.GetComponent<Taco>();
            if(script.Level >= Taco.Taco_Ready){
                if(promptText.text != "Press " + playerControls.Player.Interact.GetBindingDisplayString() + " to pick up Taco"){
                        promptText.text = "Press " + playerControls.Player.Interact.GetBindingDisplayString() + " to pick up Taco";
                }
            }
        }
        else if(lookingAt.name.StartsWith("TurnIn") && item.ID == Item.ItemID.TACO){
            if(promptText.text != "Press " + playerControls.Player.Interact.GetBindingDisplayString() + " to give to customer"){
                    promptText.text = "Press " + playerControls.Player.Interact.GetBindingDisplayString() + " to give to customer";
            }                
        }
        else if(promptText.text != ""){
            promptText.text = "";
        }
    }

    /// <summary>
    /// This sets the trigger on the local Animator and through the NetworkAnimator; CmdFire calls
    /// it on the server for the hit player.
    /// </summary>
    private void playHitAnimation(){
        ThirdPersonAnimator.SetTrigger("Hit");
        ThirdPersonNetworkAnimator.SetTrigger("Hit");
    }

    /// <summary>
    /// This shows or hides the third-person item and floating name together.
    /// </summary>
    public void TurnThirdPersonOnOff(bool change) {
        itemDisplay.gameObject.SetActive(change);
        nameCanvas.gameObject.SetActive(change);
    }

    private void Interact(InputAction.CallbackContext context){
        // The handlers are subscribed to performed events, and this guard ignores any other phase.
        if(!context.performed) { return; }
        CmdInteract();
    }
    public void DropItem(InputAction.CallbackContext context){
        if(!context.performed) { return; }
        // An empty hand skips the command round trip.
        if(item.ID == Item.ItemID.EMPTY) { return; }
        ThrowItemOnGround(true);
    }
    
    /// <summary>
    /// This predicts the punch on the client. It sends CmdFire, then refuses using this copy's
    /// Stamina and punchCoolDown, sets the same cooldown tier locally, and plays the punch
    /// animation unless a knife meets lettuce.
    /// </summary>
    public void Fire(InputAction.CallbackContext context){
        if(!context.performed) { return; }
        CmdFire();
        if(Stamina < 0f || punchCoolDown > 0f){
            return;
        }
        // NetworkTime.rtt is in seconds, so this gives whole milliseconds, and ping / 2000 adds
        // half the round trip in seconds. For example, an 80 ms round trip adds 0.04 seconds.
        ping = (int)(NetworkTime.rtt * 1000);
        if(!isServer){
            if(Stamina > 80){
                punchCoolDown = 0.2f;
            } else if(Stamina > 65){
                punchCoolDown = 0.4f;
            } else if(Stamina > 35){
                punchCoolDown = 0.6f;
            } else {
                punchCoolDown = 0.8f;
            }
            punchCoolDown += (ping/2000f);
        }
        Debug.Log("ping : " + ping);

        Vector3 rayPos = playerCamera.transform.position;
        Vector3 rayDir = playerCamera.transform.forward;

        if(!Physics.Raycast(new Ray(rayPos, rayDir), out RaycastHit hit, raycastLength)){
            ThirdPersonAnimator.SetTrigger("Punch");
            return;
        }
        GameObject lookingAt = hit.transform.gameObject;
        if(lookingAt.name.StartsWith("Lettuce")){
            if(item.ID != Item.ItemID.KITCHEN_KNIFE){
                ThirdPersonAnimator.SetTrigger("Punch");
            }
        }
        else{
            ThirdPersonAnimator.SetTrigger("Punch");
        }
    }



    /*#########################*/
    /* Stuff that changes the HUD and whatnot*/
    /*#########################*/





    private void HandleNameDisplayUpdate(string oldName, string newName){
        Debug.Log("Handle Display Name Update Called");
        nameText.text = newName;
        nameTextHandler.UpdateTextLength();
        foreach(NetworkGamePlayer player in Room.GamePlayers){
            player.CliUpdatePlayerListNames(false);
            player.UpdatePlayerListScores(PlayerNumber, Score);
        }
    }

    /// <summary>
    /// This updates both item displays and sets a hint keyed on the item's Name string, while
    /// unmatched names clear the hint. The knife hint appears only while a Lettuce exists in the
    /// scene.
    /// </summary>
    private void HandleItemChange(Item oldItem, Item newItem){
        itemDisplay.Name = newItem.Name;
        itemFirstPersonDisplay.Name = newItem.Name;
        switch(newItem.Name){
            case "raw-beef":
                ChangeTopText("Get the beef to your oven!");
                break;
            case "beef":
                ChangeTopText("Add the beef to the taco!");
                break;
            case "kitchen-knife":
                if(FindObjectOfType<Lettuce>() != null){
                    ChangeTopText("Cut the lettuce!");
                }
                break;
            case "lettuce":
                ChangeTopText("Add the lettuce to the taco!");
                break;
            case "block_cheese":
                ChangeTopText("Grate the cheese!");
                break;
            case "shredded_cheese":
                ChangeTopText("Add the cheese to the taco!");
                break;
            case "taco":
                ChangeTopText("Get the taco to the customer!");
                break;
            default:
                ChangeTopText("");
                break;    
        }
    }
    // I don't like the clearItem flag, but the drop item function and clearitem function will not go together in one function. Already tried it xD
    
    public void ClearItem(){
        item = new Item(Item.ItemID.EMPTY);
    }

    /// <summary>
    /// On a copy that is not owned, the new score is forwarded to the owned player's list. This
    /// object's own score text and list row are updated in every case.
    /// </summary>
    private void HandleScoreChange(int oldScore, int newScore){
        if(isOwned == false){
            foreach(NetworkGamePlayer player in Room.GamePlayers){
                if(player.isOwned == true){
                    player.UpdatePlayerListScores(PlayerNumber, newScore);
                }
            }
        }
        playerScoreText.text = "Score: " + newScore;
        UpdatePlayerListScores(PlayerNumber, newScore);
    }

    [ClientCallback]
    private void RotateNameToMainPlayer(){
        NetworkGamePlayer mainPlayer = null;
        foreach(NetworkGamePlayer player in Room.GamePlayers){
            if(player.isOwned){
                mainPlayer = player;
            }
        }
        if(mainPlayer != null){
            this.nameCanvas.gameObject.transform.eulerAngles = new Vector3(0, mainPlayer.gameObject.transform.rotation.eulerAngles.y + 90, 0);
            return;
        }

        Spectre mainSpectre = null;
        foreach(Spectre spectre in Room.GameSpectres){
            if(spectre.isOwned){
                mainSpectre = spectre;
            }
        }
        if(mainSpectre == null){
            return;
        }
        this.nameCanvas.gameObject.transform.eulerAngles = new Vector3(0, mainSpectre.gameObject.transform.rotation.eulerAngles.y, 0);
        
    }

    /// <summary>
    /// Width and colour follow Stamina / MAX_STAMINA. At 50, the bar is half width with colour
    /// (0.5, 0.5, 0), and negative stamina shows an empty red bar.
    /// </summary>
    public void HandleStaminaChange(float oldStam, float newStam){
        RectTransform barRectTrans = staminaBar.GetComponent<RectTransform>();
        Image barImage = staminaBar.GetComponent<Image>();
        if(Stamina >= 0){
            barRectTrans.sizeDelta = new Vector2((Stamina/MAX_STAMINA) * MAX_STAMINA_WIDTH, barRectTrans.sizeDelta.y);
            barImage.color = new Color(1 - Stamina/MAX_STAMINA, Stamina/MAX_STAMINA, 0f);
        } else {
            barRectTrans.sizeDelta = new Vector2(0, barRectTrans.sizeDelta.y);
            barImage.color = new Color(1f, 0f, 0f);
        }
    }
    /// <summary>
    /// This returns the magnitude, so upward and downward grating motions count the same.
    /// </summary>
    private float Abs(float num){
        if(num < 0){
            return num * -1;
        }
        return num;
    }



    /*################*/
    /* Misc Functions */
    /*###############*/



    
    public void LoadRebinds(){
        playerControls.LoadBindingOverridesFromJson(PlayerPrefs.GetString("Rebinds"));
    }
    /// <summary>
    /// This uses the same sign convention as the saved sensitivity, and copies that are not owned
    /// ignore it.
    /// </summary>
    public void UpdateSens(float newSens){
        if(!isOwned) {return;}
        sensitivityX = -1f * newSens;
        sensitivityY = newSens;
    }

    

    /// <summary>
    /// Disabling the whole control set stops every action, including the one that opened the menu,
    /// until UnpauseGame re-enables it.
    /// </summary>
    public void PauseGame(InputAction.CallbackContext context){
        gameMenu.SetActive(true);
        playerControls.Disable();

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    } 
    public void UnpauseGame(){
        gameMenu.SetActive(false);
        playerControls.Enable();

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    /// <summary>
    /// playerNumber must be 0–3 to index the four rows.
    /// </summary>
    public void UpdatePlayerListScores(int playerNumber, int score){
        playerListScores[playerNumber].text = score.ToString();
    }

    void OpenPlayerList(InputAction.CallbackContext context){
        playerList.SetActive(true);
    }
    void ClosePlayerList(InputAction.CallbackContext context){
        playerList.SetActive(false);
    }
    /// <summary>
    /// When gameStart is true, this also resets each listed player's shown score to 0.
    /// </summary>
    public void CliUpdatePlayerListNames(bool gameStart){
        foreach(NetworkGamePlayer player in Room.GamePlayers){
            playerListNames[player.PlayerNumber].text = player.DisplayName;
            if(gameStart){
                playerListScores[player.PlayerNumber].text = 0.ToString();
            }
        }
    }
    
}
