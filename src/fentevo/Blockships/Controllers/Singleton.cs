using System;
using fentevo.Blockships.Utils;
using UnityEngine;

namespace fentevo.Blockships.Controllers
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        /// <summary>
        /// The scene's active T, looked for again once the one found is destroyed. Where there is
        /// none: a copy of the Resources prefab that T's [Prefab] names, else a new object with T.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                }
                if (instance == null)
                {
                    var prefab = (PrefabAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(PrefabAttribute));
                    GameObject asset = prefab == null ? null : Resources.Load(prefab.Name) as GameObject;
                    instance = asset ? Instantiate(asset).GetComponent<T>() : null;
                }
                if (instance == null)
                {
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return instance;
            }
        }
    }
}
