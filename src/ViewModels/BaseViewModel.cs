/*
 * Two abstract bases for view models that tell data bindings when a property changes. Each
 * property setter goes through SetProperty, which raises PropertyChanged only when the stored
 * value actually changes. BaseViewModel also holds page state that pages bind to: title bar text,
 * icons and flags, status bar message and activity flags, and navigation flags. Every property it
 * adds is marked JsonIgnore, so serializing a derived model writes none of this page state.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace telbevo.ViewModels
{
    public abstract class BaseSimpleViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The static Equals handles nulls on either side, so a null field or value never throws.
        /// Setting "A" over "A" returns false and raises nothing. From a property setter,
        /// CallerMemberName supplies that property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string? propertyName = null)
        {
            if (!Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }

            return false;
        }
    }

    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Same logic as BaseSimpleViewModel.SetProperty, but the two classes share no base. Each
        /// raises only its own PropertyChanged event.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string? propertyName = null)
        {
            if (!Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }

            return false;
        }

        #region TitleView Properties - see MenuPage.Xaml TitleView
        // weird private stuff because strings that are null will cause control to retain last setting
        // also works with boolean while still using default initializer
        [JsonIgnore]
        private string _TitleViewTitle = string.Empty;

        [JsonIgnore]
        public string TitleViewTitle
        {
            get { return _TitleViewTitle; }
            // The return value of SetProperty is ignored here. Callers cannot tell whether the
            // title changed.
            set { SetProperty(ref _TitleViewTitle, value); }
        }

        [JsonIgnore]
        private string _TitleViewIcon = string.Empty;

        [JsonIgnore]
        public string TitleViewIcon
        {
            get { return _TitleViewIcon; }
            set { SetProperty(ref _TitleViewIcon, value); }
        }

        [JsonIgnore]
        private string _TitleViewIconText = string.Empty;

        [JsonIgnore]
        public string TitleViewIconText
        {
            get { return _TitleViewIconText; }
            set { SetProperty(ref _TitleViewIconText, value); }
        }

        /// <summary>
        /// Every bool flag starts false, so each icon, bar and message stays hidden until a derived
        /// model sets it to true.
        /// </summary>
        [JsonIgnore]
        private bool _TitleViewMenuIconVisible;

        [JsonIgnore]
        public bool TitleViewMenuIconVisible
        {
            get { return _TitleViewMenuIconVisible; }
            set { SetProperty(ref _TitleViewMenuIconVisible, value); }
        }

        [JsonIgnore]
        private bool _TitleViewIconVisible;

        [JsonIgnore]
        public bool TitleViewIconVisible
        {
            get { return _TitleViewIconVisible; }
            set { SetProperty(ref _TitleViewIconVisible, value); }
        }

        [JsonIgnore]
        private bool _TitleViewDelIconVisible;

        [JsonIgnore]
        public bool TitleViewDelIconVisible
        {
            get { return _TitleViewDelIconVisible; }
            set { SetProperty(ref _TitleViewDelIconVisible, value); }
        }

        [JsonIgnore]
        private bool _TitleViewUseDeleteBar;

        [JsonIgnore]
        public bool TitleViewUseDeleteBar
        {
            get { return _TitleViewUseDeleteBar; }
            set { SetProperty(ref _TitleViewUseDeleteBar, value); }
        }
        #endregion

        #region StatusView Properties - see MenuPage.Xaml StatusView
        // weird private stuff because strings that are null will cause control to retain last setting
        [JsonIgnore]
        private string _StatusMessage = string.Empty;

        /// <summary>
        /// Handlers receive the name "StatusMessage", supplied by CallerMemberName, so a binding to
        /// this property refreshes on each new message.
        /// </summary>
        [JsonIgnore]
        public string StatusMessage
        {
            get { return _StatusMessage; }
            set { SetProperty(ref _StatusMessage, value); }
        }

        [JsonIgnore]
        private bool _StatusMessageVisible;

        [JsonIgnore]
        public bool StatusMessageVisible
        {
            get { return _StatusMessageVisible; }
            set { SetProperty(ref _StatusMessageVisible, value); }
        }

        [JsonIgnore]
        private bool _StatusActivityVisible;

        [JsonIgnore]
        public bool StatusActivityVisible
        {
            get { return _StatusActivityVisible; }
            set { SetProperty(ref _StatusActivityVisible, value); }
        }

        #endregion


        [JsonIgnore]
        private bool _RequiresBackArrow;

        [JsonIgnore]
        public bool RequiresBackArrow
        {
            get { return _RequiresBackArrow; }
            set { SetProperty(ref _RequiresBackArrow, value); }
        }

        /// <summary>
        /// Unlike the properties above, this and KeepPageContents are plain auto-properties.
        /// Changing them raises no PropertyChanged, so a binding won't see a new value.
        /// </summary>
        [JsonIgnore]
        public bool GoBackNeedsLeaveWarning { get; set; }

        [JsonIgnore]
        public bool KeepPageContents { get; set; } = false;

        /// <summary>
        /// <para>Helper to create dictionary for passing parameters between pages</para>
        /// </summary>
        protected static Dictionary<string, object> CreateNavParameters(object model, string key = "model")
        {
            // The indexer stores one entry under the key. CreateNavParameters(item) yields
            // {"model": item}. A null model is stored as is, but a null key makes Dictionary throw
            // ArgumentNullException.
            var dict = new Dictionary<string, object>();
            dict[key] = model;
            return dict;
        }

        /// <summary>
        /// Another auto-property with no change notification. It is only read or written directly.
        /// </summary>
        [JsonIgnore]
        public int MenuId { get; set; }
    }
}
