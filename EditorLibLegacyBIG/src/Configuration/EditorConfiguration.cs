namespace Editor.Lib.Configuration;

/// <summary>
///     The settings the editor reads.
/// </summary>
public sealed class EditorConfiguration
{
    public static EditorConfiguration Current { get; } = new();

    /// <summary>
    ///     Whether the mesh views start with their property grid collapsed.
    /// </summary>
    public bool HidePropertyGridOnMeshView { get; set; }

    /// <summary>
    ///     A writable folder for the editor's data, under the user's local application data; created when missing.
    /// </summary>
    public string EditorDataFolderAbsolute =>
        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Editor")).FullName;
}
