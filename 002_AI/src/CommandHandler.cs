/// <summary>
/// Callback that receives a command's arguments as a string array.
/// </summary>
public delegate void CommandHandler(string[] args);
