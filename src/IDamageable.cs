/// <summary>
/// Anything that can take damage: bullets, rockets, snowballs and melee hits look it up with
/// GetComponentInParent.
/// </summary>
public interface IDamageable
{
    void TakeDamage(float amount);
}
