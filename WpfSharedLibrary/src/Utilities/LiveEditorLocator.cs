using System.Diagnostics;
using Microsoft.Win32;
using Sdk.Games;

namespace WpfSharedLibrary.Utilities;

/// <summary>
/// Finds the game's Live Editor launcher and tells whether it runs.
/// </summary>
public static class LiveEditorLocator
{
    /// <summary>
    /// The launcher path that the Live Editor installation registered under
    /// HKLM\SOFTWARE\&lt;registry name&gt; Live Editor, value ExePath (as
    /// <see cref="InstallLocationRegistration.Register"/> writes it), or null when there is none.
    /// </summary>
    public static string? FindInstallation(GameInfo gameInfo)
    {
        using var key = Registry.LocalMachine.OpenSubKey($"SOFTWARE\\{gameInfo.LiveEditorRegistryName} Live Editor");
        return key?.GetValue("ExePath") as string;
    }

    /// <summary>
    /// True when a process named after the launcher's file (without .exe) runs. The launcher is
    /// <paramref name="launcherPath"/>, else the registered installation; with neither it is false.
    /// </summary>
    public static bool IsRunning(GameInfo gameInfo, string? launcherPath)
    {
        if (string.IsNullOrWhiteSpace(launcherPath))
        {
            launcherPath = FindInstallation(gameInfo);
        }

        if (string.IsNullOrWhiteSpace(launcherPath))
        {
            return false;
        }

        var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(launcherPath));
        foreach (var process in processes)
        {
            process.Dispose();
        }

        return processes.Length > 0;
    }
}
