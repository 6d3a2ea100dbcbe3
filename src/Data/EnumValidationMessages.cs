/*
 * Fixed English texts for failed validations. Most name one missing item for a particular report
 * kind, such as Garderen, Prirodex, Brabera, Nedap or RMA. SRegularFailed is the general text that
 * points users to the items marked in red. SJobDurationReverse covers a start date after the end
 * date, and SInvalidEmail covers a bad email entry.
 */
namespace telbevo.Data
{
    internal static class EnumValidationMessages
    {
        internal const string SGarderenForm = "A photo of the Garderen Maintenance Form is Required, if it can not be added to this report, indicate a reason.";
        internal const string SRmaLocation = "Missing RMA's Location in-Store";
        internal const string SRmaSection = "Missing RMA / Collections Requirements, please see item marked in red.";
        internal const string SPrirodexRequirements = "Missing Prirodex Requirements";
        internal const string SBraberaTillInspection = "Till inspection missing, please test all till's scanner guns.";
        internal const string SBraberaRxTxFault = "Missing photo of affected board.";
        internal const string SRegularFailed = "Some items are missing, please see items marked in red.";
        internal const string SPhotoSystemSettingsPhoto = "System Setting is marked as changed, a photo is required to show the new settings.";
        internal const string SNedapPhotoFirmwareUpdate = "Photos are required to show the firmware version, before and after, the update.";
        internal const string SNedapDeactivationCheck = "Missing deactivation answers.";
        internal const string SNedapSystemVerifiedPhoto = "Missing photo of system online verification.";
        internal const string SRFIDLanyardSecured = "Missing the number of units checked.";
        /// <summary>
        /// Unlike the others, this text names no missing item; it only says the report could not be
        /// marked ready.
        /// </summary>
        internal const string SMarkAsReady = "Unable to mark report as ready.";
        internal const string SJobDurationReverse = "Job start date is after job end date.";
        internal const string SInvalidEmail = "Invalid Email Entered.";
    }
}
