namespace Welvidex.AIAssistant.Translations;

// The names under which the assistant's windows reach the translations. All go through
// Translator and TranslationCatalog (009): one database, one language switch, one event.

/// <summary>The English texts of the settings window, named after their keys in the translation database.</summary>
public static class Strings_en_GB
{
    public const string confirmation = "Confirmation";
    public const string settingsAre_you_sure_you_want_to_erase_Hesiod_s_memory_ = "Are you sure you want to erase Hesiod's memory?";
    public const string settingsDelete_all_previous_discussions_and_files_you_shared_in_this_assistant__Are_you_sure_you_want_to_do_it_ = "Delete all previous discussions and files you shared in this assistant. Are you sure you want to do it?";
    public const string settingsingConfirmation = "Confirmation";
    public const string settingsSettings = "Settings";
    public const string settingsChat = "Chat";
    public const string settingsSkills = "Skills";
    public const string settingsConnected_storage = "Connected storage";
    public const string settingsUsage = "Usage";
    public const string settingsAbout = "About";
    public const string settingsEnable_assistant_for_hesiod = "Enable assistant for Hesiod";
    public const string settingsDelete_all_previous_discussions__files_you_shared_in_this_assistant = "Delete all previous discussions & files you shared in this assistant";
    public const string settingsDelete_all = "Delete all";
    public const string settingsDelete_memory = "Delete memory";
    public const string settingsDelete = "Delete";
    public const string settingsManage_connections_to_storage_solutions = "Manage connections to storage solutions";
    public const string settingsManage = "Manage";
    public const string settingsToken_usage = "Token usage";
    public const string settingsQuota_information_not_available = "Quota information not available";
    public const string settingsremaining = "Remaining: {0}";
    public const string settingsın_limit = "Limit reached";
    public const string settingsHesiod__welvidex_s_ai_assistant = "Hesiod, Welvidex's AI assistant";
    public const string settingsVersion = "Version";
}

/// <summary>The English texts of the storage connections window, named after their keys.</summary>
public static class UiResources
{
    public const string CONNECTION_DIALOG_TITLE = "Storage connections";
    public const string CONNECTIONS_DIALOG_ACTIVE_CONNECTIONS = "Active connections";
    public const string CONNECTIONS_DIALOG_NO_CONNECTIONS = "No connections yet";
    public const string CONNECTIONS_DIALOG_DISCONNECT_BTN_TEXT = "Disconnect";
    public const string CONNECTIONS_DIALOG_ADD_CONNECTION = "Add a connection";
    public const string CONNECTIONS_DIALOG_SHAREPOINT_DESC = "Let the assistant search and read your SharePoint and OneDrive files.";
    public const string CONNECTIONS_DIALOG_CONNECT_SHAREPOINT = "Connect SharePoint";
    public const string CONNECTIONS_DIALOG_CLOSE_BTN_TEXT = "Close";
}

/// <summary>The language switch as the storage connections window listens to it.</summary>
public static class UiService
{
    public static event EventHandler LanguageChanged
    {
        add => Translator.OnLanguageChanged += value;
        remove => Translator.OnLanguageChanged -= value;
    }
}
