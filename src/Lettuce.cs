/*
 * A lettuce head chopped with a knife. Each server-side interaction by a knife holder raises the
 * synced cut count, awards points and plays sound and slash effects on clients. At finalCuts the
 * head is replaced by a spawned lettuce ground item.
 */
using UnityEngine;
using Mirror;

public class Lettuce : InteractableItem
{

	[SerializeField]
	private GroundItem groundItemPrefab;

	[SerializeField] 
        private RandomSound randomSound;

	[SerializeField]
	private Animator lettuceAnimator;

    [SerializeField]
    private ParticleSystem hitPartilces;

    [SyncVar(hook = nameof(HandleCutsChange))]
        public int Cuts;

    public const int finalCuts = 20;
        
    
        /// <summary>
        /// Both the ServerCallback attribute and the isServer check keep the spawn and destroy on
        /// the server.
        /// </summary>
        [ServerCallback]
        private void HandleCutsChange(int oldCuts, int newCuts)
        {
            if (!isServer)
            {
                return;
            }

            if (newCuts >= finalCuts)
            {
            	GroundItem groundItem = Instantiate(groundItemPrefab);
            	groundItem.item = new Item(Item.ItemID.LETTUCE);
            	groundItem.transform.position = transform.position;
            	NetworkServer.Spawn(groundItem.gameObject);
            
            	NetworkServer.Destroy(gameObject);
            }
        }
        
        [Server]
        public override void Interact(NetworkGamePlayer interactingPlayer)
        {
        	
    		if(interactingPlayer.item.ID==Item.ItemID.KITCHEN_KNIFE){
    			Cuts = Cuts+1;

                // The float cast avoids integer division; Damage runs from 0 to 1, for example 5
                // cuts gives 5/20 = 0.25.
                lettuceAnimator.SetFloat("Damage", (float)Cuts/finalCuts);
                // 100 points per cut, so a full head is worth 2000.
                interactingPlayer.Score = interactingPlayer.Score + 100;
                playCutSound();
                playCutAnimation(interactingPlayer);
    		}
    		
        }

        [ClientRpc]
        private void playCutSound()
        {
            randomSound.PlaySound();
    		
        }

        [ClientRpc]
        private void playCutAnimation(NetworkGamePlayer interactingPlayer)
        {
            interactingPlayer.GetComponent<EffectControl>().PlayKnifeSlash(transform.position);
            hitPartilces.Play();

        }
}
