/*
 * Backs the settings window, which has five pages: chat data, skills, connected storage, usage and
 * about. The constructor sets the starting control states from the stores and services. It then
 * replaces the English default labels with translations and builds the skill tree from three skill
 * folders. Click handlers act on their page at once, except for skill choices, which are saved
 * only when the window closes. The caller learns what changed by reading the SkillsChanged,
 * ConnectionsChanged and AssistantEnabledChanged flags after the dialog returns.
 */
using Welvidex.AIAssistant.Core.Services;
using Welvidex.AIAssistant.Core.Utils;
using Welvidex.AIAssistant.Core.Agents;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welvidex.AIAssistant.Translations;

namespace Welvidex.AIAssistant.WPF.Controls
{
    public partial class SettingsDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Translator id passed with every TranslateString call below.
        /// </summary>
        private const long TranslatorCore = (long)TranslatorId.eUpdaterCore;

        /// <summary>
        /// Required; its DeleteAll is the final step of deleting history and its HasAny decides
        /// whether that button starts enabled.
        /// </summary>
        private readonly ConversationStorageService _storageService;
        /// <summary>
        /// Optional; when null, deleting history skips resetting its buffer and conversation.
        /// </summary>
        private readonly SummarizingChatHistoryProvider? _chatHistoryProvider;
        private readonly AssistantService? _assistantService;
        private readonly Action? _onHistoryDeleted;
        private readonly string _userId;
        /// <summary>
        /// Reads the disabled-skill list at load and writes it back on close; its static
        /// DiscoverSkills finds the skills in each folder.
        /// </summary>
        private readonly DisabledSkillsStore _skillsStore = new();
        /// <summary>
        /// Bound as the tree's ItemsSource, so each category added here appears at once; every root
        /// is a category node whose Children are skills.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<SkillTreeNode> _skillRoots = new();
        /// <summary>
        /// Disabled skill names as loaded; on close the current unchecked set is compared with it
        /// to decide whether to save.
        /// </summary>
        private HashSet<string> _initialDisabled = new();

        // Confirmation messages — instance fields populated in TranslateStrings()
        private string settingsEraseMemoryBtnConfirmationText = string.Empty;
        /// <summary>
        /// Text and title of the delete-history confirmation box; the erase-memory box uses an
        /// English title instead.
        /// </summary>
        private string settingsDeleteHistoryBtnConfirmationText = string.Empty;
        private string settingsDeleteHistoryBtnConfirmationTitle = string.Empty;

        // Static (non-nullable) translated strings
        private string _windowTitle = Strings_en_GB.settingsSettings;
        /// <summary>
        /// Each label field starts as the English text and is overwritten by TranslateStrings
        /// through its ref parameter.
        /// </summary>
        private string _navChatText = Strings_en_GB.settingsChat;
        private string _navSkillsText = Strings_en_GB.settingsSkills;
        private string _navConnectedStorageText = Strings_en_GB.settingsConnected_storage;
        private string _navUsageText = Strings_en_GB.settingsUsage;
        private string _navAboutText = Strings_en_GB.settingsAbout;
        private string _chatHeaderText = Strings_en_GB.settingsChat;
        private string _enableAssistantLabel = Strings_en_GB.settingsEnable_assistant_for_hesiod;
        private string _deleteHistoryLabel = Strings_en_GB.settingsDelete_all_previous_discussions__files_you_shared_in_this_assistant;
        private string _deleteAllBtnText = Strings_en_GB.settingsDelete_all;
        private string _deleteMemoryLabel = Strings_en_GB.settingsDelete_memory;
        private string _deleteBtnText = Strings_en_GB.settingsDelete;
        private string _skillsHeaderText = Strings_en_GB.settingsSkills;
        private string _connectedStorageHeader = Strings_en_GB.settingsConnected_storage;
        private string _manageStorageLabel = Strings_en_GB.settingsManage_connections_to_storage_solutions;
        private string _manageBtnText = Strings_en_GB.settingsManage;
        private string _usageHeaderText = Strings_en_GB.settingsUsage;
        private string _tokenUsageLabel = Strings_en_GB.settingsToken_usage;
        private string _aboutHeaderText = Strings_en_GB.settingsAbout;
        private string _aboutAppName = Strings_en_GB.settingsHesiod__welvidex_s_ai_assistant;
        private string _quotaInfoUnavailable = Strings_en_GB.settingsQuota_information_not_available;
        /// <summary>
        /// Shown in red on the Usage page when the quota reports HasQuota as false.
        /// </summary>
        private string _quotaLimit = Strings_en_GB.settingsın_limit;
        /// <summary>
        /// Used as the format string in RefreshQuotaDisplay with the remaining token count as
        /// argument 0, so the number only shows where this text carries a {0} placeholder;
        /// TranslateStrings overwrites it.
        /// </summary>
        private string _quotaRemaining = $"{Strings_en_GB.settingsremaining}: 0";

        // Public properties for XAML bindings
        public string WindowTitle => _windowTitle;
        /// <summary>
        /// Getter-only, so bindings see a new value only when TranslateStrings raises
        /// PropertyChanged for the property.
        /// </summary>
        public string NavChatText => _navChatText;
        public string NavSkillsText => _navSkillsText;
        public string NavConnectedStorageText => _navConnectedStorageText;
        public string NavUsageText => _navUsageText;
        public string NavAboutText => _navAboutText;
        public string ChatHeaderText => _chatHeaderText;
        public string EnableAssistantLabel => _enableAssistantLabel;
        public string DeleteHistoryLabel => _deleteHistoryLabel;
        public string DeleteAllBtnText => _deleteAllBtnText;
        public string DeleteMemoryLabel => _deleteMemoryLabel;
        public string DeleteBtnText => _deleteBtnText;
        public string SkillsHeaderText => _skillsHeaderText;
        public string ConnectedStorageHeader => _connectedStorageHeader;
        public string ManageStorageLabel => _manageStorageLabel;
        public string ManageBtnText => _manageBtnText;
        public string UsageHeaderText => _usageHeaderText;
        public string TokenUsageLabel => _tokenUsageLabel;
        public string AboutHeaderText => _aboutHeaderText;
        public string AboutAppName => _aboutAppName;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName would supply the calling member's name, but every call here passes the
        /// name explicitly with nameof.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = "")
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null handler to invoke.
            var handler = PropertyChanged;
            if (handler is null) return;
            handler(this, new PropertyChangedEventArgs(property));
        }

        // Flags set when settings change that require the caller to refresh data
        public bool SkillsChanged { get; private set; }
        /// <summary>
        /// Set only when the nested connections dialog reports a change, and never reset, so
        /// opening that dialog again without changes keeps it true.
        /// </summary>
        public bool ConnectionsChanged { get; private set; }
        /// <summary>
        /// Set on every toggle click, even if the user ends on the original value.
        /// </summary>
        public bool AssistantEnabledChanged { get; private set; }

        /// <summary>
        /// Order matters: the named controls exist only after InitializeComponent, and the tree's
        /// ItemsSource is set before LoadSkills fills the collection.
        /// </summary>
        public SettingsDialog(ConversationStorageService storageService, SummarizingChatHistoryProvider? chatHistoryProvider, AssistantService? assistantService, string userId, Action? onHistoryDeleted)
        {
            InitializeComponent();
            _storageService = storageService;
            _chatHistoryProvider = chatHistoryProvider;
            _assistantService = assistantService;
            _userId = userId;
            _onHistoryDeleted = onHistoryDeleted;

            // Nothing to delete means the button starts disabled.
            DeleteHistoryBtn.IsEnabled = _storageService.HasAny();
            var memory = new UserMemoryStore(null);
            // Built the same way as in EraseMemoryBtn_Click, so both read the same memory.
            EraseMemoryBtn.IsEnabled = memory.HasMemory();
            var assistantEnabledStore = new AssistantEnabledStore();
            // The toggle reflects the stored flag; EnableAssistantToggle_Click writes it back.
            EnableAssistantToggle.IsChecked = assistantEnabledStore.IsEnabled();

            // Runs after InitializeComponent, so bindings that already read the English defaults
            // pick up the translations through the events raised at its end.
            TranslateStrings();
            SkillsTreeView.ItemsSource = _skillRoots;
            LoadSkills();

            var asm = System.Reflection.Assembly.GetEntryAssembly();
            // Prefers the entry assembly's version and falls back to Version.CurrentVersion when
            // there is no entry assembly or no version; the "Version" prefix is always the English
            // text.
            VersionText.Text = $"{Strings_en_GB.settingsVersion} {asm?.GetName().Version?.ToString() ?? Welvidex.AIAssistant.Core.Utils.Version.CurrentVersion}";
            // The chat data page is shown first.
            ShowPage("DataManagement");
        }

        /// <summary>
        /// Each call passes the resource name, the English fallback, the translator id and the
        /// field that receives the result.
        /// </summary>
        private void TranslateStrings()
        {
            Translator.TranslateString(nameof(Strings_en_GB.settingsAre_you_sure_you_want_to_erase_Hesiod_s_memory_), Strings_en_GB.settingsAre_you_sure_you_want_to_erase_Hesiod_s_memory_, TranslatorCore, ref settingsEraseMemoryBtnConfirmationText);
            Translator.TranslateString(nameof(Strings_en_GB.settingsDelete_all_previous_discussions_and_files_you_shared_in_this_assistant__Are_you_sure_you_want_to_do_it_), Strings_en_GB.settingsDelete_all_previous_discussions_and_files_you_shared_in_this_assistant__Are_you_sure_you_want_to_do_it_, TranslatorCore, ref settingsDeleteHistoryBtnConfirmationText);
            // Title of the delete-history confirmation box.
            Translator.TranslateString(nameof(Strings_en_GB.settingsingConfirmation), Strings_en_GB.settingsingConfirmation, TranslatorCore, ref settingsDeleteHistoryBtnConfirmationTitle);

            Translator.TranslateString(nameof(Strings_en_GB.settingsSettings), Strings_en_GB.settingsSettings, TranslatorCore, ref _windowTitle);
            // The Chat, Skills, Connected storage, Usage and About keys are each translated twice,
            // once into the nav field and once into the page header field.
            Translator.TranslateString(nameof(Strings_en_GB.settingsChat), Strings_en_GB.settingsChat, TranslatorCore, ref _navChatText);
            Translator.TranslateString(nameof(Strings_en_GB.settingsSkills), Strings_en_GB.settingsSkills, TranslatorCore, ref _navSkillsText);
            Translator.TranslateString(nameof(Strings_en_GB.settingsConnected_storage), Strings_en_GB.settingsConnected_storage, TranslatorCore, ref _navConnectedStorageText);
            Translator.TranslateString(nameof(Strings_en_GB.settingsUsage), Strings_en_GB.settingsUsage, TranslatorCore, ref _navUsageText);
            Translator.TranslateString(nameof(Strings_en_GB.settingsAbout), Strings_en_GB.settingsAbout, TranslatorCore, ref _navAboutText);
            Translator.TranslateString(nameof(Strings_en_GB.settingsChat), Strings_en_GB.settingsChat, TranslatorCore, ref _chatHeaderText);
            Translator.TranslateString(nameof(Strings_en_GB.settingsEnable_assistant_for_hesiod), Strings_en_GB.settingsEnable_assistant_for_hesiod, TranslatorCore, ref _enableAssistantLabel);
            Translator.TranslateString(nameof(Strings_en_GB.settingsDelete_all_previous_discussions__files_you_shared_in_this_assistant), Strings_en_GB.settingsDelete_all_previous_discussions__files_you_shared_in_this_assistant, TranslatorCore, ref _deleteHistoryLabel);
            Translator.TranslateString(nameof(Strings_en_GB.settingsDelete_all), Strings_en_GB.settingsDelete_all, TranslatorCore, ref _deleteAllBtnText);
            Translator.TranslateString(nameof(Strings_en_GB.settingsDelete_memory), Strings_en_GB.settingsDelete_memory, TranslatorCore, ref _deleteMemoryLabel);
            Translator.TranslateString(nameof(Strings_en_GB.settingsDelete), Strings_en_GB.settingsDelete, TranslatorCore, ref _deleteBtnText);
            Translator.TranslateString(nameof(Strings_en_GB.settingsSkills), Strings_en_GB.settingsSkills, TranslatorCore, ref _skillsHeaderText);
            Translator.TranslateString(nameof(Strings_en_GB.settingsConnected_storage), Strings_en_GB.settingsConnected_storage, TranslatorCore, ref _connectedStorageHeader);
            Translator.TranslateString(nameof(Strings_en_GB.settingsManage_connections_to_storage_solutions), Strings_en_GB.settingsManage_connections_to_storage_solutions, TranslatorCore, ref _manageStorageLabel);
            Translator.TranslateString(nameof(Strings_en_GB.settingsManage), Strings_en_GB.settingsManage, TranslatorCore, ref _manageBtnText);
            Translator.TranslateString(nameof(Strings_en_GB.settingsUsage), Strings_en_GB.settingsUsage, TranslatorCore, ref _usageHeaderText);
            Translator.TranslateString(nameof(Strings_en_GB.settingsToken_usage), Strings_en_GB.settingsToken_usage, TranslatorCore, ref _tokenUsageLabel);
            // The quota strings and confirmation texts are not bound properties, so no event is
            // raised for them; they are read directly when shown.
            Translator.TranslateString(nameof(Strings_en_GB.settingsQuota_information_not_available), Strings_en_GB.settingsQuota_information_not_available, TranslatorCore, ref _quotaInfoUnavailable);
            Translator.TranslateString(nameof(Strings_en_GB.settingsremaining), Strings_en_GB.settingsremaining, TranslatorCore, ref _quotaRemaining);
            Translator.TranslateString(nameof(Strings_en_GB.settingsın_limit), Strings_en_GB.settingsın_limit, TranslatorCore, ref _quotaLimit);
            Translator.TranslateString(nameof(Strings_en_GB.settingsAbout), Strings_en_GB.settingsAbout, TranslatorCore, ref _aboutHeaderText);
            Translator.TranslateString(nameof(Strings_en_GB.settingsHesiod__welvidex_s_ai_assistant), Strings_en_GB.settingsHesiod__welvidex_s_ai_assistant, TranslatorCore, ref _aboutAppName);

            // Raised once for each bound property after all fields are set.
            OnPropertyChanged(nameof(WindowTitle));
            OnPropertyChanged(nameof(NavChatText));
            OnPropertyChanged(nameof(NavSkillsText));
            OnPropertyChanged(nameof(NavConnectedStorageText));
            OnPropertyChanged(nameof(NavUsageText));
            OnPropertyChanged(nameof(NavAboutText));
            OnPropertyChanged(nameof(ChatHeaderText));
            OnPropertyChanged(nameof(EnableAssistantLabel));
            OnPropertyChanged(nameof(DeleteHistoryLabel));
            OnPropertyChanged(nameof(DeleteAllBtnText));
            OnPropertyChanged(nameof(DeleteMemoryLabel));
            OnPropertyChanged(nameof(DeleteBtnText));
            OnPropertyChanged(nameof(SkillsHeaderText));
            OnPropertyChanged(nameof(ConnectedStorageHeader));
            OnPropertyChanged(nameof(ManageStorageLabel));
            OnPropertyChanged(nameof(ManageBtnText));
            OnPropertyChanged(nameof(UsageHeaderText));
            OnPropertyChanged(nameof(TokenUsageLabel));
            OnPropertyChanged(nameof(AboutHeaderText));
            OnPropertyChanged(nameof(AboutAppName));
        }

        /// <summary>
        /// Each nav button passes a page key that ShowPage compares against its literals.
        /// </summary>
        private void NavDataManagement_Click(object sender, RoutedEventArgs e) => ShowPage("DataManagement");
        private void NavSkills_Click(object sender, RoutedEventArgs e) => ShowPage("Skills");
        private void NavConnectedStorage_Click(object sender, RoutedEventArgs e) => ShowPage("ConnectedStorage");
        private void NavUsage_Click(object sender, RoutedEventArgs e)
        {
            // The page is made visible first, and the quota is re-read every time the Usage page
            // is opened.
            ShowPage("Usage");
            RefreshQuotaDisplay();
        }
        private void NavAbout_Click(object sender, RoutedEventArgs e) => ShowPage("About");

        /// <summary>
        /// Shows exactly the page whose key matches and gives only its nav button the active style;
        /// a key that matches no literal collapses every page. FindResource throws if either style
        /// name is missing.
        /// </summary>
        private void ShowPage(string page)
        {
            DataManagementPage.Visibility = page == "DataManagement" ? Visibility.Visible : Visibility.Collapsed;
            SkillsPage.Visibility = page == "Skills" ? Visibility.Visible : Visibility.Collapsed;
            ConnectedStoragePage.Visibility = page == "ConnectedStorage" ? Visibility.Visible : Visibility.Collapsed;
            UsagePage.Visibility = page == "Usage" ? Visibility.Visible : Visibility.Collapsed;
            AboutPage.Visibility = page == "About" ? Visibility.Visible : Visibility.Collapsed;

            NavDataManagement.Style = (Style)FindResource(page == "DataManagement" ? "NavButtonActiveStyle" : "NavButtonStyle");
            NavSkills.Style = (Style)FindResource(page == "Skills" ? "NavButtonActiveStyle" : "NavButtonStyle");
            NavConnectedStorage.Style = (Style)FindResource(page == "ConnectedStorage" ? "NavButtonActiveStyle" : "NavButtonStyle");
            NavUsage.Style = (Style)FindResource(page == "Usage" ? "NavButtonActiveStyle" : "NavButtonStyle");
            NavAbout.Style = (Style)FindResource(page == "About" ? "NavButtonActiveStyle" : "NavButtonStyle");
        }

        /// <summary>
        /// Declared async void because it is an event handler; the steps clear in-memory state
        /// first and on-disk storage last.
        /// </summary>
        private async void DeleteHistoryBtn_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is cleared unless the user picks Yes.
            var result = MessageBox.Show(settingsDeleteHistoryBtnConfirmationText, settingsDeleteHistoryBtnConfirmationTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                // Reset SummarizingChatHistoryProvider state if available
                if (_chatHistoryProvider != null)
                {
                    // The buffer and the stored conversation in the provider are both reset before
                    // the service and storage are cleared.
                    _chatHistoryProvider.ClearBuffer();
                    _chatHistoryProvider.ClearConversationHistory();
                }

                // Clear conversation in assistant service before storage
                if (_assistantService != null)
                {
                    // Any exception from the service is swallowed, so storage is still deleted and
                    // the parent is still notified.
                    try
                    {
                        await _assistantService.ClearHistoryAsync();
                    }
                    catch (Exception)
                    {
                    }
                }

                // Clear storage last (files and conversation history)
                _storageService.DeleteAll();

                // Notify parent window to clear UI immediately
                _onHistoryDeleted?.Invoke();

                // Stays disabled for the rest of this dialog, because there is nothing left to
                // delete.
                DeleteHistoryBtn.IsEnabled = false;
            }
        }

        private void EraseMemoryBtn_Click(object sender, RoutedEventArgs e)
        {
            // The title is the English confirmation string, not a translated field.
            var result = MessageBox.Show(settingsEraseMemoryBtnConfirmationText, Strings_en_GB.confirmation, MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                // Clear all memory for current user
                new UserMemoryStore(null).Clear();
                // Disabled after erasing, as the history button is.
                EraseMemoryBtn.IsEnabled = false;
            }
        }

        private void EnableAssistantToggle_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate (null) state counts as disabled.
            var isEnabled = EnableAssistantToggle.IsChecked == true;
            // Saved at once rather than on close, unlike the skill choices.
            new AssistantEnabledStore().SetEnabled(isEnabled);
            AssistantEnabledChanged = true;
        }

        /// <summary>
        /// Builds three categories: Personal from a machine-wide folder under Common Program Files,
        /// one named after the application type from the configured skills path, and Online from
        /// the common logging folder.
        /// </summary>
        private void LoadSkills()
        {
            // Snapshot taken before any node is built, so each child's initial check state and the
            // save-on-close comparison use the same set.
            _initialDisabled = _skillsStore.GetDisabledSkills();

            var commonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            var machineCacheFolder = Path.Combine(commonFolder, "Welvidex", "AIAssistant", "Skills");
            // Null when there is no config instance; that null goes straight into DiscoverSkills.
            var enterpriseFolder = Welvidex.AIAssistant.Core.API.WelvidexAIConfig.Instance?.SkillsPath;
            var enterpriseCacheFolder = Path.Combine(Welvidex.AIAssistant.Core.Utils.Logging.GetCommonFolder(), "Skills");
            // A missing config falls back to kNotSet before the name is resolved.
            var apptype = Welvidex.AIAssistant.Core.Utils.Logging.GetApplicationType(Welvidex.AIAssistant.Core.API.WelvidexAIConfig.Instance?.ApplicationType ?? Core.ApplicationType.kNotSet);
            AddCategory("Personal", machineCacheFolder);
            AddCategory(apptype, enterpriseFolder);
            // Only the Online category gets a tooltip, which is its folder path.
            AddCategory("Online", enterpriseCacheFolder, toolTip: enterpriseCacheFolder);
        }

        /// <summary>
        /// Adds one root node whose children are the skills found under rootPath, each checked
        /// unless its name was in the disabled snapshot.
        /// </summary>
        private void AddCategory(string categoryName, string? rootPath, string? toolTip = null)
        {
            var children = DisabledSkillsStore.DiscoverSkills(rootPath);
            var category = new SkillTreeNode(categoryName, isCategory: true, description: toolTip);

            // A folder with no skills still appears, unchecked and disabled, so the user cannot
            // toggle an empty category.
            if (children.Count == 0)
            {
                category.IsChecked = false;
                category.IsEnabled = false;
                _skillRoots.Add(category);
                return;
            }

            foreach (var (name, location, description, displayName) in children)
            {
                var child = new SkillTreeNode(name, isCategory: false, description: description, displayName: displayName);
                // Set before the handler is attached, so building the tree does not recompute the
                // category once per child.
                child.IsChecked = !_initialDisabled.Contains(name);
                child.PropertyChanged += Child_PropertyChanged;
                category.Children.Add(child);
            }
            // The category's state is derived once after all children exist.
            category.UpdateFromChildren();
            // Attached only after UpdateFromChildren, so the derived initial state is not pushed
            // back down to the children.
            category.PropertyChanged += Category_PropertyChanged;
            _skillRoots.Add(category);
        }

        /// <summary>
        /// Pushes a category's check state down to all its children; a null (indeterminate) state
        /// is ignored, so it never overwrites them.
        /// </summary>
        private void Category_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(SkillTreeNode.IsChecked)) return;
            if (sender is not SkillTreeNode node) return;
            var isChecked = node.IsChecked;
            if (isChecked == null) return;
            foreach (var child in node.Children)
            {
                // Each child's handler is detached while it is set, so Child_PropertyChanged does
                // not recompute the category part way through this loop.
                child.PropertyChanged -= Child_PropertyChanged;
                child.IsChecked = node.IsChecked;
                child.PropertyChanged += Child_PropertyChanged;
            }
        }

        /// <summary>
        /// Finds the category that owns the changed child and re-derives the category's state from
        /// all its children.
        /// </summary>
        private void Child_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(SkillTreeNode.IsChecked)) return;
            foreach (var category in _skillRoots)
            {
                if (category.Children.Contains(sender as SkillTreeNode))
                {
                    // The category handler is detached during recomputation; otherwise a category
                    // change made by UpdateFromChildren would be pushed back onto every child,
                    // including the one the user just changed.
                    category.PropertyChanged -= Category_PropertyChanged;
                    category.UpdateFromChildren();
                    category.PropertyChanged += Category_PropertyChanged;
                    // A child belongs to only one category, so the search can stop.
                    break;
                }
            }
        }

        private void SkillCheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ManageConnectionsBtn_Click(object sender, RoutedEventArgs e)
        {
            // Owned by this window and shown modally; ShowDialog blocks until the nested dialog
            // closes, so its flag is final when read.
            var dialog = new StorageConnectionsDialog(_userId) { Owner = this };
            dialog.ShowDialog();

            // If connections were changed, propagate via flag
            if (dialog.ConnectionsChanged)
            {
                // Only ever set to true, so a later opening without changes does not clear an
                // earlier change.
                ConnectionsChanged = true;
            }
        }

        /// <summary>
        /// Fills the Usage page from InspectQuota; any failure is caught and shown in the status
        /// text.
        /// </summary>
        private void RefreshQuotaDisplay()
        {
            try
            {
                // Null both when there is no assistant service and when the service returns no
                // quota; both show dashes and an empty bar.
                var quota = _assistantService?.InspectQuota();
                
                if (quota == null)
                {
                    QuotaStatusText.Text = _quotaInfoUnavailable;
                    UsedTokensText.Text = "--";
                    AvailableTokensText.Text = "--";
                    UsagePercentText.Text = "--";
                    ProgressFill.Width = 0;
                    return;
                }

                // Calculate values
                var used = quota.Used;
                var limit = quota.TokenLimit;
                // A limit of zero or less gives 0 percent, which avoids a division by zero.
                var percentage = limit > 0 ? (used / limit) * 100.0 : 0.0;

                // Update text values
                UsedTokensText.Text = $"{used}/";
                AvailableTokensText.Text = $"{limit}/";
                // The percentage is shown unrounded.
                UsagePercentText.Text = $"{percentage}%";

                // Update progress bar width
                if (ProgressFill.Parent is Border progressTrack && progressTrack.Parent is Grid progressGrid)
                {
                    var trackWidth = progressGrid.ColumnDefinitions[0].ActualWidth;
                    // A width of 0, as before layout, leaves the bar unchanged.
                    if (trackWidth > 0)
                    {
                        // For example, 45 percent of a 200-pixel track gives a fill 90 pixels
                        // wide.
                        ProgressFill.Width = percentage / 100.0 * trackWidth;
                    }
                }

                // Update color based on percentage
                var fillColor = percentage >= 90 ? System.Windows.Media.Color.FromRgb(211, 47, 47) :    // danger red
                                 percentage >= 70 ? System.Windows.Media.Color.FromRgb(255, 155, 59) : // warning orange
                                 System.Windows.Media.Color.FromRgb(76, 175, 80);    // success green

                ProgressFill.Background = new System.Windows.Media.SolidColorBrush(fillColor);

                // Update status message with localized inline text
                if (quota.HasQuota)
                {
                    // Goes negative when usage exceeds the limit, and is shown as is.
                    var remaining = limit - used;
                    var remainingText = string.Format(_quotaRemaining, remaining);
                    QuotaStatusText.Text = remainingText;
                    QuotaStatusText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(102, 102, 102));
                }
                else
                {
                    // With no quota left, the limit text is shown in red and no remaining count is
                    // shown.
                    QuotaStatusText.Text = _quotaLimit;
                    QuotaStatusText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(211, 47, 47));
                }
            }
            catch (Exception ex)
            {
                // Only the status text changes; the other fields keep whatever was set before the
                // exception, and the prefix is not translated.
                QuotaStatusText.Text = $"Error: {ex.Message}";
            }
        }

        /// <summary>
        /// Skills are saved as the window closes, so SkillsChanged is already set when the caller's
        /// ShowDialog returns.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            SaveSkillsIfChanged();
        }

        /// <summary>
        /// Gathers every skill whose box is not fully checked and saves the list only if its set of
        /// names differs from the snapshot; for example, starting from {A}, re-checking A and
        /// unchecking B gives {B}, so [B] is saved.
        /// </summary>
        private void SaveSkillsIfChanged()
        {
            var disabled = new List<string>();
            foreach (var category in _skillRoots)
            {
                foreach (var child in category.Children)
                {
                    // Null counts as disabled, just as false does; empty categories contribute
                    // nothing because they have no children.
                    if (child.IsChecked != true) disabled.Add(child.Name);
                }
            }
            // SetEquals uses this set's case-insensitive comparer, so a change only in letter case
            // does not trigger a save.
            var current = new HashSet<string>(disabled, StringComparer.OrdinalIgnoreCase);
            if (!current.SetEquals(_initialDisabled))
            {
                _skillsStore.SaveDisabledSkills(disabled);
                SkillsChanged = true;
            }
        }

    }
}
