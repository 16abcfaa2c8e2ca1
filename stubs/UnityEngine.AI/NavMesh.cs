// Stand-in for Unity's navigation (not Unity): there is no baked navmesh, so every point counts
// as on the mesh and an agent walks straight toward its destination over flat ground at its own
// height, at its speed, turning toward where it walks. Written from the calls in src/.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // Every point is on the mesh: the nearest mesh point is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        const float AngularSpeed = 120f;   // Unity's default, degrees per second
        Vector3 destination;
        bool hasPath;
        bool stopped;

        public float speed { get; set; } = 3.5f;
        public bool updateRotation { get; set; } = true;
        public Vector3 velocity { get; set; }

        public bool isOnNavMesh => isActiveAndEnabled;

        public bool isStopped
        {
            get => stopped;
            set
            {
                if (Placed("isStopped")) stopped = value;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!Placed("SetDestination")) return false;
            destination = target;
            hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            if (Placed("ResetPath")) hasPath = false;
        }

        bool Placed(string member)
        {
            if (isOnNavMesh) return true;
            Debug.LogError($"\"{member}\" can only be called on an active agent that has been placed on a NavMesh.");
            return false;
        }

        internal override void EngineUpdate()
        {
            Vector3 pos = transform.position;
            var to = new Vector3(destination.x - pos.x, 0f, destination.z - pos.z);
            float distance = to.magnitude, dt = Time.deltaTime;
            if (!hasPath || stopped || distance == 0f || dt <= 0f)
            {
                velocity = Vector3.zero;
                return;
            }
            bool arriving = distance <= speed * dt;
            Vector3 step = arriving ? to : to * (speed * dt / distance);
            transform.position = pos + step;
            velocity = step * (1f / dt);
            // The last, short step would only add rounding to the heading.
            if (updateRotation && !arriving)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(to), AngularSpeed * dt);
        }
    }
}
