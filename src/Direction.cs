/// <summary>
/// Lists four directions in the order Left, Down, Right, Up, numbered 0 to 3.
/// </summary>
public enum Direction
{
	Left, Down, Right, Up
}
