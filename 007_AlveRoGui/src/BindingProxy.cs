using System.Windows;

namespace AlveRo.Gui
{
	/// <summary>
	/// Bindings in DataTemplates do not inherit the data context from their parent element so bindings can not view the DataContext. 
	/// This proxy technique works around this limitation.
	/// </summary>
	public class BindingProxy : Freezable
	{
		#region Overrides of Freezable

		/// <summary>
		/// Being a Freezable lets the proxy sit in Resources and still receive the inherited
		/// DataContext; this override supplies the instances Freezable clones from.
		/// </summary>
		protected override Freezable CreateInstanceCore()
		{
			return new BindingProxy();
		}

		#endregion

		public object Data
		{
			get { return GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		// Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty DataProperty =
			DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
	}
}
