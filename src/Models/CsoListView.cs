/*
 * Bindable list row data: CsoIconColor, Store, AdditionalEngineerNotes, StatusIcon and Date raise
 * PropertyChanged through SetProperty on change, while Cso and the three flags are plain
 * auto-properties that notify nothing.
 */
using Microsoft.Maui.Graphics;
using System.ComponentModel;

namespace telbevo.Models
{
    public class CsoListView : INotifyPropertyChanged
    {

        private Color _CsoIconColor;

        public Color CsoIconColor
        {
            get => _CsoIconColor;
            set => SetProperty(ref _CsoIconColor, value);
        }

        public string Store
        {
            get => _Store;
            set => SetProperty(ref _Store, value);
        }

        public string AdditionalEngineerNotes
        {
            get => _AdditionalEngineerNotes;
            set => SetProperty(ref _AdditionalEngineerNotes, value);
        }

        public string StatusIcon
        {
            get => _StatusIcon;
            set => SetProperty(ref _StatusIcon, value);
        }

        public string Date
        {
            get => _Date;
            set => SetProperty(ref _Date, value);
        }

        public int Cso { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsCloudReport { get; set; }
        public bool ConfirmedCloudAsbestos { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Uses object.Equals, so assigning an equal value raises no event and returns false;
        /// CallerMemberName fills in the calling setter's name, so each setter notifies its own
        /// property.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            if (!Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Initialized empty so these string getters return no null before first assignment.
        /// </summary>
        string _Store = string.Empty;
        string _AdditionalEngineerNotes = string.Empty;
        string _StatusIcon = string.Empty;
        string _Date = string.Empty;
    }
}
