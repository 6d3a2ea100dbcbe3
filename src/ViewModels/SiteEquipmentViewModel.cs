/*
 * Holds one editable site equipment row. Every property except Id goes through the base class's
 * SetProperty; text fields start empty and the numeric fields start at zero, apart from Quantity.
 */
namespace telbevo.ViewModels
{
    public class SiteEquipmentViewModel : BaseSimpleViewModel
    {
        #region properties
        private string _Type = string.Empty;
        private string _Location = string.Empty;
        private int _EquipmentTypeId;
        /// <summary>
        /// Nullable and starting at null, so "no quantity entered" stays distinct from a quantity
        /// of 0.
        /// </summary>
        private int? _Quantity;
        private string _Option01 = string.Empty;
        private string _Option02 = string.Empty;
        #endregion properties

        #region Property Notified
        /// <summary>
        /// A plain auto-property, so assigning it does not go through SetProperty.
        /// </summary>
        public int Id { get; set; }
        public int EquipmentTypeId
        {
            get => _EquipmentTypeId;
            set => SetProperty(ref _EquipmentTypeId, value);
        }
        public string Type
        {
            get => _Type;
            set => SetProperty(ref _Type, value);
        }
        public string Location
        {
            get => _Location;
            set => SetProperty(ref _Location, value);
        }
        public int? Quantity
        {
            get => _Quantity;
            set => SetProperty(ref _Quantity, value);
        }
        public string Option01
        {
            get => _Option01;
            set => SetProperty(ref _Option01, value);
        }
        public string Option02
        {
            get => _Option02;
            set => SetProperty(ref _Option02, value);
        }
        #endregion Property Notified
    }
}
