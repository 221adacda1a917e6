/*
 * Shows a user's active SharePoint storage connections and lets them add one through OAuth sign-in
 * or remove one. The constructor fills the translated strings, creates the connection store and
 * hands that same store to the OAuth service, binds the observable list and loads it. Connecting
 * checks the store for an existing SharePoint record, runs authentication with a five-minute
 * limit, then reloads the list. Disconnecting asks for confirmation, removes the record by source
 * type and reloads. Both paths set ConnectionsChanged so the caller can tell whether anything
 * changed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Core.Services;
using Welvidex.AIAssistant.Translations;

namespace Welvidex.AIAssistant.WPF.Controls
{
    public partial class StorageConnectionsDialog : CustomWindow
    {
        /// <summary>
        /// The OAuth service is given this same instance, and RefreshConnections reads from it
        /// after authentication completes.
        /// </summary>
        private readonly Core.Services.UserStorageConnectionStore _connectionStore;
        private readonly Core.Services.SharePointOAuthService _sharePointOAuth;
        private readonly string _userId;
        /// <summary>
        /// This is bound as the ItemsSource, so Clear and Add update the visible list without
        /// rebinding.
        /// </summary>
        private readonly ObservableCollection<ConnectionViewModel> _connections = [];

        /// <summary>
        /// These hold message and status texts that are read only when used, so they start empty
        /// and are filled by TranslateStrings in the constructor.
        /// </summary>
        private string _connectionLimitText = string.Empty;
        private string _connectionLimitTitle = string.Empty;
        private string _sharepointStatusConnectText = string.Empty;
        private string _sharepointStatusConnectionSuccededText = string.Empty;
        private string _sharepointStatusConnectionSuccededMessageBoxText = string.Empty;
        private string _sharepointStatusConnectionSuccededMessageBoxTitle = string.Empty;
        private string _sharepointStatusTimeoutText = string.Empty;
        private string _sharepointStatusConnectionFailedText = string.Empty;
        private string _disconnectMsgText = string.Empty;
        private string _filesNeverDeletedText = string.Empty;
        private string _disconnectMsgTitle = string.Empty;

        /// <summary>
        /// These start with resource defaults and are overwritten by TranslateStrings, which then
        /// raises change notifications for their properties.
        /// </summary>
        private string _windowTitle = UiResources.CONNECTION_DIALOG_TITLE;
        private string _activeConnectionsText = UiResources.CONNECTIONS_DIALOG_ACTIVE_CONNECTIONS;
        private string _noConnectionsText = UiResources.CONNECTIONS_DIALOG_NO_CONNECTIONS;
        private string _disconnectBtnText = UiResources.CONNECTIONS_DIALOG_DISCONNECT_BTN_TEXT;
        private string _addConnectionText = UiResources.CONNECTIONS_DIALOG_ADD_CONNECTION;
        private string _sharepointDescText = UiResources.CONNECTIONS_DIALOG_SHAREPOINT_DESC;
        private string _connectSharePointBtnText = UiResources.CONNECTIONS_DIALOG_CONNECT_SHAREPOINT;
        private string _closeBtnText = UiResources.CONNECTIONS_DIALOG_CLOSE_BTN_TEXT;

        /// <summary>
        /// The properties have no setters, so bindings only see new text when TranslateStrings
        /// raises NotifyPropertyChanged for them.
        /// </summary>
        public string WindowTitle => _windowTitle;
        public string ActiveConnectionsText => _activeConnectionsText;
        public string NoConnectionsYetText => _noConnectionsText;
        public string DisconnectBtnText => _disconnectBtnText;
        public string AddConnectionText => _addConnectionText;
        public string SharePointDescText => _sharepointDescText;
        public string ConnectSharePointBtnText => _connectSharePointBtnText;
        public string CloseBtnText => _closeBtnText;

        // Set when a connection was added or removed while the dialog was open.
        public bool ConnectionsChanged { get; private set; }

        public StorageConnectionsDialog(string userId)
        {
            // Runs before InitializeComponent so the fields already hold translated values when
            // the XAML bindings first read them.
            TranslateStrings();
            InitializeComponent();
            UiService.LanguageChanged += OnLanguageChanged;
            // Unsubscribing on close stops the language event from keeping a reference to a closed
            // dialog.
            Closed += (_, _) => UiService.LanguageChanged -= OnLanguageChanged;

            _connectionStore = new Core.Services.UserStorageConnectionStore();
            _sharePointOAuth = new Core.Services.SharePointOAuthService(_connectionStore);
            _userId = userId;

            ConnectionsItemsControl.ItemsSource = _connections;
            RefreshConnections();
        }

        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            // Status text that is already on screen keeps its old language until the next connect
            // attempt sets it again.
            TranslateStrings();
        }

        private void TranslateStrings()
        {
            Translate("CONNECTIONS_DIALOG_CONNECTION_LIMIT_TEXT", out _connectionLimitText);
            Translate("CONNECTIONS_DIALOG_CONNECTION_LIMIT_TITLE", out _connectionLimitTitle);
            Translate("CONNECTIONS_DIALOG_SHAREPOINT_STATUS_AUTHORISATION_OPENING_BROWSER", out _sharepointStatusConnectText);
            Translate("CONNECTIONS_DIALOG_SHAREPOINT_STATUS_CONNECTED", out _sharepointStatusConnectionSuccededText);
            Translate("CONNECTIONS_DIALOG_SHAREPOINT_STATUS_CONNECTED_MESSAGE_BOX_TEXT", out _sharepointStatusConnectionSuccededMessageBoxText);
            Translate("CONNECTIONS_DIALOG_SHAREPOINT_STATUS_CONNECTED_MESSAGE_BOX_TITLE", out _sharepointStatusConnectionSuccededMessageBoxTitle);
            Translate("CONNECTIONS_DIALOG_SHAREPOINT_STATUS_CONNECTION_TIMEOUT", out _sharepointStatusTimeoutText);
            Translate("CONNECTIONS_DIALOG_SHAREPOINT_STATUS_CONNECTION_FAILED", out _sharepointStatusConnectionFailedText);
            Translate("CONNECTIONS_DIALOG_DISCONNECT_MSG", out _disconnectMsgText);
            Translate("CONNECTIONS_DIALOG_FILES_NEVER_DELETED", out _filesNeverDeletedText);
            Translate("CONNECTIONS_DIALOG_DISCONNECT_MSG_TITLE", out _disconnectMsgTitle);
            Translate("CONNECTION_DIALOG_TITLE", out _windowTitle);
            Translate("CONNECTIONS_DIALOG_ACTIVE_CONNECTIONS", out _activeConnectionsText);
            Translate("CONNECTIONS_DIALOG_NO_CONNECTIONS", out _noConnectionsText);
            Translate("CONNECTIONS_DIALOG_DISCONNECT_BTN_TEXT", out _disconnectBtnText);
            Translate("CONNECTIONS_DIALOG_ADD_CONNECTION", out _addConnectionText);
            Translate("CONNECTIONS_DIALOG_SHAREPOINT_DESC", out _sharepointDescText);
            Translate("CONNECTIONS_DIALOG_CONNECT_SHAREPOINT", out _connectSharePointBtnText);
            Translate("CONNECTIONS_DIALOG_CLOSE_BTN_TEXT", out _closeBtnText);

            // Only the bound properties need notifying, because the private message fields are
            // read at the moment a message is built.
            NotifyPropertyChanged(nameof(WindowTitle));
            NotifyPropertyChanged(nameof(ActiveConnectionsText));
            NotifyPropertyChanged(nameof(NoConnectionsYetText));
            NotifyPropertyChanged(nameof(DisconnectBtnText));
            NotifyPropertyChanged(nameof(AddConnectionText));
            NotifyPropertyChanged(nameof(SharePointDescText));
            NotifyPropertyChanged(nameof(ConnectSharePointBtnText));
            NotifyPropertyChanged(nameof(CloseBtnText));
        }

        // Rebuilds the list from the store, showing only connected SharePoint connections.
        private void RefreshConnections()
        {
            // The list is cleared and rebuilt in full rather than patched. For example, a store
            // with one Active SharePoint record and one record in another status shows one row.
            // The source type comparison ignores case, so "sharepoint" also matches.
            _connections.Clear();
            foreach (UserStorageConnection connection in _connectionStore.GetAll(_userId)
                .Where(c => c.Status == Core.Models.ConnectionStatus.Active
                    && string.Equals(c.SourceType, nameof(ConnectionProvider.SharePoint), StringComparison.OrdinalIgnoreCase)))
            {
                _connections.Add(new ConnectionViewModel(connection));
            }

            // The placeholder appears only when the filter left no rows.
            NoConnectionsText.Visibility = _connections.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void ConnectSharePointButton_Click(object sender, RoutedEventArgs e)
        {
            // This check uses whatever Get returns for the SharePoint source type and does not
            // apply the Active filter that RefreshConnections uses.
            UserStorageConnection? existing = _connectionStore.Get(_userId, nameof(ConnectionProvider.SharePoint));
            if (existing != null)
            {
                // The result is discarded because the box only informs and returns early.
                _ = Dialogs.CustomMessageBox.Show(_connectionLimitText, _connectionLimitTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Disabling the button blocks a second authentication from starting while this one is
            // awaited. The finally block turns it back on.
            ConnectSharePointButton.IsEnabled = false;
            SharePointStatusText.Text = _sharepointStatusConnectText;
            SharePointStatusText.Foreground = Brushes.Gray;
            SharePointStatusText.Visibility = Visibility.Visible;

            using CancellationTokenSource timeoutCts = new(TimeSpan.FromMinutes(5));
            // The token source cancels after five minutes, and AuthenticateAsync receives that
            // token.
            try
            {
                await _sharePointOAuth.AuthenticateAsync(_userId, timeoutCts.Token);
                // The flag is set before the refresh, so the caller sees the change even if a
                // later line throws.
                ConnectionsChanged = true;
                RefreshConnections();
                SharePointStatusText.Foreground = Brushes.Green;
                SharePointStatusText.Text = $"\U0001F4D6 {_sharepointStatusConnectionSuccededText}";
                _ = Dialogs.CustomMessageBox.Show(_sharepointStatusConnectionSuccededMessageBoxText, _sharepointStatusConnectionSuccededMessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (OperationCanceledException)
            {
                // A cancelled token surfaces here, including as TaskCanceledException, which
                // derives from OperationCanceledException. It is reported as a timeout, and this
                // catch must stay ahead of the general one.
                SharePointStatusText.Foreground = Brushes.Red;
                SharePointStatusText.Text = _sharepointStatusTimeoutText;
            }
            catch (Exception ex)
            {
                SharePointStatusText.Foreground = Brushes.Red;
                // Any other failure shows the translated prefix followed by the exception message,
                // for example "<failed text>: <message>".
                SharePointStatusText.Text = $"{_sharepointStatusConnectionFailedText}: {ex.Message}";
            }
            finally
            {
                // This runs on success, timeout and failure alike, so the button is never left
                // disabled.
                ConnectSharePointButton.IsEnabled = true;
            }
        }

        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            // The row's Button carries its ConnectionViewModel as DataContext from the item
            // template. A click from anything else is ignored.
            if (sender is not Button { DataContext: ConnectionViewModel vm })
                return;

            // The text is built as the disconnect text, a space and the display name, then a blank
            // line and the note about files.
            string confirmMessage = $"{_disconnectMsgText} {vm.DisplayName}\n\n{_filesNeverDeletedText}";

            MessageBoxResult confirmation = Dialogs.CustomMessageBox.Show(confirmMessage, _disconnectMsgTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);

            // Any answer other than Yes, including closing the box, leaves the store untouched.
            if (confirmation != MessageBoxResult.Yes)
                return;

            // Removal is keyed by user and source type, not by a connection id, so it removes that
            // user's record for the row's source type.
            _connectionStore.Remove(_userId, vm.SourceType);
            ConnectionsChanged = true;
            RefreshConnections();
        }

        /// <summary>
        /// Closing raises Closed, which detaches the language handler.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}
