/// <summary>
/// Santa's body parts that are collected during the game (and that the golem loses).
/// </summary>
public enum SantaPartType
{
    Head,
    LeftHand,
    RightHand,
    LeftLeg,
    RightLeg
}
