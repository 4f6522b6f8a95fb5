using UnityEngine;

namespace fentevo.Blockships.Controllers
{
    /// <summary>
    /// Eases its camera toward TargetCameraPos, kept within ±XMax and ±YMax, and its size toward
    /// TargetOrthagraphicSize.
    /// </summary>
    public class CameraController : MonoBehaviour
    {
        public Bounds GameWorld;
        public float XMax;
        public float YMax;
        public float TargetOrthagraphicSize = 5;
        public Vector3 TargetCameraPos;
        /// <summary>
        /// Share of the remaining way covered per second.
        /// </summary>
        public float Speed = 2;

        Vector3 Target
        {
            get { return new Vector3(Mathf.Clamp(TargetCameraPos.x, -XMax, XMax), Mathf.Clamp(TargetCameraPos.y, -YMax, YMax), TargetCameraPos.z); }
        }

        void Awake()
        {
            TargetCameraPos = transform.position;
        }

        void Update()
        {
            float step = Mathf.Clamp01(Speed * Time.deltaTime);
            transform.position += (Target - transform.position) * step;
            Camera camera = GetComponent<Camera>();
            camera.orthographicSize = Mathf.Lerp(camera.orthographicSize, TargetOrthagraphicSize, step);
        }

        /// <summary>
        /// Puts the camera on its targets at once.
        /// </summary>
        public void Reset()
        {
            transform.position = Target;
            GetComponent<Camera>().orthographicSize = TargetOrthagraphicSize;
        }
    }
}
