/*
 * Holds the display state of one conversation entry: its id, its title, the time of its last
 * message and whether it is the active one. Every setter raises PropertyChanged so that list
 * bindings update.
 */
using System.ComponentModel;
using Welvidex.AIAssistant.Core.Services;
using Welvidex.AIAssistant.Core.Models;

namespace Welvidex.AIAssistant.WPF.ViewModels
{
    public class ConversationItemViewModel : INotifyPropertyChanged
    {
        private string _id = string.Empty;
        private string _title = string.Empty;
        /// <summary>
        /// Stays DateTime.MinValue until set.
        /// </summary>
        private DateTime _lastMessageAt;
        private bool _isActive;

        public string Id
        {
            get => _id;
            set { _id = value; OnPropertyChanged(); }
        }

        public string Title
        {
            get => _title;
            set { _title = value; OnPropertyChanged(); }
        }

        public DateTime LastMessageAt
        {
            get => _lastMessageAt;
            set { _lastMessageAt = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Like the other setters, this one notifies even when the value is the same, so bindings
        /// refresh on every assignment.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set { _isActive = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
