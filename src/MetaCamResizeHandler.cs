/// <summary>
/// Declares a parameterless, void-returning callback type for MetaCam resize notifications.
/// </summary>
public delegate void MetaCamResizeHandler();
