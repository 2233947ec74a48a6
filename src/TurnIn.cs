using UnityEngine;
using Mirror;

public class TurnIn : NetworkBehaviour
{
	[SerializeField]
	private Game game;
	
	[ServerAttribute]
        public void UpdateGame()
        {
        	game.EndGame();
        }
}
