/*
 * Models one node of a bindable tree with a three-state check mark and an enabled flag, each
 * raising PropertyChanged only when its value changes. A parent derives its check state from its
 * direct children in UpdateFromChildren, so a deep tree must be updated from the leaves upward.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Welvidex.AIAssistant.WPF.Controls
{
    public class SkillTreeNode : INotifyPropertyChanged
    {
        bool _isCategory;
        /// <summary>
        /// Null is the indeterminate state; a new node starts checked.
        /// </summary>
        private bool? _isChecked = true;
        private bool _isEnabled = true;

        public string Name { get; }
        public string DisplayName { get; }
        public string Description { get; }
        public bool HasDescription => !string.IsNullOrEmpty(this.Description);

        public bool? IsChecked
        {
            get => this._isChecked;
            set
            {
                if (this._isChecked != value)
                {
                    this._isChecked = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
                }
            }
        }

        public bool IsEnabled
        {
            get => this._isEnabled;
            set
            {
                if (this._isEnabled != value)
                {
                    this._isEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
                }
            }
        }

        public ObservableCollection<SkillTreeNode> Children { get; } = new ObservableCollection<SkillTreeNode>();

        public SkillTreeNode(string name, bool isCategory, string description = null, string displayName = null)
        {
            this.Name = name;
            this._isCategory = isCategory;
            // A null description becomes empty, so HasDescription is false; a missing display name
            // falls back to Name.
            this.Description = description ?? string.Empty;
            this.DisplayName = displayName ?? name;
        }

        public void UpdateFromChildren()
        {
            // A leaf keeps whatever state was set on it directly.
            if (this.Children.Count == 0)
                return;

            bool allChecked = this.Children.All(c => c.IsChecked == true);
            bool allUnchecked = this.Children.All(c => c.IsChecked == false);
            // Mixed children give null, for example true and false, or true and null, since
            // neither All test passes.
            this.IsChecked = allChecked ? true : (allUnchecked ? false : null);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
