/*
 * Integer codes for report media kinds. Values 0 to 12 match the ReportMediaType enum member for
 * member, so a cast between the two keeps the meaning. A change to one needs the same change to
 * the other.
 */
namespace telbevo.Data
{
    internal static class EnumReportMediaTypes
    {
        internal const int Unknown = 0;
        internal const int PhotoAsbestos = 1;
        internal const int PhotoJob = 2;
        internal const int PhotoSystemSetting = 3;
        internal const int PhotoGarderenForm = 4;
        internal const int PhotoPrirodex = 5;
        internal const int PhotoBraberaScannerGun = 6;
        internal const int Video = 7;
        internal const int SignatureEngineer = 8;
        internal const int SignatureCustomer = 9;
        internal const int NedapFirmwareUpdates = 10;
        internal const int NedapSystemVerified = 11;
        internal const int PhotoBraberaRxTxFault= 12;
    }
}
