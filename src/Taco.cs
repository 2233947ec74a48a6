/*
 * A taco assembled on the server: handing over beef, lettuce or shredded cheese clears the
 * player's item, adds points and raises the synced Level. Each Level change updates the Game and,
 * through a client RPC, shows topping meshes and updates every player's top text. At CheeseLevel
 * the next interaction gives the player a TACO and removes this object.
 */
using UnityEngine;
using Mirror;
using UnityEngine.SceneManagement;

public class Taco : InteractableItem
{

	/// <summary>
	/// Set by OnStartServer from a root object named GameHandler; stays null if none exists.
	/// </summary>
	private Game game;
	
	[SerializeField]
	private MeshRenderer Beef;
	[SerializeField]
	private MeshRenderer Lettuce;
	[SerializeField]
	private MeshRenderer Cheese;

	[SyncVar(hook = nameof(HandleLevelChangeServer))]
        public int Level;
        public const int BeefLevel = 1;
        public const int LettuceLevel = 2;
        public const int CheeseLevel = 3;
	public const int Taco_Ready = CheeseLevel;
	private int numCheese = 0;
	private NetworkManagerMK room;
	/// <summary>
	/// Fetches and caches the network manager on first use.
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


	public override void OnStartClient()
        {
        	Debug.Log("Taco OnStartClient was called");
        	// All toppings start hidden until the RPC enables them.
        	Beef.enabled = false;
		Lettuce.enabled = false;
		Cheese.enabled = false;
		
        }

	
		public override void OnStartServer()
    {
        Scene activeScene = SceneManager.GetActiveScene();
        GameObject[] rootObjects = activeScene.GetRootGameObjects();
        foreach (GameObject rootObj in rootObjects){
        	
        	if(rootObj.name == "GameHandler"){
        		game = rootObj.GetComponent<Game>();
        		return;
        	}
        }
        return;
    }
	
	
        [ServerCallback]
        private void HandleLevelChangeServer(int oldLevel, int newLevel)
        {
            game.UpdateGame(this);
            HandleLevelChangeClient(oldLevel, newLevel);
            
          
        }

        [ClientRpc]
            private void HandleLevelChangeClient(int oldLevel, int newLevel)
        {
		// Checks use >=, so a level also shows every lower topping, e.g. Level 2 enables beef and
		// lettuce.
		if(newLevel >= BeefLevel){
			Beef.enabled = true;
			foreach(NetworkGamePlayer p in Room.GamePlayers){
                p.ChangeTopText("");
			}
        }
		if(newLevel >= LettuceLevel){
			Lettuce.enabled = true;
		}
		if(newLevel >= CheeseLevel){
			Cheese.enabled = true;
		}
		if(newLevel >= CheeseLevel){
			foreach(NetworkGamePlayer p in Room.GamePlayers){
				p.ChangeTopText("Pick up the Taco and give it to the customer!");
			}
		}
		
        } 

        [Server]
        public void UpdateCheeseAmount(){
        	numCheese++;
        	// CheeseLevel doubles as the cheese count: the third shredded cheese sets Level to 3;
        	// later ones only raise the counter.
        	if(numCheese==CheeseLevel){
        		Level = CheeseLevel;
        	}
        }
        
        
        [Server]
        public override void Interact(NetworkGamePlayer interactingPlayer)
        {
        	// A finished taco is picked up whatever the player holds.
        	if(Level == CheeseLevel){
        		interactingPlayer.item = new Item(Item.ItemID.TACO);
        		NetworkServer.Destroy(gameObject);
        		return;
        	}

        	// Other items are ignored and the player keeps them.
        	switch (interactingPlayer.item.ID){
        		case (Item.ItemID.BEEF):
        			Level = BeefLevel; 
        			interactingPlayer.Score = interactingPlayer.Score + 500;
        			interactingPlayer.ClearItem();
        			break;
        		case (Item.ItemID.LETTUCE):
        			Level = LettuceLevel; 
        			interactingPlayer.Score = interactingPlayer.Score + 500;
        			interactingPlayer.ClearItem();
        			break;
			case (Item.ItemID.SHREDDED_CHEESE):
				UpdateCheeseAmount();
				interactingPlayer.Score = interactingPlayer.Score + 200;
				interactingPlayer.ClearItem();
				break;
        	}
        	
        	
        }

}
