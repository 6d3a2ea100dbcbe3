/*
 * Holds the app's shared literals: API address parts, Yes/No answer codes, UI and validation
 * texts, style class lists, preference keys and icon glyphs for the FontIcons font. The base URL
 * is a property, so TELBEVO_API_URL is read again on every access, and an unset or empty value
 * falls back to the built-in address. Everything else is a compile-time constant or a static
 * readonly array.
 */
namespace telbevo.Data;

internal static class Constants
{
    /// <summary>
    /// Base address for the API. The CN value goes with this host. The TELBEVO_API_URL setting,
    /// when given, points the app at another server.
    /// </summary>
    internal static string HTTPCLIENT_Base_Url                  => Environment.GetEnvironmentVariable("TELBEVO_API_URL") is { Length: > 0 } url ? url : "https://reports.example/api/";
    internal const string HTTPCLIENT_CN                         = "CN=reports.example";
    /// <summary>
    /// Relative segment with no leading slash and a trailing slash, matching the default base,
    /// which ends in a slash, so joining them gives one path ending in api/CsoReport/.
    /// </summary>
    internal const string ApiCsoReport                          = "CsoReport/";
    /// <summary>
    /// Filename marker for Brabera photos.
    /// </summary>
    internal const string FormatPhotoBrabera                     = "_photowickes_";
    /// <summary>
    /// The extensions include the leading dot, so they append straight onto a file name without
    /// one.
    /// </summary>
    internal const string StringExtJPG                          = ".jpg";
    internal const string StringExtPNG                          = ".png";

    /// <summary>
    /// Answer codes stored as ints: No is 10 and Yes is 11. The Yes/No converters compare both the
    /// bound value and the button parameter with these. An answer left at the int default of 0
    /// matches neither, so its buttons get a Transparent background and no icon prefix.
    /// </summary>
    internal const int BtnIntNo                                 = 10;
    internal const string BtnTextNo                             = "No";
    internal const int BtnIntYes                                = 11;
    internal const string BtnTextYes                            = "Yes";

    internal const string STATUS_Loading                        = "Loading...";
    internal const string STATUS_Submitting                     = "Submitting...";
    /// <summary>
    /// Same text as string.Empty, but declared const, so it can go where only constants are
    /// allowed: attribute arguments, switch labels and default parameter values.
    /// </summary>
    internal const string STRING_Empty                          = "";
    internal const string STRING_Customer                       = "Customer";
    internal const string STRING_Engineer                       = "Engineer";
    internal const string STRING_Signature                      = "Signature";
    internal const string STRING_Other                          = "Other";
    internal const string STRING_Ok                             = "Ok";
    internal const string STRING_Error                          = "Error";
    internal const string STRING_Remove                         = "Remove";
    internal const string STRING_Change                         = "Change";
    internal const string STRING_Cancel                         = "Cancel";
    internal const string STRING_Save                           = "Save";
    internal const string STRING_Success                        = "Success";
    internal const string STRING_Info                           = "Info";
    /// <summary>
    /// The text names the [Reconnect] action, which matches STRING_Reconnect, so renaming that
    /// label means editing this sentence too.
    /// </summary>
    internal const string STRING_SessionExpired                 = "Your session has expired, to regain server connectivity tap [Reconnect]";
    internal const string STRING_Reconnect                      = "Reconnect";
    internal const string STRING_Later                          = "Sign out later";
    /// <summary>
    /// Ends with a space so a name can follow directly. For example, STRING_RequestOther +
    /// STRING_SiteEquipment gives "Enter other Site Equipment".
    /// </summary>
    internal const string STRING_RequestOther                   = "Enter other ";
    internal const string STRING_ReportApproved                 = "Service report has been reviewed & approved";
    internal const string STRING_Del                            = "Del";
    /// <summary>
    /// A single private-use glyph that renders correctly only in the FontIcons font; the icon
    /// converter appends a space to it before use.
    /// </summary>
    internal const string STRING_DelIcon                        = "\ue90c";
    internal const string STRING_Installation                   = "Installation";
    internal const string STRING_Nedap                          = "Nedap";
    internal const string STRING_NedapCustomerCounting          = "Nedap Customer Counting";
    internal const string STRING_NedapISense                    = "Nedap iSense";
    internal const string STRING_NedapOst                       = "Nedap OST";
    internal const string STRING_EAS                            = "EAS";
    internal const string STRING_RFID                           = "RFID";
    internal const string STRING_SiteEquipment                  = "Site Equipment";
    internal const string STRING_ValidationError                = "Validation Error";
    internal const string STRING_Confirm                        = "Confirm";
    internal const string STRING_LeaveWithoutSaving             = "Leave without saving changes?";
    internal const string STRING_ConfirmRemove                  = "Permanently remove this item?";
    internal const string STRING_Leave                          = "Leave";
    internal const string STRING_ApplicationJson                = "application/json";
    internal const string STRING_MakeASelection                 = "Make a selection...";
    internal const string STRING_PdfVersion                     = "PDF Version";
    internal const string STRING_KitDeinstallation               = "Kit Deinstallation";
    internal const string STRING_KitRemoval                     = "Kit Removal";
    internal const string STRING_KitDelivery                    = "Kit Delivery";

    /// <summary>
    /// Style class lists. Each array is one shared instance, so changing an element changes it for
    /// every user. Two-entry arrays apply a base class plus a modifier, e.g. CLASS_TitleViewDel
    /// applies TitleView and TitleViewDel.
    /// </summary>
    internal static readonly string[] CLASS_Default             = ["Default"];
    internal static readonly string[] CLASS_DefaultSpacing      = ["Default", "DefaultSpacing"];
    internal static readonly string[] CLASS_Section             = ["Section"];
    internal static readonly string[] CLASS_PageTemplate        = ["PageTemplate"];
    internal static readonly string[] CLASS_Menu                = ["Menu"];
    internal static readonly string[] CLASS_MenuIcon            = ["MenuIcon"];
    internal static readonly string[] CLASS_StatusView          = ["StatusView"];
    internal static readonly string[] CLASS_TitleView            = ["TitleView"];
    internal static readonly string[] CLASS_TitleViewDel        = ["TitleView", "TitleViewDel"];
    /// <summary>
    /// The base class here is TitleViewMenu, not TitleView, unlike CLASS_TitleViewDel.
    /// </summary>
    internal static readonly string[] CLASS_TitleViewBack        = ["TitleViewMenu", "TitleViewBack"];
    internal static readonly string[] CLASS_TitleViewMenu        = ["TitleViewMenu"];
    internal static readonly string[] CLASS_ActionButton        = ["ActionButton"];
    internal static readonly string[] CLASS_ActionButtonDel    = ["ActionButton", "ActionButtonDel"];
    internal static readonly string[] CLASS_ActionButtonIcon    = ["ActionButtonIcon"];
    internal static readonly string[] CLASS_ActionButtonText    = ["ActionButtonText"];
    /// <summary>
    /// The class string is PickerText, not PickerItem; styles must target the string value, not the
    /// constant's name.
    /// </summary>
    internal static readonly string[] CLASS_PickerItem          = ["PickerText"];
    internal static readonly string[] CLASS_OtherPicker         = ["OtherPicker"];
    internal static readonly string[] CLASS_MainPage            = ["MainPage"];
    internal static readonly string[] CLASS_MainPageCsoIcon     = ["MainPageCsoIcon"];
    internal static readonly string[] CLASS_MainPageCsoDate     = ["MainPageCsoDate"];
    internal static readonly string[] CLASS_MainPageCsoNote     = ["MainPageCsoNote"];

    /// <summary>
    /// 12 hours × 60 minutes = 720.
    /// </summary>
    internal const int TwelveHoursInMinutes                     = 720;
    /// <summary>
    /// Equals the length of ARRAY_Empty, "[]", so an array written as text that is no longer than
    /// this holds no items.
    /// </summary>
    internal const int ARRAY_AsStringMinLength                  = 2;
    internal const string ARRAY_Empty                           = "[]";
    /// <summary>
    /// Custom .NET pattern: two-digit day, then month, then four-digit year, then 24-hour hours and
    /// minutes. The '/' is replaced by the culture's date separator unless the invariant culture is
    /// used.
    /// </summary>
    internal const string FORMAT_DateTimeEntry                  = "dd/MM/yyyy HH:mm";
    /// <summary>
    /// Font family alias that every ICON_ and FONT_ICON_ glyph string needs in order to render.
    /// </summary>
    internal const string FONT_FontIcons                        = "FontIcons";

    /// <summary>
    /// User-facing texts for failed checks. VALIDATION_SRegularFailed and VALIDATION_SRmaSection
    /// point the user to items marked in red.
    /// </summary>
    internal const string VALIDATION_SGarderenForm                  = "A photo of the Garderen Maintenance Form is Required, if it can not be added to this report, indicate a reason.";
    internal const string VALIDATION_SRmaLocation               = "Missing RMA's Location in-Store";
    internal const string VALIDATION_SRmaSection                = "Missing RMA / Collections Requirements, please see item marked in red.";
    internal const string VALIDATION_SPrirodexRequirements        = "Missing Prirodex Requirements";
    internal const string VALIDATION_SBraberaTillInspection      = "Till inspection missing, please test all till's scanner guns.";
    internal const string VALIDATION_SBraberaTillPhotoMissing    = "Missing photo of scanner gun that failed deactivation test.";
    internal const string VALIDATION_SBraberaRxTxFault           = "Missing photo of affected board.";
    internal const string VALIDATION_SRegularFailed             = "Some items are missing, please see items marked in red.";
    internal const string VALIDATION_SPhotoSystemSettingsPhoto  = "System Setting is marked as changed, a photo is required to show the new settings.";
    internal const string VALIDATION_SNedapPhotoFirmwareUpdate  = "Photos are required to show the firmware version, before and after, the update.";
    internal const string VALIDATION_SNedapDeactivationCheck    = "Missing deactivation answers.";
    internal const string VALIDATION_SNedapSystemVerifiedPhoto  = "Missing photo of system online verification.";
    internal const string VALIDATION_SRFIDLanyardSecured        = "Missing the number of units checked.";
    internal const string VALIDATION_SMarkAsReady               = "Unable to mark report as ready.";
    /// <summary>
    /// Both this and VALIDATION_SDatesReversed describe a start that falls after an end, worded
    /// differently.
    /// </summary>
    internal const string VALIDATION_SJobDurationReverse        = "Job start date is after job end date.";
    internal const string VALIDATION_SInvalidEmail              = "Invalid Email Entered";
    internal const string VALIDATION_SPhotoLimitReached         = "Maximum number of media items reached.";
    internal const string VALIDATION_SDatesReversed             = "End date can not be before Start date";

    /// <summary>
    /// Plain ints with no unit stated; the add delay of 400 is twice the remove delay of 200.
    /// </summary>
    internal const int CONTENT_AddDelay                         = 400;
    internal const int CONTENT_RemoveDelay                      = 200;

    /// <summary>
    /// Preference keys are opaque strings, and stored values are found by the key text. Renaming a
    /// constant changes nothing, but changing its string loses whatever was saved under the old
    /// string. All the keys here are distinct, so a new key must not reuse an existing string.
    /// </summary>
    internal const string PREF_EngineerId                       = "pref2";
    internal const string PREF_Jwt                              = "pref4";
    internal const string PREF_AppVersion                       = "pref5";
    internal const string PREF_StorageAccess                    = "pref6";
    internal const string PREF_LastRefreshToken                 = "pref7";
    internal const string PREF_Email                            = "pref8";
    internal const string PREF_Name                             = "pref9";
    internal const string PREF_PushNotifications                = "pref10";
    internal const string PREF_PushToken                        = "pref11";
    internal const string PREF_PushTokenNeedsUploading          = "pref12";
    internal const string PREF_VanStockSetup                    = "pref14";
    internal const string PREF_ScrollViewScrollPositionY        = "pref17";
    internal const string PREF_PermissionAndroidReadImages      = "pref18";
    internal const string PREF_PermissionAndroidReadVideos      = "pref19";

    /// <summary>
    /// ERROR_SaveWorkTryAgain starts with a space so it can follow another error. For example,
    /// ERROR_Connection + ERROR_SaveWorkTryAgain reads "Unable to connect to server. Save your
    /// work, and try again."
    /// </summary>
    internal const string ERROR_ConvertingModelToParameters     = "Can't create parameters.";
    internal const string ERROR_SaveWorkTryAgain                = " Save your work, and try again.";
    internal const string ERROR_PageFailedParameters            = "Page was not loaded properly.";
    internal const string ERROR_Connection                      = "Unable to connect to server.";
    internal const string ERROR_NotFound                        = "Item not found.";

    internal const string PARAMKEY_Model                        = "model";

    /// <summary>
    /// Each glyph string is one private-use character and is drawn only with the FontIcons font.
    /// </summary>
    internal const string ICON_Check                            = "\ue914";
    internal const string ICON_Add                              = "\ue90a";
    internal const string ICON_Edit                             = "\ue92d";
    internal const string FONT_ICON_Image                       = "\ue90f";
    internal const string FONT_ICON_Media                       = "\ue91a";
    internal const string FONT_ICON_Asbestos                    = "\ue918";
    internal const string FONT_ICON_Chip                        = "\ue91f";
    internal const string FONT_ICON_Video                       = "\ue911";

    internal const string PUSH_NavigationID                     = "NavigationID";
    internal const string PUSH_ChannelID                        = "cso";

    /// <summary>
    /// Storage permission texts: a dialog title, the request explanation, and the message for when
    /// storage can't be used.
    /// </summary>
    internal const string PERMISSION_StorageTitle               = "Storage Access";
    internal const string PERMISSION_StorageText                = "Requesting access to the local storage for reading signatures, photos, videos and reports.";
    internal const string PERMISSION_StorageFailedFailed        = "Unable to use storage, app won't work, apply storage read permission manually in Settings and try again.";
}
