/// <summary>
/// The bunny debuffs: each colour has its own effect on the player.
/// </summary>
public enum BunnyType
{
    RedSlow,
    YellowInvertControls,
    BlueCameraShake,
    OrangeBlockView
}
