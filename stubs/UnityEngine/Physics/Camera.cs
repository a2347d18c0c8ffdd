// Stand-in for Unity's Camera: a perspective view whose aspect is the screen's; the camera rig (Cinemachine) moves it.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = .3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The first enabled camera tagged MainCamera in the loaded scenes.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.AllObjects())
                    if (go.activeInHierarchy && go.CompareTag("MainCamera") && go.GetComponent<Camera>() is { enabled: true } camera)
                        return camera;
                return null;
            }
        }

        /// <summary>The view-space point at depth z for a viewport point (0..1 on both axes).</summary>
        private Vector3 ViewPoint(float vx, float vy, float z)
        {
            float tan = Mathf.Tan(fieldOfView * .5f * Mathf.Deg2Rad);
            return new Vector3((vx * 2f - 1f) * tan * aspect * z, (vy * 2f - 1f) * tan * z, z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) =>
            transform.position + transform.rotation * ViewPoint(position.x, position.y, position.z);

        /// <summary>Pixels from the bottom-left corner; z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = Mathf.Tan(fieldOfView * .5f * Mathf.Deg2Rad);
            return new Vector3((p.x / (p.z * tan * aspect) + 1f) * .5f * Screen.width, (p.y / (p.z * tan) + 1f) * .5f * Screen.height, p.z);
        }

        /// <summary>Pixels from the bottom-left corner; the ray starts on the near plane.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var near = ViewportToWorldPoint(new Vector3(pos.x / Screen.width, pos.y / Screen.height, nearClipPlane));
            return new Ray(near, near - transform.position);
        }
    }
}
