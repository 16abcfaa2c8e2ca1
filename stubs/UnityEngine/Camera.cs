// Stand-in for Unity (not Unity): Camera. It renders nothing; it gives rays from screen and
// viewport points through its transform, field of view and the screen size, and Camera.main.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;

        // The enabled camera tagged MainCamera on an active object.
        public static Camera main
            => Engine.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public Ray ViewportPointToRay(Vector3 position)
        {
            float aspect = (float)Screen.width / Screen.height;
            float halfHeight = System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((position.x * 2f - 1f) * halfHeight * aspect, (position.y * 2f - 1f) * halfHeight, 1f);
            Vector3 dir = transform.TransformDirection(local).normalized;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }

        public Ray ScreenPointToRay(Vector3 position)
            => ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
    }
}
