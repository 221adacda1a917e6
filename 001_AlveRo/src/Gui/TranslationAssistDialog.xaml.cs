/*
 * Backs a window that lists one translator's strings, plus the shared strings of a base
 * translator, in an editable grid with two pivot-language columns and a translation column.
 * GetInstance keeps one window per translator id in a static dictionary. Construction sets both
 * pivots, fills the language combos and loads every string type into an observable collection
 * behind a filtered collection view. SetCurrentVisual marks which rows belong to controls of the
 * visual being translated, and the tooltip column is derived from which tooltip rows exist. Edits
 * stay in the rows until preview or upload passes them to TranslationSender, while discarding
 * rereads both translators and rebuilds the grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Forms = System.Windows.Forms;

using Welvidex.Bim.Tools.Managed;

namespace AlveRo.Gui
{
    /// <summary>
    /// Interaction logic for TranslationAssistDialog.xaml
    /// </summary>
    public partial class TranslationAssistDialog : Window
    {
        #region Singletone members
        /// <summary>
        /// One dialog per translator id. An entry is created by the first GetInstance call for that
        /// id and is kept, hidden, across closes until one of the Reset methods removes it.
        /// </summary>
        private static Dictionary<long, TranslationAssistDialog> assistDialogs = new Dictionary<long, TranslationAssistDialog>();
        #endregion
        #region Class members
        /// <summary>
        /// Relative URI of a resource dictionary that the constructor merges into the window
        /// resources; null keeps the default look.
        /// </summary>
        public string colorSchemeDictionary;
        private long translatorId;
        /// <summary>
        /// The translator serves the dialog's own rows and the base translator serves the rows
        /// marked Shared. AddStrings, UpdateColumnLanguages and UpdateAllTranslations choose
        /// between the two by that flag, and choose between translatorId and baseTranslatorId the
        /// same way.
        /// </summary>
        private StringTranslatorCs translator;
        private long baseTranslatorId;
        /// <summary>
        /// May be null. Every direct use checks for null or uses ?., and with a null base
        /// AddStrings adds no shared rows, so UpdateColumnLanguages never picks it.
        /// </summary>
        private StringTranslatorCs baseTranslator;
        /// <summary>
        /// Visual whose controls decide the Current flag. SetCurrentVisual compares against it to
        /// skip reloading when it is given the same visual again.
        /// </summary>
        private Visual translatedVisual = null;

        // helps reflect in the main polyglot string viewer the translations updated.
        public delegate void UpdateTranslationsNotification();
        /// <summary>
        /// Replaced on every GetInstance call, so the most recent caller's callback is the one run
        /// after preview and after discard.
        /// </summary>
        private UpdateTranslationsNotification updateNotification = null;

        /// <summary>
        /// Holds all rows, own and shared, and is rebuilt from scratch by FillTranslationsGrid.
        /// stringCollection is its default view; it is bound to the grid and carries the predicate
        /// set by RefreshStringsFilter.
        /// </summary>
        private ObservableCollection<TranslationString> gridDataSource { get; set; }
        private System.ComponentModel.ICollectionView stringCollection { get; set; }

        // languageNames
        private string pivot1LanguageName = "DEV";
        /// <summary>
        /// This field and the one above start on the same language. While they match, AddStrings
        /// copies the pivot 1 text into pivot 2 instead of asking the translator twice.
        /// </summary>
        private string pivot2LanguageName = "DEV";

        /// <summary>
        /// Pairs of automation id and translator id found under the current visual.
        /// UpdateCollectionWithCurrentDialog rebuilds the list and GetCtrlInfo searches it.
        /// </summary>
        private List<TrAsCtrlInfo> currentControlCollection = null;

        // it keeps the automationIds that are in the translation mapping file
        // and a coresspoding control content
        public List<CAutomationId> automationIdList = new List<CAutomationId>();
        public List<CAutomationId> queriedList = new List<CAutomationId>(); 
        // of all elements for a open dialog this will be the initial brush
        public Dictionary<int, System.Windows.Media.Brush> initialBrushes = new Dictionary<int, System.Windows.Media.Brush>();
        // of all the elements that have been highlighted the brushes relative to those, to be able to revert
        public Dictionary<int, System.Windows.Media.Brush> highlightedElements = new Dictionary<int, System.Windows.Media.Brush>();
        // just a list of visual but with the structure of the dictionary defined above
        public List<Visual> visualsList = new List<Visual>();

        // if it is a ribbon, let us see if there are any configurations defined for it.
        public List<string> configurationsNames = new List<string>();
        private Dictionary<int, String> configurationsDictionary = new Dictionary<int, String>();

        public String selectedConfiguration = "DefaultConfig";

        /// <summary>
        /// OnFilterChanges sets it and OnResetFiltersClicked clears it. While it is true, the
        /// filter keeps only modified rows.
        /// </summary>
        private bool ShowOnlyChanges = false;
        
        // close and open images
        private static ImageSource closeActiveSource = new BitmapImage(new Uri("Images\\close_active.png", UriKind.Relative)) { };
        private static ImageSource closeInactiveSource = new BitmapImage(new Uri("Images\\close_inactive.png", UriKind.Relative)) { };

        #endregion
        #region Translation cell
        /// <summary>
        /// Special structure intended for the DataGrid binding
        /// </summary>
        public class TranslationString : System.ComponentModel.INotifyPropertyChanged
        {
            
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Copies the handler to a local first, so a subscriber removed between the null check
            /// and the call cannot cause a null invocation.
            /// </summary>
            protected void OnPropertyChanged(string porpName)
            {
                var handler = this.PropertyChanged;
                if (handler != null)
                    handler(this, new System.ComponentModel.PropertyChangedEventArgs(porpName));
            }
            
            // properties
            public int AutomationId { get; set; }
            #region the text3 has an original value and a value which changes
            private string origianlTranslationValue = string.Empty;
            /// <summary>
            /// Setting the original value also resets text3 through its backing field. A freshly
            /// loaded row therefore starts equal to its original, its color is not recomputed and
            /// no text3 change notification is raised.
            /// </summary>
            public string origianlTranslation
            {
                get { return origianlTranslationValue; }
                set
                {
                    origianlTranslationValue = value;
                    text3Value = value;
                }
            }
            private string text3Value = string.Empty;
            #endregion

            /// <summary>
            /// Null and empty count as the same here. A row is modified when exactly one side is
            /// empty, when the texts differ in an ordinal, case-sensitive comparison, or when
            /// TranslationSender still reports the current text as pending. For example, original
            /// "Open" and text3 "Open" with that text pending still reads as modified.
            /// </summary>
            public bool WasModified
            {
                get
                {
                    if (String.IsNullOrEmpty(text3) && !String.IsNullOrEmpty(origianlTranslationValue))
                        return true;
                    if (!String.IsNullOrEmpty(text3) && String.IsNullOrEmpty(origianlTranslationValue))
                        return true;
                    return !text3.Equals(origianlTranslationValue) || TranslationSender.IsPendingTranslation(text3);
                }
            }
            public bool Shared { get; set; }
            public bool Current { get; set; }
            /// <summary>
            /// Set by UpdateCollectionWithCurrentDialog. When it is false,
            /// UpdateCollectionWithTooltipInfo shows N/A in the tooltip column.
            /// </summary>
            public bool AllowTooltip { get; set; }
            #region Which Text is currently active? original or modified
            private string textColorValue = "Black";
            /// <summary>
            /// Color name bound by the grid. The text3 setter and OnRendered set it, and only this
            /// property and text3 raise PropertyChanged.
            /// </summary>
            public string textColor
            {
                get { return textColorValue; }
                set
                {
                    textColorValue = value;
                    OnPropertyChanged("textColor");
                }
            }
            #endregion
            /// <summary>
            /// Tooltip column value, one of N/A, +, TT or STT. AddStrings,
            /// UpdateCollectionWithTooltipInfo and AddTooltip_Click assign it.
            /// </summary>
            public string ttText { get; set; }
            // Empty, like text3, until a pivot text is loaded, so rows added later (a new super
            // tooltip) can be read by the pivot text filters.
            public string text1 { get; set; } = string.Empty;
            public string text2 { get; set; } = string.Empty;
            /// <summary>
            /// Editable translation. Every assignment, whether from the grid or from
            /// AddTooltip_Click, recomputes the row color by comparing against the original.
            /// </summary>
            public string text3
            {
                get { return text3Value; }
                set
                {
                    text3Value = value;
                    textColor = WasModified ? "Red" : "Black";
                    OnPropertyChanged("text3");
                }
            }

            public TranslationTypeCs trType { get; set; }
            /// <summary>
            /// Short code for the type column, with trTypeTooltip below giving the longer text. Any
            /// type outside the four known ones shows ?.
            /// </summary>
            public string trTypeShort
            {
                get
                {
                    switch (trType)
                    {
                        case TranslationTypeCs.GENERAL_STR:
                            return "S";
                        case TranslationTypeCs.CONTROL_STR:
                            return "C";
                        case TranslationTypeCs.TOOLTIP_STR:
                            return "TT";
                        case TranslationTypeCs.SUPER_TOOLTIP_STR:
                            return "STT";
                        default:
                            return "?";
                    }
                }
            }
            public string trTypeTooltip
            {
                get
                {
                    switch (trType)
                    {
                        case TranslationTypeCs.GENERAL_STR:
                            return "S - General string issued from code";
                        case TranslationTypeCs.CONTROL_STR:
                            return "C - Control string from dialogs";
                        case TranslationTypeCs.TOOLTIP_STR:
                            return "TT - Tooltip string from dialogs";
                        case TranslationTypeCs.SUPER_TOOLTIP_STR:
                            return "STT - Super tooltip string from dialogs";
                        default:
                            return "?";
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// One control found under the current visual: its numeric automation id and the id of the
        /// translator it belongs to. allowTooltip starts true and is copied into
        /// TranslationString.AllowTooltip.
        /// </summary>
        private class TrAsCtrlInfo
        {
            public int autoId = 0;
            public int translId = 0;
            public bool allowTooltip = true;
        }

        /// <summary>
        /// Registers both translator ids with TranslationSender under the given app id, even when
        /// the base translator is missing. The color scheme is merged before InitializeComponent so
        /// the XAML can resolve resources from it. The combos only exist after InitializeComponent,
        /// and both pivots are set before FillTranslationsGrid reads pivot texts.
        /// </summary>
        private TranslationAssistDialog(long translatorId, long baseTranslatorId, int polyglotAppId, string colorSchemeDictionary = null)
        {
            this.colorSchemeDictionary = colorSchemeDictionary;

            this.translatorId = translatorId;
            this.translator = StringTranslatorCs.GetInstance(translatorId);
            TranslationSender.AddAssistedTranslator(translatorId, polyglotAppId);

            this.baseTranslatorId = baseTranslatorId;
            this.baseTranslator = StringTranslatorCs.GetInstance(baseTranslatorId);
            TranslationSender.AddAssistedTranslator(baseTranslatorId, polyglotAppId);

            if(colorSchemeDictionary != null)
            {
                ResourceDictionary dictionary = new ResourceDictionary();
                dictionary.Source = new Uri(colorSchemeDictionary, UriKind.Relative);

                this.Resources.MergedDictionaries.Add(dictionary);
                
            }
            // translatedVisual is still null at this point, so the Current flags get real values
            // only when GetInstance passes a non-null visual to SetCurrentVisual.
            InitializeComponent();

            // preload both pivot languages
            translator.ChangePivot(pivot1LanguageName, 1);
            translator.ChangePivot(pivot2LanguageName, 2);

            if (baseTranslator != null)
            {
                baseTranslator.ChangePivot(pivot1LanguageName, 1);
                baseTranslator.ChangePivot(pivot2LanguageName, 2);
            }

            //Load the languages and the translation (table) tabs
            FillComboLanguages();
            FillTranslationsGrid();
        }

        /// <summary>
        /// Only the first call for a translator id builds the dialog, so baseTranslatorId,
        /// polyglotAppId and colorSchemeDictionary from later calls with that id are ignored. The
        /// visual and the notification callback are applied on every call.
        /// </summary>
        public static TranslationAssistDialog GetInstance(long translatorId, long baseTranslatorId, Visual translatedVisual, int polyglotAppId,  UpdateTranslationsNotification updateNotification, string colorSchemeDictionary = null)
        {
            if (!assistDialogs.ContainsKey(translatorId))
                assistDialogs[translatorId] = new TranslationAssistDialog(translatorId, baseTranslatorId, polyglotAppId, colorSchemeDictionary);
            
            // Set current control vistual
            assistDialogs[translatorId].SetCurrentVisual(translatedVisual);
            assistDialogs[translatorId].updateNotification = updateNotification;
            
            return assistDialogs[translatorId];
        }
        /// <summary>
        /// Drops the cached dialog for one id without hiding it. The next GetInstance call for that
        /// id then builds a new dialog with fresh data.
        /// </summary>
        public static void ResetTranslationAssistDialog(long translatorId)
        {
            if(assistDialogs != null && assistDialogs.ContainsKey(translatorId))
                assistDialogs.Remove(translatorId);
        }
        /// <summary>
        /// Drops the cached dialogs for every translator id.
        /// </summary>
        public static void ResetTranslationAssistDialogs()
        {
            if(assistDialogs != null)
                assistDialogs.Clear();
        }

        #region IWindowWithTranslationAssist methods
        /// <summary>
        /// Tooltip info is recomputed after the Current pass because it reads AllowTooltip, which
        /// that pass sets. The filter runs last because it reads Current.
        /// </summary>
        public void SetCurrentVisual(Visual translatedVisual)
        {
            //reload the filters and everything only if the visual is differet, otherwise it will be the same so nothing to reload
            if (this.translatedVisual != translatedVisual)
            {
                UpdateCollectionWithCurrentDialog(translatedVisual);
                UpdateCollectionWithTooltipInfo();
                RefreshStringsFilter();
            }

            this.translatedVisual = translatedVisual;
        }
        #endregion
        #region UI Request methods
        /// <summary>
        /// Fills both combos and titles the two pivot columns with the current language names.
        /// </summary>
        public void FillComboLanguages()
        {
            FillComboLanguages(ref LangPivot1, pivot1LanguageName);
            FillComboLanguages(ref LangPivot2, pivot2LanguageName);

            this.Pivot1Column.Header = pivot1LanguageName;
            this.Pivot2Column.Header = pivot2LanguageName;
        }
        /// <summary>
        /// Lists every language the translator reports, using the name as both content and tag, and
        /// selects the one equal to SelectedString. With no match, indexToSelect stays -1 and
        /// nothing is selected.
        /// </summary>
        private void FillComboLanguages(ref ComboBox comboToFill, string SelectedString)
        {
            List<string> languageNamesList = new List<string>();
            List<int> languageCodeList = new List<int>();
            translator.GetAvailableLanguages(languageNamesList, languageCodeList);

            int indexToSelect = -1;
            for (int index = 0; index < languageNamesList.Count; index ++)
            {
                ComboBoxItem comboItem = new ComboBoxItem();
                comboItem.Content = languageNamesList.ElementAt(index);
                comboItem.Tag = languageNamesList.ElementAt(index);

                comboToFill.Items.Add(comboItem);
                if (!String.IsNullOrEmpty(SelectedString))
                {
                    if(SelectedString.Equals(comboItem.Tag))
                        indexToSelect = index;
                }
            }
            // manipulate this remove the event handler so that the OnLangChanged to not trigger
            // I think another way to do it will be to wait with adding the SelectionChanged event after we set the SelectItem 
            // but this is more explicit.
            if(indexToSelect>=0)
            {
                comboToFill.SelectionChanged -= OnLangChanged;
                comboToFill.SelectedIndex = indexToSelect;
                comboToFill.SelectionChanged += OnLangChanged;
            }
        }
        /// <summary>
        /// Replaces the collection and its view, then loads own strings before shared ones, each in
        /// the order general, control, tooltip, super tooltip, which gives the initial row order.
        /// The new view has no filter until RefreshStringsFilter runs.
        /// </summary>
        private void FillTranslationsGrid()
        {
            gridDataSource = new ObservableCollection<TranslationString>();
            stringCollection = System.Windows.Data.CollectionViewSource.GetDefaultView(gridDataSource);
            stringsGrid.ItemsSource = stringCollection;

            AddStrings(TranslationTypeCs.GENERAL_STR, false);
            AddStrings(TranslationTypeCs.CONTROL_STR, false);
            AddStrings(TranslationTypeCs.TOOLTIP_STR, false);
            AddStrings(TranslationTypeCs.SUPER_TOOLTIP_STR, false);
            AddStrings(TranslationTypeCs.GENERAL_STR, true);
            AddStrings(TranslationTypeCs.CONTROL_STR, true);
            AddStrings(TranslationTypeCs.TOOLTIP_STR, true);
            AddStrings(TranslationTypeCs.SUPER_TOOLTIP_STR, true);

            UpdateCollectionWithCurrentDialog(translatedVisual);
            UpdateCollectionWithTooltipInfo();
        }
        /// <summary>
        /// Reloads one pivot column after its language changed. When both pivots now name the same
        /// language, the other column is copied; for example, switching pivot 2 to the pivot 1
        /// language sets text2 = text1 on every row. Otherwise each row asks its own or the base
        /// translator, and the closing refresh reapplies the pivot text filters to the new texts.
        /// </summary>
        private void UpdateColumnLanguages(int nPivot)
        {
            foreach (TranslationString trString in gridDataSource)
            {
                string pivotText = string.Empty;
                if (pivot1LanguageName.Equals(pivot2LanguageName))
                {
                    if (nPivot == 1)
                        trString.text1 = trString.text2;
                    else
                        trString.text2 = trString.text1;
                }
                else
                {
                    StringTranslatorCs sTrans = trString.Shared == true ? this.baseTranslator : this.translator;
                    sTrans.PivotString(trString.AutomationId, trString.trType, ref pivotText, nPivot);
                    if (nPivot == 1)
                        trString.text1 = pivotText;
                    else
                        trString.text2 = pivotText;
                }
            }
            RefreshStringsFilter();
        }
        /// <summary>
        /// Marks each row Current when a control under the visual carries its automation id
        /// together with the id of the translator that owns the row, which is baseTranslatorId for
        /// shared rows. Rows with no matching control keep AllowTooltip true.
        /// </summary>
        private void UpdateCollectionWithCurrentDialog(Visual visual)
        {
            // the problem here is that dialogs from OTHER translators will be affected by this too
            // better to have current per dialog

            if (gridDataSource == null)
                return;
            
            currentControlCollection = new List<TrAsCtrlInfo>();
            // AddToCurrentControlCollection is handed to the parser as the callback and appends to
            // the list created just above, so that list must exist before this call.
            DependencyObjectParser.Parse(visual, AddToCurrentControlCollection, null);

            // clear the "current" path because __main__ translations can appear in multiple dialogs
            foreach (TranslationString trString in gridDataSource)
            {
                // The translator ids are compared as int, matching the int parsed from the
                // control's item type.
                var curInfo = GetCtrlInfo(currentControlCollection, trString.AutomationId, trString.Shared == true ? (int)this.baseTranslatorId : (int)this.translatorId);
                trString.Current = curInfo != null;
                trString.AllowTooltip = curInfo == null || curInfo.allowTooltip;
                if (curInfo != null)
                    trString.AllowTooltip = curInfo.allowTooltip;
            }
        }
        /// <summary>
        /// Reads the automation id by skipping its first character and parsing the rest, so "X42"
        /// gives 42. Controls without a parsable id are ignored.
        /// </summary>
        private void AddToCurrentControlCollection(DependencyObject control)
        {
            int nAutomationId = 0;
            string getAutomationId = AutomationProperties.GetAutomationId(control);
            if (String.IsNullOrEmpty(getAutomationId) || !Int32.TryParse(getAutomationId.Substring(1), out nAutomationId))
                return;

            int nTranslId = 0;
            string getItemType = AutomationProperties.GetItemType(control);
            // An item type that parses as a number names the owning translator. Otherwise the
            // control is taken as belonging to this dialog's own translator.
            if (String.IsNullOrEmpty(getItemType) || !Int32.TryParse(getItemType, out nTranslId))
                nTranslId = (int) translatorId;

            TrAsCtrlInfo newInfo = new TrAsCtrlInfo();
            newInfo.autoId = nAutomationId;
            newInfo.translId = nTranslId;
            currentControlCollection.Add(newInfo);
        }
        /// <summary>
        /// Linear search for the first entry that matches both ids. Returns null when the list is
        /// null or nothing matches.
        /// </summary>
        private TrAsCtrlInfo GetCtrlInfo(List<TrAsCtrlInfo> visualInfo, int autoId, int translId)
        {
            if (visualInfo == null)
                return null;

            foreach (TrAsCtrlInfo info in visualInfo)
            {
                if (info.autoId == autoId && info.translId == translId)
                    return info;
            }
            return null;
        }
        /// <summary>
        /// The first pass collects the automation ids that have tooltip and super tooltip rows,
        /// kept apart for own and shared rows. In the second pass, general strings and rows that do
        /// not allow tooltips get N/A. Other rows get STT when a super tooltip with the same id and
        /// shared flag exists, else TT when a tooltip does, else +. For example, own control 42
        /// with an own tooltip 42 and no super tooltip 42 shows TT.
        /// </summary>
        private void UpdateCollectionWithTooltipInfo()
        {
            if (gridDataSource == null)
                return; 

            List<int> ownTooltips = new List<int>();
            List<int> ownTooltipsShared = new List<int>();
            List<int> ownSuperTooltips = new List<int>();
            List<int> ownSuperTooltipsShared = new List<int>();
            
            foreach (TranslationString trString in gridDataSource)
            {
                if (trString.trType == TranslationTypeCs.SUPER_TOOLTIP_STR)
                {
                    if (trString.Shared)
                        ownSuperTooltipsShared.Add(trString.AutomationId);
                    else
                        ownSuperTooltips.Add(trString.AutomationId);
                }
                else if (trString.trType == TranslationTypeCs.TOOLTIP_STR)
                {
                    if (trString.Shared)
                        ownTooltipsShared.Add(trString.AutomationId);
                    else
                        ownTooltips.Add(trString.AutomationId);
                }
            }
            foreach (TranslationString trString in gridDataSource)
            {
                if (trString.trType != TranslationTypeCs.CONTROL_STR &&
                   trString.trType != TranslationTypeCs.TOOLTIP_STR &&
                   trString.trType != TranslationTypeCs.SUPER_TOOLTIP_STR)
                {
                    trString.ttText = "N/A";
                }
                else if (!trString.AllowTooltip)
                {
                    trString.ttText = "N/A";
                }
                else if (trString.trType == TranslationTypeCs.CONTROL_STR ||
                        trString.trType == TranslationTypeCs.TOOLTIP_STR ||
                        trString.trType == TranslationTypeCs.SUPER_TOOLTIP_STR)
                {
                    int autoId = trString.AutomationId;
                    if (trString.Shared)
                        trString.ttText =   (ownSuperTooltipsShared.Contains(autoId)) ? "STT" : 
                                            (ownTooltipsShared.Contains(autoId) ? "TT" : "+");
                    else
                        trString.ttText =   (ownSuperTooltips.Contains(autoId)) ? "STT" : 
                                            (ownTooltips.Contains(autoId) ? "TT" : "+");
                }
            }
        }
        /// <summary>
        /// Walks the translator's iterator for one string type: InitStringsIterator first, then
        /// StringsIteratorEnded and StringsIteratorMoveNext around each read, all with the same
        /// type. Each row gets the current translation as both original and editable text, plus
        /// both pivot texts.
        /// </summary>
        private void AddStrings(TranslationTypeCs entryType, bool SharedStrings)
        {
            StringTranslatorCs sTrans = SharedStrings == true ? this.baseTranslator : this.translator;
            // Without a base translator (the constructor allows it) there are no shared strings.
            if (sTrans == null)
                return;

            //iterate over the available database strings
            sTrans.InitStringsIterator(entryType);
            for (; !sTrans.StringsIteratorEnded(entryType); sTrans.StringsIteratorMoveNext(entryType))
            {
                //retreive each string
                TranslationString trString = new TranslationString();

                trString.trType = entryType;
                trString.AutomationId = sTrans.GetStringsIteratorAutomationId(entryType);
                
                //Get all sorts of strings
                string pivot1 = string.Empty;
                string pivot2 = string.Empty;
                string origTranslation = string.Empty;

                sTrans.TranslateString(trString.AutomationId, ref origTranslation, entryType);
                sTrans.PivotString(trString.AutomationId, entryType, ref pivot1, 1);

                // Both pivots show the same language, so pivot 1 is reused rather than queried
                // again.
                if (!pivot1LanguageName.Equals(pivot2LanguageName))
                    sTrans.PivotString(trString.AutomationId, entryType, ref pivot2, 2);
                else
                    pivot2 = pivot1;

                trString.text1 = pivot1;
                trString.text2 = pivot2;
                // This setter also fills text3, leaving the row equal to its original.
                trString.origianlTranslation = origTranslation;

                trString.Shared = SharedStrings;
                // Placeholder until UpdateCollectionWithTooltipInfo derives the real value.
                trString.ttText = "+";

                //add it to the collection
                gridDataSource.Add(trString);
            }
        }
        /// <summary>
        /// Passes each edited row to TranslationSender with the owning translator id, the type, the
        /// automation id, the new text and the pivot 1 text. The callback runs once afterwards,
        /// even when no row was passed on.
        /// </summary>
        private void UpdateAllTranslations()
        {
            foreach (TranslationString trString in gridDataSource)
            {
                if (!trString.WasModified)
                    continue;

                // Skips rows that count as modified only because their text is pending while text3
                // still equals the original.
                if (trString.origianlTranslation.Equals(trString.text3))
                    continue;

                TranslationSender.UpdateTranslation(trString.Shared == true ? baseTranslatorId : translatorId, trString.trType, trString.AutomationId, trString.text3, trString.text1);
            }

            // notify the DllManager to update if it wants
            if (updateNotification != null)
                updateNotification();
        }
        #region UI events methods
        private void TextFilterChanged(object sender, TextChangedEventArgs e)
        {
            RefreshStringsFilter();
        }
        private void Filter_CheckChanged(object sender, RoutedEventArgs e)
        {
            RefreshStringsFilter();
        }
        private void TypeFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshStringsFilter();
        }
        /// <summary>
        /// Assigning a new predicate makes the view evaluate every row again, which is why each
        /// filter control handler just calls this method.
        /// </summary>
        private void RefreshStringsFilter()
        {
            if (stringCollection == null)
                return;

            Predicate<object> newFilter = new Predicate<object>(NewStringFilter);
            stringCollection.Filter = newFilter;
        }
        /// <summary>
        /// A row must pass every condition. The id filter is an exact text match, so "4" does not
        /// match id 42. Shared filter index 1 hides shared rows and index 2 hides own rows. Type
        /// filter indices 1 to 4 keep only general, control, tooltip or super tooltip rows. The
        /// three text filters are case-insensitive substring matches on pivot 1, pivot 2 and the
        /// translation. The current-dialog option keeps only rows marked Current.
        /// </summary>
        private bool NewStringFilter(object obj)
        {
            if (obj == null || obj.GetType() != typeof(TranslationString))
                return false;

            TranslationString stringObj = (TranslationString)obj;

            if (ShowOnlyChanges && !stringObj.WasModified)
                return false;

            if (!string.IsNullOrEmpty(IdFilter.Text) && !stringObj.AutomationId.ToString().Equals(IdFilter.Text))
                return false;

            if (SharedFilter2.SelectedIndex == 1 && stringObj.Shared || SharedFilter2.SelectedIndex == 2 && !stringObj.Shared)
                return false;

            if (TypeFilter.SelectedIndex != 0)
            {
                if (TypeFilter.SelectedIndex == 1 && stringObj.trType != TranslationTypeCs.GENERAL_STR )
                    return false;
                if (TypeFilter.SelectedIndex == 2 && stringObj.trType != TranslationTypeCs.CONTROL_STR )
                    return false;
                if (TypeFilter.SelectedIndex == 3 && stringObj.trType != TranslationTypeCs.TOOLTIP_STR )
                    return false;
                if (TypeFilter.SelectedIndex == 4 && stringObj.trType != TranslationTypeCs.SUPER_TOOLTIP_STR)
                    return false;
            }

            if (!string.IsNullOrEmpty(Pivot1Filter.Text) && !stringObj.text1.ToLower().Contains(Pivot1Filter.Text.ToLower()))
                return false;
            if (!string.IsNullOrEmpty(Pivot2Filter.Text) && !stringObj.text2.ToLower().Contains(Pivot2Filter.Text.ToLower()))
                return false;
            if (!string.IsNullOrEmpty(Pivot3Filter.Text) && !stringObj.text3.ToLower().Contains(Pivot3Filter.Text.ToLower()))
                return false;

            if (CurrentDialogFilter.IsChecked.GetValueOrDefault() && !stringObj.Current)
                return false;

            return true;
        }
        /// <summary>
        /// Detaches every filter handler while resetting, so the assignments below do not each run
        /// the filter again, and reattaches them afterwards.
        /// </summary>
        private void OnResetFiltersClicked(object sender, RoutedEventArgs e)
        {
            IdFilter.TextChanged -= TextFilterChanged;
            SharedFilter2.SelectionChanged -= TypeFilter_SelectionChanged;
            TypeFilter.SelectionChanged -= TypeFilter_SelectionChanged;
            Pivot1Filter.TextChanged -= TextFilterChanged;
            Pivot2Filter.TextChanged -= TextFilterChanged;
            Pivot3Filter.TextChanged -= TextFilterChanged;
            CurrentDialogFilterAll.Checked -= Filter_CheckChanged;
            CurrentDialogFilter.Checked -= Filter_CheckChanged;

            IdFilter.Text = string.Empty;
            SharedFilter2.SelectedIndex = 0;
            TypeFilter.SelectedIndex = 0;
            Pivot1Filter.Text = string.Empty;
            Pivot2Filter.Text = string.Empty;
            Pivot3Filter.Text = string.Empty;

            CurrentDialogFilterAll.IsChecked = true;
            ShowOnlyChanges = false;

            IdFilter.TextChanged += TextFilterChanged;
            SharedFilter2.SelectionChanged += TypeFilter_SelectionChanged;
            TypeFilter.SelectionChanged += TypeFilter_SelectionChanged;
            Pivot1Filter.TextChanged += TextFilterChanged;
            Pivot2Filter.TextChanged += TextFilterChanged;
            Pivot3Filter.TextChanged += TextFilterChanged;
            CurrentDialogFilterAll.Checked += Filter_CheckChanged;
            CurrentDialogFilter.Checked += Filter_CheckChanged;

            // Only a UI click, which has a non-null sender, refreshes here. Internal callers pass
            // null and refresh once after setting their own filters.
            if(sender != null)
                RefreshStringsFilter();
        }
        /// <summary>
        /// Clears all filters, then shows only the rows that WasModified reports as changed.
        /// </summary>
        private void OnFilterChanges(object sender, RoutedEventArgs e)
        {
            OnResetFiltersClicked(null, null);
            ShowOnlyChanges = true;
            RefreshStringsFilter();
        }
        /// <summary>
        /// Shows a wait cursor while every edited row is passed to TranslationSender.
        /// </summary>
        private void OnPreviewClick(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            UpdateAllTranslations();
            Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// Hides the window instead of closing it, so the cached instance in assistDialogs stays
        /// usable. Clearing Owner detaches it from the window that showed it.
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Hide();
            this.Owner = null;
        }
        /// <summary>
        /// A closed WPF window cannot be shown again, so the close is cancelled and the window is
        /// only hidden, keeping it usable for the next GetInstance call.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
            this.Owner = null;
        }

        /// <summary>
        /// Rows loaded through origianlTranslation keep the default Black even when
        /// TranslationSender still has their text pending. This pass turns those rows red once the
        /// window is rendered.
        /// </summary>
        private void OnRendered(object sender, EventArgs e)
        {
            foreach (TranslationString ttString in gridDataSource)
            {
                if(ttString.WasModified)
                    ttString.textColor = "Red";
            }
        }

        /// <summary>
        /// Escape hides the dialog the same way the close button does.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Hide();
                this.Owner = null;
            }
        }
        /// <summary>
        /// Pushes the grid edits first, then sends the pending translations.
        /// </summary>
        private void OnUploadClick(object sender, RoutedEventArgs e)
        {
            OnPreviewClick(sender, e);

            bool hadPendingTranslations = TranslationSender.CountPendingTranslations() > 0;

            TranslationSender.SendPendingTranslationsOnApply();

            // If there were pending translations and none remain afterwards, the cached instance
            // is dropped, so the next GetInstance call rebuilds the grid from the translators.
            if (hadPendingTranslations && TranslationSender.CountPendingTranslations() == 0)
                ResetTranslationAssistDialog(translatorId);

        }
        /// <summary>
        /// After confirmation, clears pending translations, rereads the translators and sets the
        /// pivots again, then rebuilds the combos and the grid. FillTranslationsGrid recomputes the
        /// Current flags from the stored visual, and the filter is reapplied before the caller is
        /// notified.
        /// </summary>
        private void OnDiscardChangesClick(object sender, RoutedEventArgs e)
        {
            MessageBoxResult confirmResult = MessageBox.Show("Are you sure you want to discard your pending changes?",
                                                               "Welvidex Translation Assist",
                                                               MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (confirmResult == MessageBoxResult.No)
                return;
            
            TranslationSender.ClearPendingTranslations();

            translator.ReadDatabase();
            translator.ChangePivot(pivot1LanguageName, 1);
            translator.ChangePivot(pivot2LanguageName, 2);

            if (baseTranslator != null)
            {
                // Shared edits were written into the base translator, so it is re-read too.
                baseTranslator.ReadDatabase();
                baseTranslator.ChangePivot(pivot1LanguageName, 1);
                baseTranslator.ChangePivot(pivot2LanguageName, 2);
            }

            FillComboLanguages();
            FillTranslationsGrid();

            RefreshStringsFilter();
            
            if (updateNotification != null)
                updateNotification();
        }
        private void OnLangChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            if (combo == null)
                return;

            // Tag holds the language name set by FillComboLanguages.
            string selectedItemTag = ((ComboBoxItem)combo.SelectedItem).Tag.ToString();

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            string comboBoxName = combo.Name;
            // The combo name selects the pivot. The new name is stored, both translators switch
            // that pivot, and UpdateColumnLanguages reloads the column.
            switch (comboBoxName)
            {
                case "LangPivot1":
                    pivot1LanguageName = selectedItemTag;
                    translator.ChangePivot(pivot1LanguageName, 1);
                    baseTranslator?.ChangePivot(pivot1LanguageName, 1);
                    UpdateColumnLanguages(1);
                    break;
                case "LangPivot2":
                    pivot2LanguageName = selectedItemTag;
                    translator.ChangePivot(pivot2LanguageName, 2);
                    baseTranslator?.ChangePivot(pivot2LanguageName, 2);
                    UpdateColumnLanguages(2);
                    break;
            }
            Mouse.OverrideCursor = null;
        }
        #endregion
        #region Super translations methods (SuperTooltips)
        /// <summary>
        /// Opens the tooltip editor for the row behind the clicked button, and does nothing for
        /// rows showing N/A. Any exception, for example from the casts, ends the handler silently.
        /// </summary>
        private void AddTooltip_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null || sender.GetType() != typeof(Button))
                return;

            if (((string)((Button)sender).Content).Equals("N/A"))
                return;

            try 
            {
                TranslationString curr = ((FrameworkElement)sender).DataContext as TranslationString;

                TranslationString outTT = null, outSTT = null;
                // The editor is seeded with the super tooltip text when that row exists, else with
                // the tooltip text.
                FindTooltip(curr, out outTT, out outSTT);

                // The data is built for the translator that owns the row.
                SuperTooltipData tooltipData = new SuperTooltipData(curr.Shared ? (int)baseTranslatorId : (int)translatorId);
                if (outSTT != null)
                {
                    tooltipData.SetData(outSTT.text3);
                }
                else if (outTT != null)
                {
                    tooltipData.SetData(outTT.text3);
                }

                EditTooltip dialogInstance = new EditTooltip(tooltipData);
                dialogInstance.ShowDialog(); 
                // if there is no translation do not save anything
                if (dialogInstance.DialogResult.GetValueOrDefault() == true)
                {
                    var editedData = (SuperTooltipData)dialogInstance.sttDataContext.DataContext;
                    // The encoded value goes to the tooltip row only when it has no tokens and to
                    // an existing super tooltip row always. When neither of those happens and the
                    // value has tokens or no tooltip row exists, a new super tooltip row is added.
                    string newValue = editedData.EncodeData();
                    // if no STT them at least update the TT
                    if (outTT != null && !SuperTooltipData.HasTokens(newValue))
                    {
                        outTT.text3 = newValue;
                    }
                    
                    if (outSTT != null)
                    {
                        outSTT.text3 = newValue;
                    }
                    else if (outTT == null || SuperTooltipData.HasTokens(newValue))
                    {
                        // no need to add a new STT if there is a TT and the current not have data in it
                        TranslationString contStt = new TranslationString();

                        // The new row has no original text, so it counts as modified and shows
                        // red. The grid is then filtered to its id and side.
                        contStt.trType = TranslationTypeCs.SUPER_TOOLTIP_STR;
                        contStt.AutomationId = curr.AutomationId;
                        contStt.Shared = curr.Shared;
                        contStt.text3 = newValue;
                        contStt.ttText = "STT";

                        //add it to the collection
                        gridDataSource.Add(contStt);
                        FilterByTranslationString(contStt);
                    }
                }
            }
            catch (Exception) // if not a super tooltip it will throw an exception so we will leave it as it is
            {
            }
        }
        /// <summary>
        /// Returns the tooltip and super tooltip rows that share the input's automation id and
        /// shared flag, or null for either one that is missing. The scan stops as soon as both are
        /// found.
        /// </summary>
        private void FindTooltip(TranslationString input, out TranslationString tt, out TranslationString stt)
        {
            tt = null;
            stt = null;
            if (input == null)
                return;

            foreach (TranslationString can in gridDataSource)
            {
                if (can.AutomationId != input.AutomationId || can.Shared != input.Shared)
                    continue;

                if (can.trType == TranslationTypeCs.SUPER_TOOLTIP_STR)
                    stt = can;
                else if (can.trType == TranslationTypeCs.TOOLTIP_STR)
                    tt = can;
                else continue;

                if (stt != null && tt != null)
                    return;
            }
        }
        #endregion
        #region Automatic filter
        private void AutoIdLeftClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //get the translation string from the textbox context
            //apply a filter based on it:
            //             apply shared filter
            //             apply automationId filter
            //             
            // if right clicked (down or up) remove automatic filters

            if (sender == null || sender.GetType() != typeof(TextBox))
                return;

            // Exceptions from a missing or mismatched data context end the handler quietly.
            try
            {
                TranslationString curr = ((FrameworkElement)sender).DataContext as TranslationString;
                FilterByTranslationString(curr);
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// Resets every filter without refreshing, then sets the id filter and the shared filter (2
        /// for shared rows, 1 for own rows) with their handlers detached, and refreshes once. For a
        /// shared row with id 42, the grid then shows only shared rows with id 42.
        /// </summary>
        private void FilterByTranslationString(TranslationString current)
        {
            OnResetFiltersClicked(null, null);

            if( !current.AutomationId.ToString().Equals(IdFilter.Text))
            {
                IdFilter.TextChanged -= TextFilterChanged;
                IdFilter.Text = current.AutomationId.ToString();
                IdFilter.TextChanged += TextFilterChanged;
            }

            int selectedIndex = current.Shared == true? 2 : 1;
            if (SharedFilter2.SelectedIndex != selectedIndex)
            {
                SharedFilter2.SelectionChanged -= TypeFilter_SelectionChanged;
                SharedFilter2.SelectedIndex = selectedIndex;
                SharedFilter2.SelectionChanged += TypeFilter_SelectionChanged;
            }

            RefreshStringsFilter();
        }
        /// <summary>
        /// Right click resets the filter controls through the same method as the reset button.
        /// </summary>
        private void AutoIdRightClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnResetFiltersClicked(null, null);
        }
        #endregion
        #endregion UI Request methods

        /// <summary>
        /// Holder for an automation id with a type and content. Highlight starts false.
        /// </summary>
        public class CAutomationId
        {
            public int AutomationId { get; set; }
            public string Type { get; set; }
            public string Content { get; set; }
            public bool Highlight { get; set; }
            

            public CAutomationId(int id, string type, string content)
            {
                this.AutomationId = id;
                this.Type = type;
                this.Content = content;
                this.Highlight = false;
            }
        }
    }
}
