using UnityEngine;

public class PlayerCombat : MonoBehaviour
{
    [Header("Fireball Settings")]
    public GameObject firePrefab;        // assign Fire prefab in Inspector
    public Transform fireSpawnPoint;     // empty GameObject at hand or in front
    public float detectionRadius = 10f;  // radius to search for enemies
    public KeyCode testKey = KeyCode.F;  // key to trigger fireball

    [Header("Rotation")]
    [Tooltip("Transform that should rotate to face the enemy (set to player model or root).")]
    public Transform rotationTransform;
    public float rotationSpeedDegreesPerSecond = 720f;
    public float maxTurnDuration = 0.25f;

    void Awake()
    {
        // Falls back to this object so the turn always has a transform to rotate.
        if (rotationTransform == null)
            rotationTransform = transform;
    }

    void Update()
    {
        if (Input.GetKeyDown(testKey))
        {
            SpawnFireball();
        }
    }

    public void SpawnFireball()
    {
        if (firePrefab == null || fireSpawnPoint == null)
        {
            Debug.LogWarning("Fire prefab or spawn point not assigned!");
            return;
        }

        Transform target = null;
        // Infinity makes the first Enemy hit always become the candidate.
        float minDistance = Mathf.Infinity;

        // Find nearest enemy with Enemy tag
        Collider[] hits = Physics.OverlapSphere(transform.position, detectionRadius);
        // An enemy with several colliders can appear more than once; only the closest position
        // wins.
        foreach (Collider hit in hits)
        {
            if (hit.CompareTag("Enemy"))
            {
                float dist = Vector3.Distance(transform.position, hit.transform.position);
                if (dist < minDistance)
                {
                    minDistance = dist;
                    target = hit.transform;
                }
            }
        }

        // If target found, turn towards it (if needed) then spawn
        if (target != null)
        {
            // Turning takes several frames, so the fireball appears after the turn, not this
            // frame.
            StartCoroutine(FaceTargetThenSpawn(target));
        }
        else
        {
            // No target: just spawn normally
            InstantiateFireball(null, fireSpawnPoint.rotation);
        }
    }

    System.Collections.IEnumerator FaceTargetThenSpawn(Transform target)
    {
        if (target == null)
        {
            InstantiateFireball(null, fireSpawnPoint.rotation);
            yield break;
        }

        Vector3 toTarget = target.position - rotationTransform.position;
        // Flattening keeps the body upright. An enemy straight above or below leaves a near-zero
        // vector that LookRotation cannot use, so it fires without turning.
        toTarget.y = 0f; // rotate only on horizontal plane
        if (toTarget.sqrMagnitude < 0.0001f)
        {
            InstantiateFireball(target, fireSpawnPoint.rotation);
            yield break;
        }

        Quaternion desired = Quaternion.LookRotation(toTarget.normalized);

        // If rotation speed is disabled (<=0), snap immediately
        if (rotationSpeedDegreesPerSecond <= 0f)
        {
            rotationTransform.rotation = desired;
            Quaternion spawnRotSnap = Quaternion.LookRotation((target.position - fireSpawnPoint.position).normalized);
            InstantiateFireball(target, spawnRotSnap);
            yield break;
        }

        float elapsed = 0f;
        // Stops within 1 degree or after maxTurnDuration. At 720 deg/s and 0.25 s, at most 180
        // degrees are turned smoothly.
        while (Quaternion.Angle(rotationTransform.rotation, desired) > 1f && elapsed < maxTurnDuration)
        {
            rotationTransform.rotation = Quaternion.RotateTowards(rotationTransform.rotation, desired, rotationSpeedDegreesPerSecond * Time.deltaTime);
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Ensure final rotation is exact
        rotationTransform.rotation = desired;

        // The target may have been destroyed during the turn: then fire straight.
        if (target == null)
        {
            InstantiateFireball(null, fireSpawnPoint.rotation);
            yield break;
        }

        // Compute projectile spawn rotation towards the exact target center
        Vector3 toTargetSpawn = (target.position - fireSpawnPoint.position).normalized;
        Quaternion spawnRot = Quaternion.LookRotation(toTargetSpawn);
        InstantiateFireball(target, spawnRot);
    }

    void InstantiateFireball(Transform target, Quaternion spawnRotation)
    {
        GameObject fire = Instantiate(firePrefab, fireSpawnPoint.position, spawnRotation);
        FireProjectile fb = fire.GetComponent<FireProjectile>();
        // Prefabs without FireProjectile still spawn but do not home.
        if (fb != null)
        {
            fb.SetTarget(target);
        }
    }
}
