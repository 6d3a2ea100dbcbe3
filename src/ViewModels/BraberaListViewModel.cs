/*
 * Holds the bindable state of one till row. Every property except FilenameSource goes through the
 * base class's SetProperty.
 */
namespace telbevo.ViewModels
{
    /// <summary>
    /// One till row in the Brabera inspection list, bound to a list cell.
    /// </summary>
    public class BraberaListViewModel : BaseSimpleViewModel
    {
        #region properties
        private string _TillNumberText = string.Empty;
        private int _TillNumber;
        /// <summary>
        /// Held as an int rather than a bool.
        /// </summary>
        private int _DeactivationTestPassedInt;
        private string _ThumbnailSource = string.Empty;
        #endregion properties

        #region public properties
        public string TillNumberText
        {
            get => _TillNumberText;
            set => SetProperty(ref _TillNumberText, value);
        }
        public int TillNumber
        {
            get => _TillNumber;
            set => SetProperty(ref _TillNumber, value);
        }
        public int DeactivationTestPassedInt
        {
            get => _DeactivationTestPassedInt;
            set => SetProperty(ref _DeactivationTestPassedInt, value);
        }
        /// <summary>
        /// A plain auto-property, so assigning it does not go through SetProperty as its neighbours
        /// do.
        /// </summary>
        public string FilenameSource { get; set; } = string.Empty;
        public string ThumbnailSource
        {
            get => _ThumbnailSource;
            set => SetProperty(ref _ThumbnailSource, value);
        }
        #endregion public properties
    }
}
