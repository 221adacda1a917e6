/*
 * Shows a dialog with two tables of per-language translation progress, one for a translator and
 * one for a base translator, both looked up by id. The constructor merges an optional color
 * scheme, loads the XAML, then fetches translators, fills the language list, caches percentages
 * and builds and fills the tables, in that order because each step reads what the one before set.
 * Language names, ids and progress sit in static fields, so they are fetched once and shared by
 * every dialog. In each table row, UpdateTable finds the percentage cell by its position.
 */
using Welvidex.Bim.Tools.Managed;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AlveRo.Gui
{
    public partial class TranslationProgressDialog
    {
        private static ImageSource closeActiveSource = new BitmapImage(new Uri("Images\\close_active.png", UriKind.Relative));
        private static ImageSource closeInactiveSource = new BitmapImage(new Uri("Images\\close_inactive.png", UriKind.Relative));
        /// <summary>
        /// Filled once, from the translator of the first dialog that finds the list empty;
        /// languageIds is filled by the same call.
        /// </summary>
        private static List<string> languageNames = new List<string>();
        private static List<int> languageIds = new List<int>();
        /// <summary>
        /// Maps translator id to language name to percent done; an id's entry is added once and
        /// never updated or removed here.
        /// </summary>
        private static Dictionary<long, Dictionary<string, double>> translationsProgress = new Dictionary<long, Dictionary<string, double>>();
        private string translationTitle;
        private long translatorId;
        private long baseTranslatorId;
        private StringTranslatorCs translator;
        private StringTranslatorCs baseTranslator;
        private string translatedLanguageName = null;

        public TranslationProgressDialog(long translatorId, long baseTranslatorId, string translationTitle = null,
            string colorSchemeDictionary = null)
        {
            this.translatorId = translatorId;
            this.baseTranslatorId = baseTranslatorId;
            this.translationTitle = translationTitle;

            // Merged before InitializeComponent so the scheme's resources are in place when the
            // XAML is loaded; the path is taken as a relative URI.
            if (colorSchemeDictionary != null)
            {
                System.Windows.ResourceDictionary dict = new System.Windows.ResourceDictionary();
                dict.Source = new Uri(colorSchemeDictionary, UriKind.Relative);
                this.Resources.MergedDictionaries.Add(dict);
            }

            this.InitializeComponent();

            this.InitTranslator();
            this.InitLanguages();
            this.InitProgressDictionary();
            this.UpdateControls();
        }

        private void InitTranslator()
        {
            this.translator = StringTranslatorCs.GetInstance(this.translatorId);
            this.translatedLanguageName = this.translator.GetLanguageName();
            // The base translator may be null; InitProgressDictionary checks for that, while the
            // main translator is used without a check.
            this.baseTranslator = StringTranslatorCs.GetInstance(this.baseTranslatorId);
        }

        private void InitLanguages()
        {
            // Only the first dialog fills the shared lists; later dialogs reuse them even if their
            // translator would report other languages.
            if (TranslationProgressDialog.languageNames.Count == 0)
                this.translator.GetAvailableLanguages(TranslationProgressDialog.languageNames, TranslationProgressDialog.languageIds);
        }

        private void InitProgressDictionary()
        {
            if (!TranslationProgressDialog.translationsProgress.ContainsKey(this.translatorId))
            {
                // Percentages are matched to languageNames by index, so the translator must report
                // at least one value per language name or ElementAt throws; a repeated language
                // name would make Add throw.
                List<double> percentages = new List<double>();
                this.translator.GetLanguagesProgressState(percentages);
                Dictionary<string, double> languageTranslations = new Dictionary<string, double>();
                for (int i = 0; i < TranslationProgressDialog.languageNames.Count(); i++)
                    languageTranslations.Add(TranslationProgressDialog.languageNames.ElementAt(i), percentages.ElementAt(i));
                TranslationProgressDialog.translationsProgress.Add(this.translatorId, languageTranslations);
            }
            // Skipped when there is no base translator, so the base table later keeps its blank
            // percentage cells.
            if (this.baseTranslator != null && !TranslationProgressDialog.translationsProgress.ContainsKey(this.baseTranslatorId))
            {
                List<double> percentages = new List<double>();
                this.baseTranslator.GetLanguagesProgressState(percentages);
                Dictionary<string, double> languageTranslations = new Dictionary<string, double>();
                for (int i = 0; i < TranslationProgressDialog.languageNames.Count(); i++)
                    languageTranslations.Add(TranslationProgressDialog.languageNames.ElementAt(i), percentages.ElementAt(i));
                TranslationProgressDialog.translationsProgress.Add(this.baseTranslatorId, languageTranslations);
            }
        }

        private void UpdateControls()
        {
            // Falls back to "Strings" when no title was passed.
            this.currentModuleGroupBox.Header = this.translationTitle != null ? this.translationTitle : "Strings";
            this.CreateTables();
            this.UpdateTable(this.currentModuleStack, this.translatorId);
            this.UpdateTable(this.baseModuleStack, this.baseTranslatorId);
        }

        /// <summary>
        /// Builds the same rows in both stacks, one per language: a 100-wide name cell and an empty
        /// value cell, both ultra-bold when the language is the translator's own. UpdateTable
        /// relies on this layout, reading the first cell as the key and writing into the second.
        /// </summary>
        private void CreateTables()
        {
            // Create the first two columns
            for (int i = 0; i < TranslationProgressDialog.languageNames.Count(); i++)
            {
                // The "DEV" entry gets no row, so its cached percentage is never shown.
                if (TranslationProgressDialog.languageNames.ElementAt(i) == "DEV")
                    continue;

                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                sp.Height = double.NaN;
                Border border = new Border();
                border.BorderBrush = Brushes.Gray;
                border.Background = Brushes.White;
                border.BorderThickness = new System.Windows.Thickness(1, 1, 1, 1);
                border.Width = 100;
                border.Height = Double.NaN;
                TextBlock text = new TextBlock();
                text.Height = Double.NaN;
                text.Text = TranslationProgressDialog.languageNames.ElementAt(i);
                if (this.translatedLanguageName != null && this.translatedLanguageName.CompareTo(TranslationProgressDialog.languageNames.ElementAt(i)) == 0)
                    text.FontWeight = System.Windows.FontWeights.UltraBold;
                border.Child = text;
                sp.Children.Add(border);
                border = new Border();
                border.BorderBrush = Brushes.Gray;
                border.Background = Brushes.White;
                border.BorderThickness = new System.Windows.Thickness(1, 1, 1, 1);
                border.Width = 100;
                border.Height = Double.NaN;
                text = new TextBlock();
                text.Height = Double.NaN;
                text.Text = "";
                if (this.translatedLanguageName != null && this.translatedLanguageName.CompareTo(TranslationProgressDialog.languageNames.ElementAt(i)) == 0)
                    text.FontWeight = System.Windows.FontWeights.UltraBold;
                border.Child = text;
                sp.Children.Add(border);
                this.currentModuleStack.Children.Add(sp);

                // The same row is built again for the base table, because a WPF element can have
                // only one parent and the cells cannot be shared.
                sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                sp.Height = Double.NaN;
                border = new Border();
                border.BorderBrush = Brushes.Gray;
                border.Background = Brushes.White;
                border.BorderThickness = new System.Windows.Thickness(1, 1, 1, 1);
                border.Width = 100;
                border.Height = Double.NaN;
                text = new TextBlock();
                text.Height = Double.NaN;
                text.Text = TranslationProgressDialog.languageNames.ElementAt(i);
                if (this.translatedLanguageName != null && this.translatedLanguageName.CompareTo(TranslationProgressDialog.languageNames.ElementAt(i)) == 0)
                    text.FontWeight = System.Windows.FontWeights.UltraBold;
                border.Child = text;
                sp.Children.Add(border);
                border = new Border();
                border.BorderBrush = Brushes.Gray;
                border.Background = Brushes.White;
                border.BorderThickness = new System.Windows.Thickness(1, 1, 1, 1);
                border.Width = 100;
                border.Height = Double.NaN;
                text = new TextBlock();
                text.Height = Double.NaN;
                text.Text = "";
                if (this.translatedLanguageName != null && this.translatedLanguageName.CompareTo(TranslationProgressDialog.languageNames.ElementAt(i)) == 0)
                    text.FontWeight = System.Windows.FontWeights.UltraBold;
                border.Child = text;
                sp.Children.Add(border);
                this.baseModuleStack.Children.Add(sp);
            }
        }

        /// <summary>
        /// Walks the row panels in control and, for each, uses the text of the first Border's
        /// TextBlock as the language key and writes the cached percentage into the second. For
        /// example, 87.5 becomes "87.50%", using the decimal separator of the current culture. Rows
        /// whose language has no cached value keep their blank cell.
        /// </summary>
        private void UpdateTable(Visual control, long translatorId)
        {
            // Happens for the base table when there was no base translator.
            if (!TranslationProgressDialog.translationsProgress.ContainsKey(translatorId))
                return;
            Dictionary<string, double> percentages = TranslationProgressDialog.translationsProgress[translatorId];

            // The stack's visual children are the row panels that CreateTables has already added.
            int visualChildrenCount = VisualTreeHelper.GetChildrenCount(control);
            for (int i = 0; i <= visualChildrenCount - 1; i++)
            {
                Visual childVisual = VisualTreeHelper.GetChild(control, i) as Visual;
                if (childVisual == null)
                    continue;
                if (childVisual is StackPanel)
                {
                    StackPanel sp = childVisual as StackPanel;
                    int borderIndex = 1;
                    string key = null;
                    foreach (Visual v in sp.Children)
                    {
                        if (v is Border)
                        {
                            if ((v as Border).Child is TextBlock && borderIndex == 1)
                            {
                                key = ((v as Border).Child as TextBlock).Text;
                            }
                            else if ((v as Border).Child is TextBlock && borderIndex == 2)
                            {
                                if (key != null && percentages.ContainsKey(key))
                                    ((v as Border).Child as TextBlock).Text = percentages[key].ToString("f2") + "%";
                            }
                        }
                        // Counted for every child, not only Borders, so the key and value cells
                        // must be the first and second children of the row.
                        borderIndex++;
                    }
                }
            }
        }

        private void OnCloseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape and Enter both close the dialog, the same as the close button.
            if (e.Key == System.Windows.Input.Key.Escape || e.Key == System.Windows.Input.Key.Enter)
                this.Close();
        }
    }
}
