/*
 * Immutable entry for a game list: display name, path, optional icon, executable path and the
 * GameInfo it describes. Values are set once in the constructor and raise no change notifications;
 * an omitted executable path is stored as an empty string.
 */
using Sdk.Games;
using System.Windows.Media;

namespace WpfSharedLibrary.ViewModels
{
    /// <summary>
    /// ViewModel for a game shown in a game list.
    /// </summary>
    public sealed class GameViewModel
    {
        public string Name { get; }
        public string Path { get; }
        public string? ExecutablePath { get; }

        public ImageSource? Icon { get; }

        public GameInfo GameInfo { get; }

        public GameViewModel(string name, string path, ImageSource? icon, GameInfo gameInfo, string executablePath = "")
        {
            Name = name;
            Path = path;
            Icon = icon;
            GameInfo = gameInfo;
            ExecutablePath = executablePath;
        }
    }
}
