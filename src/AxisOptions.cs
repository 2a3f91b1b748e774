/// <summary>
/// Picks both axes, horizontal only or vertical only, as values 0 to 2.
/// </summary>
public enum AxisOptions
{
    Both = 0,
    Horizontal = 1,
    Vertical = 2
}
