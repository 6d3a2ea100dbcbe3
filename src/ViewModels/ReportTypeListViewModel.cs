/*
 * Holds one bindable report type for a list. The JSON names "a", "b" and "c" map to Id, Name and
 * ImageUrl, so the payload has to use these short keys.
 */
using System.Text.Json.Serialization;

namespace telbevo.ViewModels
{
    public class ReportTypeListViewModel : BaseViewModel
    {
        #region properties
        private int _Id;
        private string _Name = string.Empty;
        private string? _ImageUrl;
        #endregion properties

        #region Property Notified
        [JsonPropertyName("a")]
        public int Id
        {
            get => _Id;
            set => SetProperty(ref _Id, value);
        }
        [JsonPropertyName("b")]
        public string Name
        {
            get => _Name;
            set => SetProperty(ref _Name, value);
        }
        /// <summary>
        /// A missing "c" key leaves ImageUrl null, while a missing "b" key leaves Name at its
        /// empty-string default.
        /// </summary>
        [JsonPropertyName("c")]
        public string? ImageUrl
        {
            get => _ImageUrl;
            set => SetProperty(ref _ImageUrl, value);
        }
        #endregion Property Notified
    }
}
