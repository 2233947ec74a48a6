/*
 * Server-only call that ends the game through the assigned Game.
 */
using UnityEngine;
using Mirror;

public class TurnIn : NetworkBehaviour
{
	[SerializeField]
	private Game game;
	
	[Server]
        public void UpdateGame()
        {
        	game.EndGame();
        }
}
