/// <summary>
/// Declares three JoystickType values with the explicit integers 0, 1 and 2.
/// </summary>
public enum JoystickType
{
    Fixed = 0,
    Floating = 1,
    Dynamic = 2
}
