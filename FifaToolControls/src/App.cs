using System;
using System.Windows;
using Fifa_Tool.Controls.Tabs;
using HelixToolkit.Wpf.SharpDX;
using Sdk.Games;
using Sdk.Legacy;
using Sdk.Managers;

namespace Fifa_Tool
{
    /// <summary>
    /// The program's start: one window holding the kit preview editor.
    /// </summary>
    public sealed class App : Application
    {
        public static GameInfo GameInfo { get; } = new() { LiveEditorRegistryName = "FIFA" };

        public static string Version { get; } = typeof(App).Assembly.GetName().Version!.ToString(3);

        /// <summary>
        /// Shared by every viewport, so it is made once at start and disposed at exit.
        /// </summary>
        public static EffectsManager SharedEffectsManager { get; private set; } = null!;

        [STAThread]
        public static void Main() => new App().Run();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            SharedEffectsManager = new EffectsManager();

            KitPreviewEditor editor = new(new AssetManager(), new LegacyFileManager());
            MainWindow = new Window
            {
                Title = $"{Fifa_Tool.Properties.Resources.AppTitle} {Version}",
                Content = editor,
                Width = 1280,
                Height = 800
            };
            MainWindow.Closed += (_, _) => editor.Closed();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            SharedEffectsManager.Dispose();
            base.OnExit(e);
        }
    }
}
