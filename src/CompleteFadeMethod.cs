/// <summary>
/// Declares a callback type with no arguments and no return value.
/// </summary>
public delegate void CompleteFadeMethod();
