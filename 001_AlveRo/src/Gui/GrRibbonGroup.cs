using System.Windows.Controls.Ribbon;
using System.Windows;
using System.Windows.Controls;

namespace AlveRo.Gui
{
    /// <summary>
    /// Ribbon group whose header switches between a plain string and a GrRibbonGroupHeader,
    /// depending on whether the group is collapsed and how much width is available.
    /// </summary>
    public class GrRibbonGroup : RibbonGroup
    {
        GrRibbonGroupHeader enchantedHeader = null;

        /// <summary>
        /// Width recorded while the group was collapsed. Zero means no collapse has been seen since
        /// the tab last grew.
        /// </summary>
        double CollapsedWidth = 0;
        double PreviousRibbonTabWidth = 0;
        /// <summary>
        ///  Create a Welvidex Ribbon Group
        /// </summary>
        public GrRibbonGroup()
            : base()
        {
            this.SizeChanged += GrRibbonGroup_SizeChanged;
        }

        /// <summary>
        /// We need to check the size of the GrRibbonGroup and ribbon tab, handle the enchanted header appearance
        /// with the resize of the ribbon tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void GrRibbonGroup_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The header can only be built once the template part exists and still holds a string.
            // Until then every resize is ignored.
            if (enchantedHeader == null && !CreateHeader())
                return;                  

            if (this.IsCollapsed)
              CollapsedWidth = this.ActualWidth;

            // Parent is cast unchecked, so the group must sit directly inside a FrameworkElement
            // (normally the ribbon tab).
            double width = ((FrameworkElement)this.Parent).ActualWidth;
            // Widening the tab by more than 10 px forgets the collapsed width, which lets the rich
            // header come back. For example, a tab going from 500 to 511 clears it, but going to
            // 510 does not.
            if (PreviousRibbonTabWidth != 0 && width > PreviousRibbonTabWidth + 10)
            {
                CollapsedWidth = 0;
                PreviousRibbonTabWidth = width;
            }

            bool shouldBeEnchanted = !IsCollapsed;
            // Just after expanding, stay plain while the rich header would be narrower than the
            // collapsed width plus a 10 px margin. This avoids flipping back and forth.
            if (!this.IsCollapsed && CollapsedWidth != 0 && enchantedHeader.ActualWidth < CollapsedWidth + 10)
            {
                PreviousRibbonTabWidth = width;
                shouldBeEnchanted = false;
            }

              // Enough room (more than 10 px spare) or no launcher button overrides the check
              // above. The group then follows its collapsed state only.
              if (this.ActualWidth > enchantedHeader.ActualWidth + 10 || !enchantedHeader.ButtonVisible())
              shouldBeEnchanted = !IsCollapsed;
            
            // Update the content of the group header if necessary
            if (shouldBeEnchanted != isNowEnchanted())
            {
                // The string form reuses the rich header's text, so text edits survive the switch.
                Header = shouldBeEnchanted ? enchantedHeader : enchantedHeader.hText.Text;
            }
        }

        #region Private methods
        /// <summary>
        /// verify if the Content is a GrRibbonGroupHeader, insted the enchanted Header isn't active
        /// </summary>
        /// <returns></returns>
        private bool isNowEnchanted()
        {
            ContentPresenter headerContentPresenter = (ContentPresenter)GetTemplateChild("PART_Header");
            if (headerContentPresenter == null)
                return false;

            object ContentGroup = headerContentPresenter.Content;

            // Exact type match, so a subclass of GrRibbonGroupHeader counts as not enchanted.
            // Content must be non-null here.
            if (ContentGroup.GetType() == typeof(GrRibbonGroupHeader))
                return true;

            return false;
        }

        /// <summary>
        /// Returns false when the template part is absent, when a header already exists, or when
        /// the header content is not a string. The caller only invokes it while no header exists.
        /// </summary>
        private bool CreateHeader()
        {
            ContentPresenter headerContentPresenter = (ContentPresenter)GetTemplateChild("PART_Header");
            if (headerContentPresenter == null || enchantedHeader != null)
                return false;

            object Content = headerContentPresenter.Content;
            
            // Create enchanted header if necessary; a group without a Header has null Content.
            if (enchantedHeader == null && Content is string)
            {
                enchantedHeader = new GrRibbonGroupHeader((Content as string), this.TextUpdated);
                enchantedHeader.SetButtonProperties(this.Name, DialogLauncherClick);
                enchantedHeader.CopyProperties(this);
            }
            return enchantedHeader != null;
        }
        /// <summary>
        /// Callback from the header. It pushes new text into the plain string header when the rich
        /// header is not shown.
        /// </summary>
        private void TextUpdated()
        {
            if (!isNowEnchanted() && enchantedHeader != null)
                Header = enchantedHeader.hText.Text;
        }
        #endregion

        #region Properties
        public event RoutedEventHandler DialogLauncherClick = null;
 
        #endregion

        #region Member functions
        /// <summary>
        /// Return the textBlock for the header of the ribbon.
        /// Warning to use this if he's enchanted, otherwise is can be Null!
        /// </summary>
        /// <returns></returns>
        public TextBlock GetRibbonHeader()
        {
              if (enchantedHeader != null)
                  return enchantedHeader.hText;
      
              return null;
          }

        #endregion


  }
}
