/*
 * Typed enum of report media kinds. Its values equal the EnumReportMediaTypes constants, so the
 * int and enum forms convert by a plain cast.
 */
namespace telbevo.Models
{
    public enum ReportMediaType
    {
        Unknown = 0,
        PhotoAsbestos = 1,
        PhotoJob = 2,
        PhotoSystemSetting = 3,
        PhotoGarderenForm = 4,
        PhotoPrirodex = 5,
        PhotoBraberaScannerGun = 6,
        Video = 7,
        SignatureEngineer = 8,
        SignatureCustomer = 9,
        NedapFirmwareUpdates = 10,
        NedapSystemVerified = 11,
        PhotoBraberaRxTxFault = 12,
    }
}
