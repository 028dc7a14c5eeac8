/// <summary>
/// Lists four menu resolution options, hand1x, hand2x, r1x and r2x, numbered 0 to 3.
/// </summary>
public enum MenuResolution
{
	hand1x,
	hand2x,
	r1x,
	r2x
}
