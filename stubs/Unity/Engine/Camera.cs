// Part of the stand-in of the Unity engine: an orthographic camera looking along +z, without rotation.
using StandIn;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField]
        private float _orthographicSize = 1f;

        // Half the height of the view in world units.
        public float orthographicSize
        {
            get { return _orthographicSize; }
            set { _orthographicSize = value; }
        }

        // The first enabled camera of an active object tagged "MainCamera", else the first enabled one.
        public static Camera main
        {
            get
            {
                Camera any = null;
                foreach (GameObject go in Runtime.objects)
                {
                    Camera camera = go.destroyed || !go.activeInHierarchy ? null : go.GetComponent<Camera>();
                    if ((object)camera == null || !camera.enabled)
                    {
                        continue;
                    }
                    if (go.tag == "MainCamera")
                    {
                        return camera;
                    }
                    // Unity gives null when no enabled camera is tagged MainCamera; this stub
                    // falls back to the first enabled camera it finds.
                    any = any ?? camera;
                }
                return any;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 offset = position - transform.position;
            float halfHeight = _orthographicSize;
            float halfWidth = halfHeight * Screen.width / Screen.height;
            return new Vector3(
                (offset.x / halfWidth + 1f) * 0.5f * Screen.width,
                (offset.y / halfHeight + 1f) * 0.5f * Screen.height,
                offset.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = _orthographicSize;
            float halfWidth = halfHeight * Screen.width / Screen.height;
            return transform.position + new Vector3(
                (position.x / Screen.width * 2f - 1f) * halfWidth,
                (position.y / Screen.height * 2f - 1f) * halfHeight,
                position.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ScreenToWorldPoint(new Vector3(position.x * Screen.width, position.y * Screen.height, position.z));
        }

        // From the camera's plane, straight ahead.
        public Ray ScreenPointToRay(Vector3 position)
        {
            // Unity starts the ray on the near clip plane; this stub starts it at the camera's own
            // z.
            return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), Vector3.forward);
        }
    }
}
