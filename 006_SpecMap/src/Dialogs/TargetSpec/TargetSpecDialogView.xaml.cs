/*
 * WPF window code-behind that loads its XAML, then binds a view model given this window.
 */
using System.Windows;

namespace SpecMap.Dialogs.TargetSpec
{
    public partial class TargetSpecDialogView : Window
    {
        public TargetSpecDialogView()
        {
            InitializeComponent();
            DataContext = new TargetSpecDialogViewModel(this);
        }
    }
}
