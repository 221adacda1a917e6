// STAND-IN: replaces the DevExpress WPF suite's theme helper, row-click arguments and two
// DevExpress.Mvvm.Native extension methods that 006_SpecMap calls. Themes are not drawn: the theme
// name is only kept.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DevExpress.Xpf.Core
{
    public static class ApplicationThemeHelper
    {
        public static string ApplicationThemeName { get; set; } = string.Empty;
    }

    public sealed class Theme
    {
        private Theme(string name) => Name = name;

        public static Theme Office2019Black { get; } = new Theme("Office2019Black");

        public string Name { get; }
    }
}

namespace DevExpress.Mvvm.Xpf
{
    /// <summary>Hands a row command the row that was clicked.</summary>
    public class RowClickArgs
    {
        public RowClickArgs(object item) => Item = item;

        public object Item { get; }
    }
}

namespace DevExpress.Mvvm.Native
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
                action(item);
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new ObservableCollection<T>(source);
    }
}
