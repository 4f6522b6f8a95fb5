/*
 * Shows the end-of-match scoreboard. On enable it fades out the text of inactive player panels and
 * fills in active ones from the game controller's player data. That data is round wins, core
 * kills, suicides and destroyed blocks. It then asks the game controller to spawn the biggest
 * ships. A Start or "SELECT" press from any of the first four Rewired players clears the blocks,
 * hides this screen and returns to the start menu.
 */
using UnityEngine;
using UnityEngine.UI;
using fentevo.Blockships.Utils;
using fentevo.Utils;

//namespace for controllers, dependencies will go here
namespace fentevo.Blockships.Controllers
{
    [Prefab("Screens/Post Battle Canvas", true)]
    public class PostBattle : Singleton<PostBattle>
    {
		public GameObject RootCanvas;
		public GameObject Player1;
		public GameObject Player2;
		public GameObject Player3;
		public GameObject Player4;
        public GameObject[] PlayerScores;

		void Awake()
		{
            // The root of this object's hierarchy is kept as the canvas.
            RootCanvas = gameObject.transform.root.gameObject;
            PlayerScores = new GameObject[4];
            // Panels are found by name, so the scene must hold objects named "P1" to "P4", with
            // index 0 mapping to "P1".
            Player1 = GameObject.Find("P1");
            Player2 = GameObject.Find("P2");
            Player3 = GameObject.Find("P3");
            Player4 = GameObject.Find("P4");

            PlayerScores[0] = Player1;
            PlayerScores[1] = Player2;
            PlayerScores[2] = Player3;
            PlayerScores[3] = Player4;
		}

		private int PlayerNumber(int player)
		{
			return player + 1;
		}

		public void OnEnable()
		{
            // Assumes ActivePlayers has no more than four entries, matching PlayerScores.
            for (int i = 0; i < Singleton<GameController>.Instance.ActivePlayers.Length; i++)
            {
                foreach (Text scoreText in PlayerScores[i].GetComponentsInChildren<Text>())
                {
                    if (!Singleton<GameController>.Instance.ActivePlayers[i])
                    {
                        // Alpha 0 hides an inactive panel's text while keeping its colour, so the
                        // next enable can restore it with alpha 1.
                        scoreText.color = new Color(scoreText.color.r,
                                                    scoreText.color.g,
                                                    scoreText.color.b,
                                                    0.0f);
                    }
                    else
                    {
                        scoreText.color = new Color(scoreText.color.r,
                                                    scoreText.color.g,
                                                    scoreText.color.b,
                                                    1.0f);
                    }
                    
                }

                if (Singleton<GameController>.Instance.ActivePlayers[i])
                {
                    PlayerScores[i].GetComponentInChildren<PlayerScore>().Player.text = "Player " + PlayerNumber(i);
                    PlayerScores[i].GetComponentInChildren<PlayerScore>().RoundWins.text = Singleton<GameController>.Instance.PlayerData[i].RoundWins.ToString();
                    PlayerScores[i].GetComponentInChildren<PlayerScore>().CoreKills.text = Singleton<GameController>.Instance.PlayerData[i].CoreKills.ToString();
                    PlayerScores[i].GetComponentInChildren<PlayerScore>().Suicides.text = Singleton<GameController>.Instance.PlayerData[i].Suicides.ToString();
                    // Shows how many entries BlocksDestroyed holds rather than a stored total.
                    PlayerScores[i].GetComponentInChildren<PlayerScore>().BlocksDestroyed.text = Singleton<GameController>.Instance.PlayerData[i].BlocksDestroyed.Count.ToString();
                }

            }
            Singleton<GameController>.Instance.SpawnBiggestShips();
		}

	    void Update()
	    {
            for (int i = 0; i < 4; i++) {
                // Any of the first four players can restart with START or the SELECT action.
                if (Rewired.ReInput.players.GetPlayer(i).GetButtonDown(Controls.Start) || Rewired.ReInput.players.GetPlayer(i).GetButtonDown("SELECT")) {
                    RestartGame();
                    // Leaving the loop keeps one frame from restarting more than once when several
                    // players press together.
                    break;
                }
            }
	    }

		public void RestartGame()
		{
			// Blocks are cleared before this screen is hidden and StartMenu runs.
			Singleton<GameController>.Instance.DestroyBlocks();
			this.gameObject.SetActive(false);
			Singleton<GameController>.Instance.StartMenu();
		}
    }
}
