/// <summary>
/// Declares a parameterless callback type that returns a boolean.
/// </summary>
public delegate bool MetaCamShouldRotateHander();
