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

            // The view model starts with no paths; SetPaths fills them and raises their change.
            DataContext = new PathsDialogViewModel(this);
        }

        #endregion
    }
}
