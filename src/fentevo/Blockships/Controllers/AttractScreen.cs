/*
 * Shows a trailer after the start menu sits idle. In the StartMenu state idle time grows each
 * frame, and any button or stick movement from any player resets it; past Timeout the trailer
 * starts. In the Trailer state a Start press, or the movie finishing, ends it and returns to the
 * start menu through GameController.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using fentevo.Utils;

namespace fentevo.Blockships.Controllers
{
    [RequireComponent(typeof(AudioSource))]
    public class AttractScreen : MonoBehaviour
    {
        public MovieTexture Trailer;
        AudioSource Audio;
        public float Timeout;
        float idle;
        // Use this for initialization
        void Start()
        {
            GetComponent<RawImage>().texture = Trailer;
            Audio = GetComponent<AudioSource>();
        }

        // Update is called once per frame
        void Update()
        {
            if(Singleton<GameController>.Instance.GameState == GameState.StartMenu)
            {
                idle += Time.deltaTime;

                // The timeout is checked before this frame's input, so input on the same frame as
                // the timeout does not stop the trailer.
                if (idle > Timeout)
                {
                    idle = 0;
                    StartTrailer();
                }

                foreach (Player player in ReInput.players.GetPlayers())
                {
                    // A stick counts as activity when Math.Approximately with tolerance 0.001 does
                    // not match its axis to 0.
                    if (player.GetAnyButton() || !Math.Approximately(player.GetAxis(Controls.Horizontal), 0.0f, 0.001f) ||
                        !Math.Approximately(player.GetAxis(Controls.Vertical), 0.0f, 0.001f))
                    {
                        idle = 0;
                    }

                }
            } else if(Singleton<GameController>.Instance.GameState == GameState.Trailer)
            {
                 foreach (Player player in ReInput.players.GetPlayers())
                {
                    if (player.GetButton(Controls.Start))
                    {
                        idle = 0;
                        Debug.Log("Start Button");
                        Singleton<GameController>.Instance.GetComponent<JoystickVibrationHelper>().RandomVibration(player, JoystickVibrationHelper.Short);
                        EndTrailer();
                        // Returning here skips the playback check, so EndTrailer runs once this
                        // frame.
                        return;
                    }
                }

                if(Trailer.isPlaying)
                {
                    return;
                } else
                {
                    EndTrailer();
                }
               
            }
        }

        public void EndTrailer ()
        {
            Debug.Log("End Trailer");
            // The trailer is shown and hidden by toggling the parent Canvas.
            transform.parent.gameObject.GetComponent<Canvas>().enabled = false;
            Trailer.Stop();
            Singleton<GameController>.Instance.StartMenu();
        }

        public void StartTrailer()
        {
            Debug.Log("Start Trailer");
            if(Singleton<GameController>.Instance.GameState == GameState.StartMenu)
            {
                Singleton<GameController>.Instance.MainMenu.SetActive(false);
            }
            Singleton<GameController>.Instance.GameState = GameState.Trailer;
            transform.parent.gameObject.GetComponent<Canvas>().enabled = true;
            // MovieTexture.Stop rewinds to the beginning, so every trailer plays from the start.
            Trailer.Stop();
            Trailer.Play();
        }
    }

}
