/*
 * Builds a tooltip body in code: a bold header, a short description, and a details section with a
 * long description, an optional picture, a separator and an F1 help hint. Text and picture come
 * from a SuperTooltipData object, and empty parts are collapsed. The details section starts
 * collapsed. A two-second timer started on Loaded reveals it, but only when there is a long
 * description or a picture. Unloaded stops the timer and collapses the section again, so the delay
 * repeats each time the tooltip is shown.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Threading;
using System;

namespace AlveRo.Gui
{
	public class SuperTooltip : UserControl
	{
		#region Members

		/// <summary>
		/// Created on the first Loaded that has details to show, then reused on later loads.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer dispatcherTimer = null;
		
		private TextBlock Header = null;
		private TextBlock ShortDesc = null;
		private StackPanel Details = null;
		private TextBlock LongDesc = null;
		private Image TheImage = null;
		private WrapPanel HelpBar = null;

		#endregion

		#region Constructors

        /// <summary>
        /// Builds a SuperTooltipData from the id and encoded string, then fills the controls.
        /// </summary>
        public SuperTooltip(int TranslatorId, string encodedData)
		{
            this.InitComponent();

            var stData = new SuperTooltipData(TranslatorId, encodedData);
			UpdateControls(stData);
		}

        /// <summary>
        /// InitComponent must run before UpdateControls, because UpdateControls writes to the
        /// elements it creates without null checks.
        /// </summary>
        public SuperTooltip(SuperTooltipData stData)
		{
			this.InitComponent();

			UpdateControls(stData);
		}
		
		#endregion

		#region UI Initialization Methods
		
		/// <summary>
		/// Creates the element tree and assigns every field the other methods use, and it hooks the
		/// Loaded and Unloaded handlers that drive the delayed details.
		/// </summary>
		public void InitComponent()
		{
			// Caps the width so text wraps in a narrow column; the picture is capped further at
			// 250.
			this.MaxWidth = 330;
			this.Loaded += new RoutedEventHandler( this.UserControl_Loaded );
			this.Unloaded += new RoutedEventHandler( this.UserControl_Unloaded );

			StackPanel slAll = new StackPanel();
			this.Content = slAll;
			
			Header = new TextBlock();
			Header.TextWrapping = TextWrapping.Wrap;
			Header.FontWeight = FontWeights.Bold;
			Header.Margin = new Thickness( 0, 0, 0, 4 );
			slAll.Children.Add(Header);
			
			ShortDesc = new TextBlock();
			ShortDesc.TextWrapping = TextWrapping.Wrap;
			slAll.Children.Add(ShortDesc);
			
			Details = new StackPanel();
			Details.Margin = new Thickness(0, 10, 0, 0);
			slAll.Children.Add(Details);
			
			if (Details != null)
			{
				LongDesc = new TextBlock();
				LongDesc.TextWrapping = TextWrapping.Wrap;
				LongDesc.Margin = new Thickness(0, 0, 0, 5);
				Details.Children.Add(LongDesc);
				
				TheImage = new Image();
				TheImage.Margin = new Thickness(0, 0, 0, 5);
				TheImage.MaxWidth = 250;
				Details.Children.Add(TheImage);
				
				Border brdBorderBar = new Border();
				brdBorderBar.BorderBrush = Brushes.Silver;
				brdBorderBar.BorderThickness = new Thickness(0, 1, 0, 0);
				brdBorderBar.Margin = new Thickness(0, 8, 0, 0);
				Details.Children.Add(brdBorderBar);
				
				HelpBar = new WrapPanel();
				HelpBar.HorizontalAlignment = HorizontalAlignment.Right;
				HelpBar.Margin = new Thickness(0, 0, 5, 0);
				Details.Children.Add(HelpBar);
				
				if (HelpBar != null)
				{
					Image img = new Image();
					img.Height = 16;
					img.Margin = new Thickness(0, 0, 5, 0);
					
                    // The help icon is loaded as a resource, through a pack URI, from the assembly
                    // whose name this call returns.
                    string url = "pack://application:,,,/" + MultitargetDefines.GetAlveRoAssemblyName() + ";component/Controls/Images/Help16.png";
					img.Source = new BitmapImage(new Uri(url));
					
					HelpBar.Children.Add(img);
				
					TextBlock helpText = new TextBlock();
					helpText.FontStyle = FontStyles.Italic;
					helpText.Text = "Press F1 for more help";
					HelpBar.Children.Add(helpText);
				}
			}
		}

		#endregion

		#region UI Updating

		private void UpdateControls( SuperTooltipData stData )
		{
			// A null data object returns here, leaving every text empty and the visibility pass
			// skipped.
			if (stData == null)
				return;
			
			Header.Text = string.IsNullOrEmpty(stData.Header) ? "" : stData.Header;
			ShortDesc.Text = string.IsNullOrEmpty(stData.ShortDesc) ? "" : stData.ShortDesc;
			LongDesc.Text = string.IsNullOrEmpty(stData.LongDesc) ? "" : stData.LongDesc;
			
            // The picture is loaded only if the path is non-empty and the file exists at that
            // moment; the path must be absolute for this Uri constructor.
            TheImage.Source = (!string.IsNullOrEmpty(stData.PictureFullPath) && System.IO.File.Exists(stData.PictureFullPath)) ? new BitmapImage(new Uri(stData.PictureFullPath, UriKind.Absolute)) : null;
			
			UpdateControlsVisibility();
			// Details always start collapsed; the timer started in UserControl_Loaded decides when
			// they appear.
			Details.Visibility = Visibility.Collapsed;
		}

		#endregion

		#region Events

		private void UserControl_Loaded( object sender, RoutedEventArgs e )
		{
            // With neither a long description nor a picture, no timer starts, so the details
            // section and its help hint are never shown.
            if (string.IsNullOrEmpty(LongDesc.Text) && TheImage.Source == null)
                return;

            if (dispatcherTimer == null)
                dispatcherTimer = new DispatcherTimer();

			dispatcherTimer.Tick += new EventHandler( dispatcherTimer_Tick );
			// Two seconds pass between the tooltip loading and the details appearing.
			dispatcherTimer.Interval = new TimeSpan( 0, 0, 2 );
			dispatcherTimer.Start();
		}

		private void dispatcherTimer_Tick( object sender, EventArgs e )
		{
			Details.Visibility = Visibility.Visible;
			
			// Stopping here makes the reveal happen once per load.
			if (dispatcherTimer != null)
				dispatcherTimer.Stop();
		}

		private void UserControl_Unloaded( object sender, RoutedEventArgs e )
		{
			// Collapsing on unload, and stopping a timer that has not ticked yet, means the next
			// time the tooltip opens the delay applies again; Loaded starts the timer anew.
			if (dispatcherTimer != null)
				dispatcherTimer.Stop();
			Details.Visibility = Visibility.Collapsed;
		}

		#endregion
		
		#region Private Supporting Methods
		
		/// <summary>
		/// Collapses each part whose text or picture is empty so it takes no space; it reads the
		/// values UpdateControls has just set.
		/// </summary>
		private void UpdateControlsVisibility()
		{
			Header.Visibility = string.IsNullOrEmpty(Header.Text) ? Visibility.Collapsed : Visibility.Visible;
			ShortDesc.Visibility = string.IsNullOrEmpty(ShortDesc.Text) ? Visibility.Collapsed : Visibility.Visible;
			LongDesc.Visibility = string.IsNullOrEmpty(LongDesc.Text) ? Visibility.Collapsed : Visibility.Visible;
			TheImage.Visibility = (TheImage.Source == null) ? Visibility.Collapsed : Visibility.Visible;
		}
		
		#endregion
	}
}
