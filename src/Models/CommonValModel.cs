namespace telbevo.Models;

/// <summary>
/// A single value sent to or received from the server, such as a token or an e-mail address.
/// </summary>
public class CommonValModel
{
    public string   Val     {   get; set;   } = string.Empty;
}
