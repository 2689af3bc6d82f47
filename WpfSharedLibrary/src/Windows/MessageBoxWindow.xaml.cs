using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.ComponentModel;

namespace WpfSharedLibrary.Windows
{
    /// <summary>
    /// Interaction logic for MessageBoxWindow.xaml
    /// </summary>
    public sealed partial class MessageBoxWindow : MetroWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// The window is its own DataContext, so every bound property below raises PropertyChanged,
        /// and the open dialog refreshes when a value is changed from code.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        private string? _mainInstruction;
        public string? MainInstruction
        {
            get => _mainInstruction;
            set
            {
                // Raises the event only when the value actually changes, so assigning the same
                // text again causes no binding refresh.
                if (_mainInstruction != value)
                {
                    _mainInstruction = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MainInstruction)));
                }
            }
        }

        private string? _message;
        public string? Message
        {
            get => _message;
            set
            {
                if (_message != value)
                {
                    _message = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
                }
            }
        }

        /// <summary>
        /// Bound to the message TextBlock's FontSize, so only the body text changes size; the main
        /// instruction stays at 16.
        /// </summary>
        private int _messageFontSize;
        public int MessageFontSize
        {
            get => _messageFontSize;
            set
            {
                if (_messageFontSize != value)
                {
                    _messageFontSize = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MessageFontSize)));
                }
            }
        }

        private string? _oKButtonText;
        public string? OKButtonText
        {
            get => _oKButtonText;
            set
            {
                if (_oKButtonText != value)
                {
                    _oKButtonText = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OKButtonText)));
                }
            }
        }

        private string? _cancelButtonText;
        public string? CancelButtonText
        {
            get => _cancelButtonText;
            set
            {
                if (_cancelButtonText != value)
                {
                    _cancelButtonText = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CancelButtonText)));
                }
            }
        }

        private string? _secondaryButtonText;
        public string? SecondaryButtonText
        {
            get => _secondaryButtonText;
            set
            {
                if (_secondaryButtonText != value)
                {
                    _secondaryButtonText = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SecondaryButtonText)));
                }
            }
        }

        /// <summary>
        /// Bound to the window Width. Height is sized to the content, so long text wraps and the
        /// dialog grows taller instead of wider.
        /// </summary>
        private int _windowWidth;
        public int WindowWidth
        {
            get => _windowWidth;
            set
            {
                if (_windowWidth != value)
                {
                    _windowWidth = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WindowWidth)));
                }
            }
        }

        private bool _showCancelButton;
        public bool ShowCancelButton
        {
            get => _showCancelButton;
            set
            {
                if (_showCancelButton != value)
                {
                    _showCancelButton = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowCancelButton)));
                }
            }
        }

        private bool _showOkButton;
        public bool ShowOkButton
        {
            get => _showOkButton;
            set
            {
                if (_showOkButton != value)
                {
                    _showOkButton = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowOkButton)));
                }
            }
        }

        private bool _showSecondaryButton;
        public bool ShowSecondaryButton
        {
            get => _showSecondaryButton;
            set
            {
                if (_showSecondaryButton != value)
                {
                    _showSecondaryButton = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowSecondaryButton)));
                }
            }
        }

        public MessageBoxWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Presents a dialog window with the specified instruction, message, and buttons, and returns the chosen result.
        /// </summary>
        /// <param name="owner">The owner window of the dialog.</param>
        /// <param name="mainInstruction">The main instruction for the dialog. Note that it needs to be short.</param>
        /// <param name="messageBoxText">The message of the dialog providing further context. Note that it needs to be short.</param>
        /// <param name="caption">The title of the dialog.</param>
        /// <param name="oKButtonText">The text of the OK button.</param>
        /// <param name="windowWidth">The fixed width of the dialog.</param>
        /// <param name="messageFontSize">The font size for the message.</param>
        /// <param name="showCancelButton">Indicates whether to display the Cancel button.</param>
        /// <param name="showOkButton">Indicates whether to display the OK button.</param>
        /// <param name="secondaryButtonText">The text of the secondary button.</param>
        /// <param name="secondaryButtonAction">Action to perform when the secondary button is clicked.</param>
        /// <param name="cancelButtonText">The text of the Cancel button.</param>
        /// <param name="cancelIsDefault">Indicates whether the Cancel button should be designated as default.</param>
        /// <returns>The result of the dialog: <see cref="MessageBoxResult.OK"/> if the user clicked OK; otherwise, <see cref="MessageBoxResult.Cancel"/>.</returns>
        public static MessageBoxResult ShowWindow(Window? owner = null, string? mainInstruction = null, string? messageBoxText = null, string? caption = null,
            string? oKButtonText = "OK", int windowWidth = 400, int messageFontSize = 12, bool showCancelButton = true, bool showOkButton = true, string? secondaryButtonText = null, Action? secondaryButtonAction = null,
            string? cancelButtonText = "Cancel", bool cancelIsDefault = false)
        {
            // The private _secondaryButtonAction can be set in this initializer because the
            // factory is inside the class. Title comes from caption, and a null caption leaves the
            // title bar empty.
            var messageBoxWindow = new MessageBoxWindow
            {
                Title = caption,
                MainInstruction = mainInstruction,
                Message = messageBoxText,
                Owner = owner,
                OKButtonText = oKButtonText,
                CancelButtonText = cancelButtonText,
                WindowWidth = windowWidth,
                MessageFontSize = messageFontSize,
                ShowCancelButton = showCancelButton,
                ShowOkButton = showOkButton,
                SecondaryButtonText = secondaryButtonText,
                ShowSecondaryButton = !string.IsNullOrEmpty(secondaryButtonText) && secondaryButtonAction is not null,
                _secondaryButtonAction = secondaryButtonAction
            };

            // Exactly one of OK and Cancel is the default, so Enter triggers OK unless
            // cancelIsDefault asks for Cancel.
            messageBoxWindow.OkButton.IsDefault = !cancelIsDefault;
            messageBoxWindow.CancelButton.IsDefault = cancelIsDefault;

            // ShowDialog returns false for Cancel and also when the window is closed without a
            // button, so both give Cancel. Only the OK button sets true.
            return messageBoxWindow.ShowDialog() == false ? MessageBoxResult.Cancel : MessageBoxResult.OK;
        }

        /// <summary>
        /// Setting DialogResult is what makes ShowDialog return false here.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// The secondary action runs without setting DialogResult, so the dialog stays open and its
        /// result still comes from OK or Cancel.
        /// </summary>
        private Action? _secondaryButtonAction;
        private void SecondaryButton_Click(object sender, RoutedEventArgs e)
        {
            _secondaryButtonAction?.Invoke();
        }
    }
}
