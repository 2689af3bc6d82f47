/*
 * Checks four shared desktop helpers in isolation: byte-count formatting, temp-folder containment,
 * failure logging during registry registration, and detection of a running launcher process. The
 * logging test swaps the global Serilog logger for one that writes to an in-memory sink, so
 * whatever Register logs can be counted.
 */
using System.Globalization;
using Sdk.Games;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using WpfSharedLibrary.Utilities;

namespace Desktop.Tests;

public class SharedUtilitiesTests
{
    /// <summary>
    /// Keeps every event in memory so a test can assert on its count, level and exception.
    /// </summary>
    sealed class CollectingSink : ILogEventSink
    {
        public List<LogEvent> Events { get; } = [];
        public void Emit(LogEvent logEvent) => Events.Add(logEvent);
    }

    [Fact]
    public void SizeSuffixPicksTheUnitAndRounding()
    {
        // Fixes the decimal separator to a dot; under a culture that uses a comma, the expected
        // strings would not match.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        Assert.Equal("500.0 bytes", ByteCountToString.SizeSuffix(500));
        Assert.Equal("1.5 KB", ByteCountToString.SizeSuffix(1536));
        Assert.Equal("5.25 MB", ByteCountToString.SizeSuffix(5_505_024, 2));
        // 1,048,566 / 1024 is about 1023.99 KB, which rounds to 1024.0 at one decimal, so the
        // result moves up to the next unit.
        Assert.Equal("1.0 MB", ByteCountToString.SizeSuffix(1_048_566));
        // Zero is printed without decimals, unlike the other values.
        Assert.Equal("0 bytes", ByteCountToString.SizeSuffix(0));
        Assert.Equal("-1.5 KB", ByteCountToString.SizeSuffix(-1536));
        Assert.Throws<ArgumentOutOfRangeException>(() => ByteCountToString.SizeSuffix(1, -1));
    }

    [Fact]
    public void IsInTemporaryDirectoryTakesTheFolderAndItsChildrenOnly()
    {
        string temp = Path.TrimEndingDirectorySeparator(Path.GetTempPath());

        Assert.True(DirectoryHelper.IsInTemporaryDirectory(temp + Path.DirectorySeparatorChar));
        Assert.True(DirectoryHelper.IsInTemporaryDirectory(Path.Combine(temp, "kits", "crest.dds")));
        // A sibling folder whose name begins with the temp path must not count as inside it.
        Assert.False(DirectoryHelper.IsInTemporaryDirectory(temp + "2"));
        Assert.False(DirectoryHelper.IsInTemporaryDirectory(Path.Combine(Path.GetPathRoot(temp)!, "crest.dds")));
    }

    [Fact]
    public void RegisterLogsOneErrorWhereTheRegistryCannotBeWritten()
    {
        CollectingSink sink = new();
        Log.Logger = new LoggerConfiguration().WriteTo.Sink(sink).CreateLogger();

        // Register is expected to report the failure through the static logger rather than throw.
        InstallLocationRegistration.Register("SOFTWARE\\Editor Test", "/opt/editor/Editor.exe", "1.0");

        LogEvent logged = Assert.Single(sink.Events);
        Assert.Equal(LogEventLevel.Error, logged.Level);
        Assert.NotNull(logged.Exception);
    }

    [Fact]
    public void IsRunningLooksForAProcessNamedAfterTheLauncher()
    {
        GameInfo game = new() { LiveEditorRegistryName = "Test Game" };

        // The test host is itself running, so its own path matches a live process, while a random
        // GUID name matches none.
        Assert.True(LiveEditorLocator.IsRunning(game, Environment.ProcessPath));
        Assert.False(LiveEditorLocator.IsRunning(game, $"/nowhere/Launcher{Guid.NewGuid():N}.exe"));
    }
}
