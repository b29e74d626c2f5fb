/// <summary>
/// Callback that takes a name and an argument array and returns an object.
/// </summary>
public delegate object InvokeHandler(string name, object[] args);
