using UnityEngine;

namespace fentevo.Blockships.Controllers
{
    /// <summary>
    /// One row of round-win markers per player, and the point that flies from a winning ship to
    /// its newest marker.
    /// </summary>
    public class GameHUD : MonoBehaviour
    {
        /// <summary>
        /// Indexed by player; a row holds nothing but its markers.
        /// </summary>
        public GameObject[] ScoreRows;
        public GameObject WinMarker;
        /// <summary>
        /// Offset from one marker to the next within a row.
        /// </summary>
        public Vector3 MarkerStep;
        public MoveToScore Point;

        public void UpdateScore(int player, int roundWins, GameObject ship)
        {
            Transform row = ScoreRows[player].transform;
            while (row.childCount < roundWins)
            {
                Transform marker = Instantiate(WinMarker).transform;
                marker.SetParent(row, false);
                marker.localPosition = MarkerStep * (row.childCount - 1);
            }
            Point.transform.position = ship.transform.position;
            Point.Target = row.gameObject;
            Point.gameObject.SetActive(true);
        }

        public void Reset()
        {
            foreach (GameObject row in ScoreRows)
            {
                foreach (Transform marker in row.transform)
                {
                    Destroy(marker.gameObject);
                }
            }
            Point.gameObject.SetActive(false);
        }
    }
}
