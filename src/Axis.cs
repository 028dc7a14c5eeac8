/// <summary>
/// Names the two planar axes, X and Y, as enumeration values 0 and 1.
/// </summary>
public enum Axis
{
    X, Y
}
