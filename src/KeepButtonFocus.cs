using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

using Math = fentevo.Utils.Math;

public class KeepButtonFocus : MonoBehaviour
{

    /// <summary>
    /// Start fills this with a new empty GameObject in the scene.
    /// </summary>
    GameObject lastselect;
    // Use this for initialization
    void Start()
    {
        lastselect = new GameObject();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
