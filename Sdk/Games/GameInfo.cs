namespace Sdk.Games;

/// <summary>
///     The game the tool works on.
/// </summary>
public sealed class GameInfo
{
    /// <summary>
    ///     The name the game's Live Editor installation registers under, as in "&lt;name&gt; Live Editor".
    /// </summary>
    public required string LiveEditorRegistryName { get; init; }
}
