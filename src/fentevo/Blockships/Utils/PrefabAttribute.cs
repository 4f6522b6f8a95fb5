using System;

namespace fentevo.Blockships.Utils
{
    /// <summary>
    /// Names the Resources prefab that Singleton instantiates when the scene holds none.
    /// persistent asked Unity to keep the object across scene loads; the host loads one scene.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PrefabAttribute : Attribute
    {
        public readonly string Name;

        public PrefabAttribute(string name, bool persistent)
        {
            Name = name;
        }
    }
}
