using System;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AlveRo.Gui
{
    /// <summary>
    /// Interaction logic for ServerLoginDialog.xaml
    /// </summary>
    public partial class ServerLoginDialog : Window
    {
        /// <summary>
        /// Static, so all dialog instances share the same two image objects.
        /// </summary>
        private static ImageSource closeActiveSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"..\Images\close_active.png", UriKind.Relative));
        private static ImageSource closeInactiveSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"..\Images\close_inactive.png", UriKind.Relative));

        public ServerLoginDialog(string userEmail, string password)
        {
            this.InitializeComponent();

            // if the username is set already then pre-populate it in the UI
            this.emailControl.Text = (userEmail != null) ? userEmail : String.Empty;
            // The password is shown pre-filled but is not checked here.
            this.passControl.Password = password;
             //set focus to email field (can be set with XAML only in .net 4.0
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focus is set on Loaded because the field cannot take focus before the window is
            // loaded.
            emailControl.Focus();
            
        }

        // Used to trap the 'Enter' and 'Escape' key presses
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Enter goes through the same e-mail check as the Connect button, and Escape acts as
            // Cancel.
            if (e.Key == Key.Return)
                OnConnectClicked(sender, e);
            else if (e.Key == Key.Escape)
                OnCancelClicked(sender, e);
        }

        #region Button Handlers
        private void OnConnectClicked(object sender, RoutedEventArgs e)
        {
            // Ensure email is a valid email address
            if (!EmailValid(emailControl.Text))
            {
                // The dialog stays open so the address can be corrected.
                MessageBox.Show("This is not a valid email address.");
            }
            else
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        public bool AllowConnect()
        {
            // Returns false when the dialog was cancelled or closed without a result.
            return this.DialogResult.GetValueOrDefault();
        }
        #endregion Button Handlers

        /// <summary>
        /// Checks whether the given text is a well formed email address.
        /// </summary>
        /// <param name="email">The text to check.</param>
        /// <returns>True if the address is valid, false otherwise.</returns>
        public bool EmailValid(string email)
        {
            try
            {
                // Empty text is rejected first, because MailAddress throws ArgumentException
                // rather than FormatException for it.
                if (string.IsNullOrEmpty(email))
                    return false;
                new MailAddress(email);
            }
            catch (FormatException)
            {
                return false;
            }
            return true;
        }
    }
}
