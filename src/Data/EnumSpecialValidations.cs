/*
 * Integer codes for special validations: Garderen form, job duration and site equipment.
 */
namespace telbevo.Data
{
    internal static class EnumSpecialValidations
    {
        internal const int GarderenMaintenanceForm = 1;
        internal const int JobDuration = 2;
        internal const int SiteEquipment = 3;
    }
}
