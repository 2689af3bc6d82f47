/*
 * Starts Live Editor for a game and waits until it is detected as running, asking the user for
 * Launcher.exe when no installation is found. LaunchLiveEditorAsync checks LiveEditorLocator for a
 * running instance, resolves the launcher from the argument or the locator, falls back to a
 * selection dialog, starts the launcher elevated, then polls for up to five seconds. The returned
 * path is non-null only when the user picked it in the dialog, so a caller can store it; IsReady
 * tells whether the editor is up. OpenLiveEditorDownloadPage backs the dialog's secondary button.
 */
using Microsoft.Win32;
using Sdk.Games;
using Serilog;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WpfSharedLibrary.Windows;

namespace WpfSharedLibrary.Utilities;

public static class LiveEditorHelper
{
    /// <summary>
    /// Base of the download page address; a repository name derived from the game is appended to
    /// it.
    /// </summary>
    const string _liveEditorDownloadUrlPrefix = "https://github.com/example-author/";

    /// <summary>
    /// Launches LiveEditor from the specified <paramref name="launcherPath"/> if it is a valid 'Launcher.exe'.
    /// </summary>
    /// <param name="launcherPath">Path to Live Editor's 'Launcher.exe'.</param>
    /// <param name="gameInfo">Game's instance providing information about the game to run.</param>
    /// <param name="owner">Window that owns this dialog.</param>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    /// <returns>The resolved Live Editor launcher path and a value indicating whether Live Editor is running or became ready after launching.</returns>
    public static async Task<(string? LauncherPath, bool IsReady)> LaunchLiveEditorAsync(string? launcherPath, GameInfo gameInfo, Window owner, CancellationToken cancellationToken = default)
    {
        // Nothing needs launching; the null path tells the caller no new launcher was chosen.
        if (LiveEditorLocator.IsRunning(gameInfo, launcherPath))
        {
            Log.Information("Live Editor is already running.");
            return (LauncherPath: null, IsReady: true);
        }

        var shouldAskForLauncher = false;
        if (string.IsNullOrWhiteSpace(launcherPath))
        {
            // A blank argument falls back to the locator's search; a null or missing result is
            // caught by the existence check below.
            launcherPath = LiveEditorLocator.FindInstallation(gameInfo);
        }

        if (!File.Exists(launcherPath))
        {
            Log.Information("Live Editor Launcher path does not exist: {LauncherPath}", launcherPath);
            shouldAskForLauncher = true;
        }

        if (shouldAskForLauncher)
        {
            // OK means Select Launcher. The Download button runs its action without closing the
            // dialog, so any other outcome, such as Cancel or closing the window, abandons the
            // launch.
            if (MessageBoxWindow.ShowWindow(owner, messageBoxText: "Live Editor was not found. If you have already installed it, select Launcher.exe from its installation folder. If you have not installed it, download and install Live Editor first.", caption: "Live Editor Not Found",
                oKButtonText: "Select Launcher", messageFontSize: 14, showCancelButton: true, secondaryButtonText: "Download Live Editor", secondaryButtonAction: () => OpenLiveEditorDownloadPage(owner, gameInfo)) == MessageBoxResult.OK)
            {
                var fileDialog = new OpenFileDialog
                {
                    Title = "Select Live Editor Launcher Executable",
                    Filter = "Executable Files (*.exe)|*.exe"
                };
                // Repeats until the user picks an existing file named Launcher.exe, in any case,
                // or cancels the file dialog.
                while (true)
                {
                    if (fileDialog.ShowDialog() != true)
                    {
                        Log.Information("Live Editor launcher selection was cancelled.");
                        return (LauncherPath: null, IsReady: false);
                    }

                    if (File.Exists(fileDialog.FileName) && string.Equals(Path.GetFileName(fileDialog.FileName), "Launcher.exe", StringComparison.OrdinalIgnoreCase))
                    {
                        launcherPath = fileDialog.FileName;
                        break;
                    }

                    _ = MessageBox.Show(owner, "The selected file is not a valid Live Editor launcher. Select Launcher.exe from the Live Editor installation folder.", "Invalid Live Editor Launcher", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                Log.Information("Live Editor launch was cancelled because no launcher was selected.");
                return (LauncherPath: null, IsReady: false);
            }
        }

        // Only a path the user just selected is handed back so the caller can persist it; a path
        // passed in or found by the locator comes back as null.
        var validLauncherPath = shouldAskForLauncher ? launcherPath : null;
        // The runas verb with shell execute raises the elevation prompt. launcherPath is set here
        // because every branch with a missing file either took the dialog's file or returned.
        var startInfo = new ProcessStartInfo(launcherPath!)
        {
            UseShellExecute = true,
            Verb = "runas"
        };

        try
        {
            Log.Information("Launching Live Editor from {LauncherPath}.", launcherPath);
            // Only the process handle is released; the started editor keeps running.
            Process.Start(startInfo)?.Dispose();
        }
        catch (Win32Exception ex)
        {
            // Error 1223 is the cancelled-operation code reported when the user declines the UAC
            // prompt, so it is logged as a choice rather than an error.
            if (ex.NativeErrorCode == 1223)
            {
                Log.Information("Live Editor launch cancelled by user at the UAC prompt.");
            }
            else
            {
                Log.Error(ex, $"Failed to launch Live Editor at {launcherPath} (Win32 error {ex.NativeErrorCode}).");
            }

            return (LauncherPath: validLauncherPath, IsReady: false);
        }

        // Get the start time
        var startTimestamp = Stopwatch.GetTimestamp();
        // Polls every 10 ms for up to five seconds. A cancelled token makes Task.Delay throw, so
        // cancellation ends the method with an exception, and ConfigureAwait(true) resumes on the
        // UI thread so the message box below can use its owner.
        while (Stopwatch.GetElapsedTime(startTimestamp) < TimeSpan.FromSeconds(5))
        {
            if (LiveEditorLocator.IsRunning(gameInfo, launcherPath))
            {
                Log.Information("Live Editor launched successfully in {ElapsedMilliseconds:F0} ms.", Stopwatch.GetElapsedTime(startTimestamp).TotalMilliseconds);
                return (LauncherPath: validLauncherPath, IsReady: true);
            }

            await Task.Delay(10, cancellationToken).ConfigureAwait(true);
        }

        // A timeout still returns the selected path, so a correct selection is not lost.
        Log.Error("Live Editor did not become ready within five seconds after launching {LauncherPath}.", launcherPath);
        _ = MessageBox.Show(owner, "Live Editor failed to launch. The game will not be launched.", "Live Editor Launch Failed", MessageBoxButton.OK, MessageBoxImage.Error);
        return (LauncherPath: validLauncherPath, IsReady: false);
    }

    private static void OpenLiveEditorDownloadPage(Window owner, GameInfo gameInfo)
    {
        try
        {
            // Spaces become hyphens and a fixed suffix is added; for example, a registry name of
            // "My Game" yields "My-Game-Live-Editor".
            var repositoryName = gameInfo.LiveEditorRegistryName.Replace(' ', '-') + "-Live-Editor";
            Process.Start(new ProcessStartInfo(_liveEditorDownloadUrlPrefix + repositoryName + "/wiki/Getting-Started")
            {
                UseShellExecute = true
            })?.Dispose();
        }
        catch (Exception ex)
        {
            // Failures are shown to the user and not rethrown, since this runs from a dialog
            // button click.
            Log.Error(ex, "Failed to open the Live Editor download page.");
            _ = MessageBox.Show(owner, "The Live Editor download page could not be opened.", "Unable to Open Download Page", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
