/// <summary>
/// The game's overall state, kept in GameManager.gameState.
/// </summary>
public enum GameState
{
    Initializing,
    InMenu,
    InGame,
    Paused
}
