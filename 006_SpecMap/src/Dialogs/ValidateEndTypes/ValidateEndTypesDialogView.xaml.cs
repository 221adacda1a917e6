/*
 * WPF window code-behind that only loads its XAML and sets no data context.
 */
using System.Windows;

namespace SpecMap.Dialogs.ValidateEndTypes
{
    public partial class ValidateEndTypesDialogView : Window
    {
        public ValidateEndTypesDialogView()
        {
            InitializeComponent();
        }
    }
}
