/// <summary>
/// Declares a callback type that takes two page indices and a float.
/// </summary>
public delegate void PageControlMoveMethod(int pageA, int pageB, float f);
