/*
 * Turns a ribbon's minimized state, given either as the Ribbon itself or as a bool, into one of
 * two images for WPF bindings. The images are loaded once into static fields. Alongside it,
 * WindowInformation holds a window handle, its parent handle, a class name and child nodes,
 * forming a tree that HasDescendent searches recursively.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Controls.Ribbon;
using System.Windows.Media.Imaging;

namespace AlveRo.Gui
{
    public class MinimizeButtonVisibilityToImageConverter : IValueConverter
    {
        /// <summary>
        /// Both images are built on first use of the class and shared by every converter instance.
        /// The first is returned for minimized or true, the second otherwise.
        /// </summary>
        static ImageSource imageSourceRibbonMinimize = new BitmapImage(new Uri("pack://application:,,,/WelvidexModuleGuiCore;component/Views/Application Layer/Images/ribbon_maximize.png", UriKind.RelativeOrAbsolute));
        static ImageSource imageSourceRibbonMaximize = new BitmapImage(new Uri("pack://application:,,,/WelvidexModuleGuiCore;component/Views/Application Layer/Images/ribbon_minimize.png", UriKind.RelativeOrAbsolute));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Types are compared exactly, so a subclass of Ribbon matches neither branch and gets
            // null.
            if (value.GetType() == typeof(Ribbon))
            {
                Ribbon mRibbon = (Ribbon)value;
                return mRibbon.IsMinimized == true ? imageSourceRibbonMinimize : imageSourceRibbonMaximize;
            }
            else if (value.GetType() == typeof(bool))
            {
                return ((bool)value) == true ? imageSourceRibbonMinimize : imageSourceRibbonMaximize;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns false for any input, so a two-way binding always writes false back.
            return false;
        }
    }

    public class WindowInformation
    {
        public IntPtr parent = IntPtr.Zero;
        public IntPtr hWnd = IntPtr.Zero;
        public string className = null;
        public List<WindowInformation> children = new List<WindowInformation>();

        public WindowInformation(IntPtr hWnd, IntPtr parent, string className)
        {
            this.hWnd = hWnd;
            this.parent = parent;
            this.className = className;
        }

        /// <summary>
        /// Searches depth first, checking each child's handle before its subtree. The node's own
        /// hWnd is never compared, so asking a node about itself gives false unless that handle
        /// also appears below it.
        /// </summary>
        public bool HasDescendent(IntPtr handle)
        {
            if (handle == IntPtr.Zero || children == null)
                return false;

            foreach (WindowInformation child in children)
            {
                if (child == null)
                    continue;
                if (child.hWnd == handle)
                    return true;
                if (child.HasDescendent(handle))
                    return true;
            }

            return false;
        }
    }
}
