/// <summary>
/// What a keypad button does when pressed.
/// </summary>
public enum KeypadButtonType
{
    Digit,
    Clear,
    Enter
}
