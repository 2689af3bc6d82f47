/*
 * Backs an update prompt dialog whose bindable properties hold the update address, the current and
 * offered version strings and a message, each raising PropertyChanged only when its value changes.
 * Clicking Yes sets the dialog result to true and opens UpdateUrl through the shell's default
 * handler; if that start throws, the user is asked whether to copy the address to the clipboard
 * instead.
 */
using MahApps.Metro.Controls;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace WpfSharedLibrary.Windows
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public sealed partial class UpdateWindow : MetroWindow, INotifyPropertyChanged
    {
        private string? _updateUrl;
        public string? UpdateUrl
        {
            get => _updateUrl;
            set
            {
                // Equal values return early so bindings get no notification when nothing changed.
                if (_updateUrl == value)
                {
                    return;
                }
                _updateUrl = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpdateUrl)));
            }
        }

        private string? _currentVersion;
        public string? CurrentVersion
        {
            get => _currentVersion;
            set
            {
                if (_currentVersion == value)
                {
                    return;
                }
                _currentVersion = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentVersion)));
            }
        }

        private string? _versionNumber;
        public string? VersionNumber
        {
            get => _versionNumber;
            set
            {
                if (_versionNumber == value)
                {
                    return;
                }
                _versionNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VersionNumber)));
            }
        }

        private string? _message;
        public string? Message
        {
            get => _message;
            set
            {
                if (_message == value)
                {
                    return;
                }
                _message = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public UpdateWindow()
        {
            InitializeComponent();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // Under ShowDialog, setting DialogResult closes the window and makes ShowDialog return
            // true; the address is opened after that.
            DialogResult = true;

            // UpdateUrl must be set before the user can click Yes; a null value reaches OpenUrl
            // and throws ArgumentNullException there.
            OpenUrl(UpdateUrl!);
        }

        private void OpenUrl(string url)
        {
            ArgumentNullException.ThrowIfNull(url);
            try
            {
                // Shell execution lets the system's default handler open the address instead of
                // trying to run it as a program.
                Process.Start(new ProcessStartInfo(url)
                {
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {
                // Any exception from starting the handler lands here; the message shows the
                // address, so the user can still see it even when declining the copy.
                var result = MessageBox.Show(this, $"An error occurred while trying to open your browser to the following URL: {url}.{Environment.NewLine}Do you want to copy the URL to your clipboard?", "Error", MessageBoxButton.YesNo, MessageBoxImage.Error);
                if (result == MessageBoxResult.Yes)
                {
                    Clipboard.SetText(url);
                }
            }
        }
    }
}
