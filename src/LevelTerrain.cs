/*
 * Builds a random terrain layout. Every location in TerrainLocations gets at most one item, chosen
 * by rolling against the cumulative TerrainProb weights, under a fresh parent object that replaces
 * the previous one.
 */
using UnityEngine;

public class LevelTerrain : MonoBehaviour {

    public GameObject[] TerrainItems;
    public Vector3[] TerrainLocations;
    public float[] TerrainProb;
    GameObject Terrain;

	// Use this for initialization
	void Start () {
        
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void CreateRandomLevel()
    {
        DestroyTerrain();

        Terrain = new GameObject();
        Terrain.name = "Terrain";

        if (CheckTerrainProbs())
        {
            for (int i = 0; i < TerrainLocations.Length; i++)
            {
                float probVal = Random.Range(0f, 1f);
                float currentProb = 0;
                for (int j = 0; j < TerrainProb.Length; j++)
                {
                    currentProb += TerrainProb[j];
                    // With weights 0.5 and 0.3, a roll of 0.6 passes 0.5, stops at 0.8 and places
                    // item 1, while a roll of 0.9 matches nothing and leaves the spot empty.
                    if(probVal < currentProb)
                    {
                        GameObject newItem = Instantiate(TerrainItems[j], TerrainLocations[i], Quaternion.identity);
                        newItem.transform.parent = Terrain.transform;
                        break;
                    }
                }
            }
            Terrain.transform.parent = gameObject.transform;
        } else
        {
            Debug.LogError("Invalid Terrain Loactions/Probabilities");
        }
        
    }

    public void DestroyTerrain()
    {
        Destroy(Terrain);
    }

    /// <summary>
    /// Valid only when there is one weight per item, each weight lies in 0..1 and the running total
    /// never goes above 1.
    /// </summary>
    public bool CheckTerrainProbs()
    {
        float totalProb = 0;

        if(TerrainProb.Length != TerrainItems.Length)
        {
            return false;
        }

        foreach (float prob in TerrainProb) {
            if (!ValidProbability(prob))
            {
                return false;
            } else
            {
                totalProb += prob;
                if (!ValidProbability(totalProb))
                {
                    return false;
                }
            }
        }
        

        return true;
    }

    bool ValidProbability(float prob)
    {
        if(prob < 0 || prob > 1)
        {
            return false;
        }
        return true;
    }
}
