/// <summary>
/// Identifies which menu screen or transition state is currently active.
/// </summary>
public enum MenuState
{
    Main,
    PlayGame,
    PlayGame_Campaign,
    Options,
    Credits,
    Briefing,
    None,
    Loading,
    NextMap,
}
