/// <summary>
/// Declares a parameterless callback type that answers with a boolean.
/// </summary>
public delegate bool BlockEventMethod();
