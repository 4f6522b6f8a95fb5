// Stand-in for the Unity engine's UI and event system (UnityEngine.UI, UnityEngine.EventSystems,
// UnityEngine.SceneManagement): state only, nothing is drawn. Not Unity's code; written from the
// game's calls.
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Canvas : Behaviour
    {
    }

    public class Selectable : MonoBehaviour
    {
        /// <summary>
        /// Sends OnDeselect to the object selected before and OnSelect to this one.
        /// </summary>
        public void Select()
        {
            EventSystem system = EventSystem.current;
            GameObject previous = system.selected;
            if (previous == gameObject)
            {
                return;
            }
            system.selected = gameObject;
            var data = new BaseEventData();
            if (previous)
            {
                previous.GetComponents<IDeselectHandler>().ToList().ForEach(h => h.OnDeselect(data));
            }
            GetComponents<ISelectHandler>().ToList().ForEach(h => h.OnSelect(data));
        }
    }

    public class Button : Selectable
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    /// <summary>
    /// Keeps which object is selected.
    /// </summary>
    public class EventSystem
    {
        internal GameObject selected;

        public static EventSystem current { get; } = new EventSystem();

        public GameObject currentSelectedGameObject { get { return selected; } }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// The game names this namespace but calls nothing in it: the host loads the one scene.
    /// </summary>
    public static class SceneManager
    {
    }
}
