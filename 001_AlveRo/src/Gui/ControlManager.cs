/*
 * Translates the texts and tooltips of a WPF element tree by automation id, and refreshes its unit
 * controls. Each public call makes a short-lived manager that holds a default translator id.
 * DependencyObjectParser walks the tree and calls TranslatorDelegate for each object. An object's
 * AutomationId supplies a one-letter prefix and an integer string key, and its ItemType can name
 * another translator id that replaces the default. StringTranslatorCs instances are cached per
 * manager. A static list of manager ids turns on super tooltips, which changes how tooltips are
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Documents;
using System.Windows.Media;
using Welvidex.Bim.Tools.Managed;

namespace AlveRo.Gui
{
    public partial class ControlManager
    {
        /// <summary>
        /// The default translator id. It is also the key looked up in sttEnabledManagers.
        /// </summary>
        private long id = 0;
        /// <summary>
        /// This cache lasts only for one UpdateVisual or TranslateVisual call, because each call
        /// builds a new manager.
        /// </summary>
        private Dictionary<long, StringTranslatorCs> translators = new Dictionary<long, StringTranslatorCs>();

        /// <summary>
        /// Shared by all managers and changed only through EnableSuperToolTips.
        /// </summary>
        private static List<long> sttEnabledManagers = new List<long>();

        private ControlManager(long id)
        {
            this.id = id;
        }

        #region translation
        /// <summary>
        /// Translates first and then refreshes unit controls. shouldParse is passed unchanged to
        /// DependencyObjectParser.Parse.
        /// </summary>
        public static void UpdateVisual(Visual visual, long managerId, Func<DependencyObject, bool>? shouldParse = null)
        {
            if (visual == null) return;

            ControlManager manager = new ControlManager(managerId);
            manager.TranslateVisual(visual, shouldParse);
            UpdateUnits(visual);
        }

        public static void TranslateVisual(Visual visual, long translatorId)
        {
            if (visual == null) return;

            ControlManager manager = new ControlManager(translatorId);
            manager.TranslateVisual(visual);
        }

        /// <summary>
        /// When GetInstance returns null, nothing is cached and null is returned, so a later lookup
        /// tries again.
        /// </summary>
        private StringTranslatorCs GetTranslator(long translatorId)
        {
            if (!translators.ContainsKey(translatorId))
            {
                StringTranslatorCs? tr = StringTranslatorCs.GetInstance(translatorId);
                if (tr == null) return null;

                translators.Add(translatorId, tr);
            }
            
            return translators[translatorId];
        }

        private void TranslateVisual(DependencyObject dependencyObject, Func<DependencyObject, bool>? shouldParse = null)
        {
            DependencyObjectParser.Parse(dependencyObject, TranslatorDelegate, shouldParse);
        }

        private void TranslatorDelegate(DependencyObject dependencyObject)
        {
            TranslateControl(dependencyObject);
            TranslateControlToolTip(dependencyObject);
        }

        /// <summary>
        /// The first matching test wins. A HeaderedContentControl is also a ContentControl, so it
        /// gets its header translated and not its content. The three ribbon button types are tested
        /// before HeaderedItemsControl and ContentControl.
        /// </summary>
        private void TranslateControl(DependencyObject dependencyObject)
        {
            if (dependencyObject == null) return;

            if (dependencyObject is TextBlock) TranslateTextBlock(dependencyObject as TextBlock);
            else if (dependencyObject is Run) TranslateRun(dependencyObject as Run);
            else if (dependencyObject is HeaderedContentControl) TranslateHeaderedContentControl(dependencyObject as HeaderedContentControl);
            else if (dependencyObject is RibbonButton || dependencyObject is RibbonToggleButton || dependencyObject is RibbonMenuButton) TranslateRibbonButton(dependencyObject as Visual);
            else if (dependencyObject is HeaderedItemsControl) TranslateHeaderedItemsControl(dependencyObject as HeaderedItemsControl);
            else if (dependencyObject is ContentControl) TranslateContentControl(dependencyObject as ContentControl);
            else if (dependencyObject is DataGridColumn) TranslateDataGridColumn(dependencyObject as DataGridColumn);
        }

        private void TranslateTextBlock(TextBlock textBlock) 
        {
            if (textBlock == null) return;

            string translatedString;
            if (TryGetTranslation(textBlock, out translatedString))
                textBlock.Text = translatedString;
        }

        private void TranslateRun(Run run)
        {
            if (run == null) return;

            string translatedString;
            if (TryGetTranslation(run, out translatedString))
                run.Text = translatedString;
        }

        private void TranslateHeaderedContentControl(HeaderedContentControl headeredContentControl)
        {
            // A header that is already an element is left as it is; only non-element headers are
            // replaced.
            if (headeredContentControl == null || headeredContentControl.Header is DependencyObject) return;

            string translatedString;
            if (TryGetTranslation(headeredContentControl, out translatedString))
                headeredContentControl.Header = translatedString;
        }

        private void TranslateHeaderedItemsControl(HeaderedItemsControl headeredItemsControl) 
        {
            if (headeredItemsControl == null) return;

            // When a GrRibbonGroup supplies its header TextBlock, that TextBlock is translated
            // under its own automation id, and the group's Header is left alone. Otherwise the
            // group falls through to normal header handling.
            if (headeredItemsControl is GrRibbonGroup)
            {
                TextBlock textBlock = (headeredItemsControl as GrRibbonGroup).GetRibbonHeader();
                if (textBlock != null)
                {
                    TranslateTextBlock(textBlock);
                    return;
                }
            }

            if (!(headeredItemsControl.Header is DependencyObject))
            {
                string translatedString;
                if (TryGetTranslation(headeredItemsControl, out translatedString))
                    headeredItemsControl.Header = translatedString;
            }
        }

        private void TranslateContentControl(ContentControl contentControl)
        {
            if (contentControl == null) return;

            // Element content is never replaced; in that case only a Window gets its Title
            // translated. Other content is replaced with the translated string.
            if (contentControl.Content is DependencyObject)
            {
                if (contentControl is Window) TranslateWindowTitle(contentControl as Window);
            }
            else
            {
                string translatedString;
                if (TryGetTranslation(contentControl, out translatedString))
                    contentControl.Content = translatedString;
            }
        }

        private void TranslateDataGridColumn(DataGridColumn dataGridColumn)
        {
            if (dataGridColumn == null || dataGridColumn.Header is DependencyObject) return;

            string translatedString;
            if (TryGetTranslation(dataGridColumn, out translatedString))
                dataGridColumn.Header = translatedString;
        }

        private void TranslateControlToolTip(DependencyObject dependencyObject) 
        {
            FrameworkElement element = dependencyObject as FrameworkElement;
            if (element == null) return;
            
            // When super tooltips are off, a Tooltip translation is set as a plain string, whether
            // or not the element already had a tooltip. When they are on, a Tooltipv2 translation
            // always becomes a SuperTooltip. Failing that, an element that already has a tooltip
            // gets its Tooltip translation: longer than 100 characters becomes a SuperTooltip,
            // anything else stays a plain string. Example: a 150-character text gives a
            // SuperTooltip, and a 40-character text gives a string.
            if (!sttEnabledManagers.Contains(id))
            {
                string translatedString;
                if (TryGetTranslation(element, out translatedString, TranslationTypeCs.Tooltip))
                    element.ToolTip = translatedString;
            }
            else
            {
                string translatedString;

                object? toBeTooltip = null;

                if (TryGetTranslation(element, out translatedString, TranslationTypeCs.Tooltipv2))
                {
                    long translatorId = 0;
                    // The element's ItemType id is used when it parses; otherwise the manager's
                    // default id is used.
                    if (!GetTranslatorId(ref translatorId, element)) translatorId = id;

                    toBeTooltip = new SuperTooltip((int)translatorId, translatedString);
                }
                else if (element.ToolTip != null && TryGetTranslation(element, out translatedString, TranslationTypeCs.Tooltip))
                {
                    if (translatedString.Length > 100)
                    {
                        long translatorId = 0;
                        if (!GetTranslatorId(ref translatorId, element)) translatorId = id;

                        toBeTooltip = new SuperTooltip((int)translatorId, translatedString);
                    }
                    else
                    {
                        toBeTooltip = translatedString;
                    }
                }

                if (toBeTooltip != null) SetControlToolTip(dependencyObject, toBeTooltip);
            }
        }

        private void SetControlToolTip(DependencyObject dependencyObject, Object tooltip)
        {
            if (dependencyObject == null) return;

            // The type check is exact, so a type derived from GrRibbonSplitButton goes to the
            // FrameworkElement branch.
            if (dependencyObject.GetType() == typeof(GrRibbonSplitButton))
            {
                (dependencyObject as GrRibbonSplitButton).ToolTip = tooltip;
            }
            else if (dependencyObject is FrameworkElement)
            {
                (dependencyObject as FrameworkElement).ToolTip = tooltip;
            }

            // The show duration is set for every object passed in, even one that received no
            // tooltip above.
            ToolTipService.SetShowDuration(dependencyObject, 100000);
        }

        private void TranslateWindowTitle(Window window)
        {
            if (window == null) return;

            string translatedString;
            if (TryGetTranslation(window, out translatedString))
                window.Title = translatedString;
        }

        /// <summary>
        /// The steps are: parse the automation id, skip Name lookups for prefixes Z and X, pick a
        /// translator (ItemType id first, then the default), then translate. The result is true
        /// only for non-whitespace text. Example: "Z12" gets no Name translation, but its tooltip
        /// can still be translated.
        /// </summary>
        private bool TryGetTranslation(DependencyObject control, out string translatedText, TranslationTypeCs type = TranslationTypeCs.Name)
        {
            translatedText = string.Empty;

            if (control == null) return false;

            int automationId;
            char prefix;
            if (!GetAutomationId(control, out automationId, out prefix)) return false;

            if (type == TranslationTypeCs.Name && (prefix.Equals('Z') || prefix.Equals('X'))) return false;
            
            long translatorId = 0;
            StringTranslatorCs translator = null;
            if (GetTranslatorId(ref translatorId, control)) translator = GetTranslator(translatorId);

            if (translator == null) translator = GetTranslator(id);

            if (translator == null) return false;

            translator.TranslateString(automationId, ref translatedText, type);

            return !string.IsNullOrWhiteSpace(translatedText);
        }

        /// <summary>
        /// The first character is the prefix, and the rest must parse as an int. Example: "T42"
        /// gives 'T' and 42. "T" alone sets the prefix but returns false, because the remaining
        /// empty string does not parse.
        /// </summary>
        public static bool GetAutomationId(DependencyObject control, out int automationId, out char prefix)
        {
            automationId = 0;
            prefix = '?';

            string stringId = AutomationProperties.GetAutomationId(control);
            if (string.IsNullOrEmpty(stringId)) return false;

            prefix = stringId.First();

            return int.TryParse(stringId.Substring(1), out automationId);
        }

        /// <summary>
        /// AutomationProperties.ItemType holds the translator id here. It returns false when
        /// ItemType is empty or not numeric.
        /// </summary>
        public static bool GetTranslatorId(ref long translatorId, DependencyObject control) 
        {
            string stringId = AutomationProperties.GetItemType(control);
            return !string.IsNullOrEmpty(stringId) && long.TryParse(stringId, out translatorId);
        }
        #endregion

        public static void EnableSuperToolTips(long managerId, bool bEnable)
        {
            // The enable and disable branches leave at most one entry per manager id.
            if (sttEnabledManagers == null) sttEnabledManagers = new List<long>();

            if (sttEnabledManagers.Contains(managerId) && !bEnable) sttEnabledManagers.Remove(managerId);
            if (!sttEnabledManagers.Contains(managerId) & bEnable) sttEnabledManagers.Add(managerId);
        }

        #region Units
        /// <summary>
        /// Depth-first walk of the visual tree that calls Update on every UnitControl and
        /// ComboUnitControl it finds. It also recurses into those controls' own children.
        /// </summary>
        public static void UpdateUnits(DependencyObject visual)
        {
            if (visual == null) return;

            int visualChildrenCount = VisualTreeHelper.GetChildrenCount(visual);
            for (int i = 0; i <= (visualChildrenCount - 1); i++)
            {
                Visual childVisual = VisualTreeHelper.GetChild(visual, i) as Visual;
                if (childVisual == null) continue;

                if (childVisual is UnitControl) (childVisual as UnitControl).Update();
                if (childVisual is ComboUnitControl) (childVisual as ComboUnitControl).Update();
                if (VisualTreeHelper.GetChildrenCount(childVisual) > 0) UpdateUnits(childVisual);
            }
        }
        #endregion
    }
}
