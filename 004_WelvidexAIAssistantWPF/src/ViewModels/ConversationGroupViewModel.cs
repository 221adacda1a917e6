/*
 * Holds one named group of conversations for the UI. It has an expand flag that starts open and a
 * collection of ConversationItemViewModel entries.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Welvidex.AIAssistant.WPF.ViewModels
{
    public class ConversationGroupViewModel : INotifyPropertyChanged
    {
        private string _groupName = string.Empty;
        private bool _isExpanded = true;

        public string GroupName
        {
            get => _groupName;
            set { _groupName = value; OnPropertyChanged(); }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set { _isExpanded = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Get-only: items are added or removed in place, and bindings see those changes through
        /// collection change events rather than PropertyChanged.
        /// </summary>
        public ObservableCollection<ConversationItemViewModel> Conversations { get; } = new();

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
