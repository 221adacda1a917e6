using System.Windows;
using System.Windows.Controls;

namespace SpecMap.Dialogs.Paths
{
    public partial class PathsDialogView : Window
    {

        #region Constructor & Methods

        public PathsDialogView()
        {
            #region Component Initialization

            InitializeComponent();

            #endregion

            // The view model starts with no paths; SetPaths must run before display or the bound
            // path properties are null.
            DataContext = new PathsDialogViewModel(this);
        }

        #endregion
    }
}
