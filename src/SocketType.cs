/// <summary>
/// Kinds of socket in the chain; GameplayManager casts Random.Range(1, 3) to Middle or Shell.
/// </summary>
public enum SocketType
{
    Start,
    Middle,
    Shell,
    Finish
}
