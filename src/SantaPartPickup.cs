/*
 * Trigger pickup that hands its part type to a SantaPartsManager on the entering collider or one
 * of its parents. A refused Collect, such as for a part already held, leaves the pickup in place
 * and plays no effect.
 */
using UnityEngine;

public class SantaPartPickup : MonoBehaviour
{
    [Header("Pickup Settings")]
    public SantaPartType partType;
    public bool destroyOnPickup = true;
    public GameObject pickupVfx;     // optional
    public float vfxLife = 1.5f;     // optional

    private void OnTriggerEnter(Collider other)
    {
        var mgr = other.GetComponentInParent<SantaPartsManager>();
        if (mgr == null) return;

        if (!mgr.Collect(partType)) return;

        if (pickupVfx != null)
        {
            var fx = Instantiate(pickupVfx, transform.position, Quaternion.identity);
            Destroy(fx, vfxLife);
        }

        if (destroyOnPickup) Destroy(gameObject);
        else gameObject.SetActive(false);
    }
}
