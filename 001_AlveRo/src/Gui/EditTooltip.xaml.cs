using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace AlveRo.Gui
{
    /// <summary>
    /// Interaction logic for EditTooltip.xaml
    /// </summary>
    public partial class EditTooltip : Window {
        /// <summary>
        /// EditTooltip constructor, initializes the data context.
        /// </summary>
        /// <param name="sttData">The data to be used as data context for bindings.</param>
        public EditTooltip(SuperTooltipData sttData) {
            this.InitializeComponent();
            // Set on the grid so every child binds to the same data object.
            this.sttDataContext.DataContext = sttData;
            // Builds the first preview so the preview button has a tooltip before any click.
            this.UpdatePreview(null, null);
        }

        /// <summary>
        /// Updates/refreshes the displayed preview.
        /// </summary>
        private void UpdatePreview(object sender, RoutedEventArgs e) {
            SuperTooltipData sttData = (SuperTooltipData)this.sttDataContext.DataContext;
            // A new tooltip is built from the current data, so edits show only after this runs
            // again.
            this.PreviewButton.ToolTip = new SuperTooltip(sttData);
        }

        /// <summary>
        /// Event handler for <i>Save</i> button click, closes the dialog with result OK.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event arguments.</param>
        void OnSave_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult on a dialog shown with ShowDialog already ends it; ShowDialog
            // returns true.
            this.DialogResult = true;
            Close();
        }
        /// <summary>
        /// Event handler for <i>Cancel</i> button click, cancels the dialog.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void OnCancel_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
            Close();
        }

        /// <summary>
        /// Event handler for <i>Browse</i> button click, opens a browse dialog.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        void OnBrowse_Click(object sender, RoutedEventArgs e) {
            OpenFileDialog aOpenFileDialog = new OpenFileDialog();
            aOpenFileDialog.Title = "Choose a tooltip image";
            aOpenFileDialog.Filter = "Image Files |*.jpg;*.jpeg;*.bmp;*.png;*.gif|All files (*.*)|*.*";
            aOpenFileDialog.CheckFileExists = true;

            aOpenFileDialog.Multiselect = false;

            // ShowDialog returns a nullable bool; null is treated like Cancel.
            if (!aOpenFileDialog.ShowDialog().GetValueOrDefault()) {
                return;
            }

            ((SuperTooltipData)this.sttDataContext.DataContext).Picture = aOpenFileDialog.FileName;
        }
    }
}
