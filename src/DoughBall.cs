/*
 * A networked dough ball. When it hits a player other than its thrower, it knocks that player back
 * and makes them drop their item. After enough such hits, the server destroys it.
 */
using Mirror;
using UnityEngine;

public class DoughBall : InteractableItem
{
    [SerializeField] private Renderer renderer;
    [SerializeField] int numberOfBallsLeft = 3;
    [SyncVar] [SerializeField] public int ThrownPlayerNumber;

    void OnCollisionEnter (Collision collision)
    {
    
        //check if it is hitting a player
        NetworkGamePlayer player = collision.collider.gameObject.GetComponent<NetworkGamePlayer>();
        if(player == null){return;}
        // Hits on the thrower are ignored, so a ball never knocks back whoever spawned it.
        if(player.PlayerNumber == ThrownPlayerNumber){return;}
        player.GetExploded(this.gameObject.transform.position, 10f, true);
        numberOfBallsLeft--;
        if(numberOfBallsLeft <= 0){
            SrvDestroy();
        }
    }

    [Server]
    public void SrvDestroy(){
        Debug.Log("Destroy boi");
        NetworkServer.Destroy(this.gameObject);
    }
}
