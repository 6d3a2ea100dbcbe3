/*
 * Holds the whole state of one report form: customer and job details, the event dates with their
 * separate picker parts, RMA and customer-details sections, media, report-specific extras, site
 * equipment and section visibility flags. Scalar fields are exposed through properties that call
 * the base class's SetProperty, while lists, picker option arrays and a few flags are plain
 * auto-properties that go through no setter logic. The constructor splits the start and end dates
 * into the date and time values used by the pickers; after that nothing in this class keeps the
 * two in step.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Microsoft.Maui.Storage;
using telbevo.Data;
using telbevo.Models;

namespace telbevo.ViewModels
{
    public class ReportData : BaseSimpleViewModel
    {
        #region properties
        private bool _ReportVerified;
        private string _ReportVerifiedText = string.Empty;
        private int _CsoNumber;
        private string _CustomerName = string.Empty;
        private string _CustomerLocation = string.Empty;
        private string _CustomerAddress = string.Empty;
        private string _CustomerEmail = string.Empty;
        private string _ScopeOfWorks = string.Empty;

        /// <summary>
        /// Fixed picker options; the initializer runs for each instance, so every report gets its
        /// own array.
        /// </summary>
        public PickerItemViewModel[] ScopeOfWorks_Items { get; set; } = new PickerItemViewModel[]
        {
            new PickerItemViewModel { Text = "Installation" },
            new PickerItemViewModel { Text = "Maintenance" },
            new PickerItemViewModel { Text = "Remedial" },
            new PickerItemViewModel { Text = "Survey" }
        };

        private string _EquipmentType = string.Empty;

        /// <summary>
        /// Eight equipment options, with "Other" last.
        /// </summary>
        public PickerItemViewModel[] EquipmentType_Items { get; set; } = new PickerItemViewModel[]
        {
            new PickerItemViewModel { Text = "EAS" },
            new PickerItemViewModel { Text = "RFID" },
            new PickerItemViewModel { Text = "Deactivation" },
            new PickerItemViewModel { Text = "In-Line" },
            new PickerItemViewModel { Text = "Nedap Customer Counting" },
            new PickerItemViewModel { Text = "Nedap iSense" }, 
            new PickerItemViewModel { Text = "Nedap OST" },
            new PickerItemViewModel { Text = "Other" }
        };

        /// <summary>
        /// A plain auto-property, so replacing the list does not go through SetProperty.
        /// </summary>
        public List<JobDetailsPerEquipmentTypeViewModel> JobDetails { get; set; } = new List<JobDetailsPerEquipmentTypeViewModel>();

        private string _Work_JobStatus = string.Empty;

        /// <summary>
        /// Six job status options.
        /// </summary>
        public PickerItemViewModel[] Work_JobStatus_Items { get; set; } = new PickerItemViewModel[]
        {
            new PickerItemViewModel { Text = "Complete" },
            new PickerItemViewModel { Text = "Open Parts Req'd" },
            new PickerItemViewModel { Text = "Beyond Repair" },
            new PickerItemViewModel { Text = "Environmental" },
            new PickerItemViewModel { Text = "Site Delay" },
            new PickerItemViewModel { Text = "Incomplete" }
        };

        /// <summary>
        /// Today's midnight, read for each new report, so a report created after midnight in a
        /// long-running session defaults to its own day.
        /// </summary>
        private static DateTime DateTimeNow => DateTime.Now.Date;

        /// <summary>
        /// Read from preferences once, when the report is constructed, and 0 when nothing is
        /// stored; later preference changes do not reach an existing report.
        /// </summary>
        public int EngineerId { get; set; } = Preferences.Get(Constants.PREF_EngineerId, 0);
        private int _HasVanStockBeenUsed;
        private string _EngineerComments = string.Empty;
        /// <summary>
        /// Start and end both begin at today's midnight, so a new report starts with a zero-length
        /// span.
        /// </summary>
        private DateTime _DateOfEventsStart = DateTimeNow;
        private DateTime _DateOfEventsEnd = DateTimeNow;
        /// <summary>
        /// Date and time picker parts of the event span, set from DateOfEventsStart and
        /// DateOfEventsEnd only in the constructor.
        /// </summary>
        private DateTime _PickerDateStart;
        private DateTime _PickerDateEnd;
        private TimeSpan _PickerTimeStart;
        private TimeSpan _PickerTimeEnd;
        /// <summary>
        /// Both reminder fields start hidden and empty and are changed only through their
        /// properties.
        /// </summary>
        private bool _JobDurationReminderVisible;
        private string _JobDurationReminderText = string.Empty;
        #endregion properties

        #region RMA/collections props.
        /// <summary>
        /// RMA section fields; RMA_Collections starts false.
        /// </summary>
        private bool _RMA_Collections;
        private string _RMA_CSOReferenceNo = string.Empty;
        private string _RMA_Equipment = string.Empty;
        private string _RMA_SerialNo = string.Empty;
        private int _RMA_EquipmentRemoved;
        private string _RMA_LocationInStore = string.Empty;
        private int _RMA_PinkLabelCompleted;
        #endregion RMA/collections props.

        #region Customer Details props.
        private string _CD_Name = string.Empty;
        private string _CD_Position = string.Empty;
        private string _CD_Phone = string.Empty;
        /// <summary>
        /// Defaults to today's midnight, like the event dates.
        /// </summary>
        private DateTime _CD_DateDate = DateTimeNow;
        private int _CD_HardCopyRequested;
        #endregion Customer Details props.

        #region Media List
        /// <summary>
        /// Plain list property; replacing it does not go through SetProperty.
        /// </summary>
        public List<MediaItemViewModel> MediaList { get; set; } = new List<MediaItemViewModel>();
        #endregion Media List

        #region Garderen additionals
        private string _Garderen_FormReason = string.Empty;
        #endregion Garderen additionals

        #region Prirodex additionals
        private string _Prirodex_HowRiskAssessmentComplete = string.Empty;
        private int _Prirodex_IsPDFEmailed;
        #endregion Prirodex additionals

        #region Brabera additionals
        /// <summary>
        /// Brabera_ListCount is a separate field and is not kept in step with this list's Count by
        /// this class.
        /// </summary>
        public List<BraberaModel> BraberaInspection { get; set; } = new List<BraberaModel>();
        private int _Brabera_ListCount;
        private int _Brabera_RxTxFault;
        #endregion Brabera additionals

        #region Asbestos
        public bool IsAsbestosPresent { get; set; } = false;
        #endregion Asbestos

        /// <summary>
        /// A plain int that defaults to 0.
        /// </summary>
        public int ReportType { get; set; } = 0;

        /// <summary>
        /// A fresh model for each report, so the property is never null after construction.
        /// </summary>
        public EngAppVanStockWithCsoIdsModel VanStockData { get; set; } = new EngAppVanStockWithCsoIdsModel();
        #region CSO AssetExtraViewModel list
        public List<SiteEquipmentViewModel> SiteEquipments { get; set; } = new List<SiteEquipmentViewModel>();
        /// <summary>
        /// Starts as the shared empty array, so new options have to be assigned as a new array.
        /// </summary>
        public SiteEquipmentOptionModel[] SiteEquipmentOptions { get; set; } = Array.Empty<SiteEquipmentOptionModel>();
        /// <summary>
        /// A plain auto-property, not routed through SetProperty.
        /// </summary>
        public bool RequestSiteEquipment { get; set; } = false;
        private int _SiteEquipmentChanged;
        #endregion CSO AssetExtraViewModel list

        #region Group visibility
        /// <summary>
        /// Every group starts visible except RMA, which starts hidden; RMA_Collections also starts
        /// false.
        /// </summary>
        private bool _GroupResolutionVisibility = true;
        private bool _GroupCustomerVisibility = true;
        private bool _GroupRmaVisibility;
        private bool _GroupMediaVisibility = true;
        private bool _GroupSiteEquipmentVisibility = true;
        #endregion Group visibility

        #region constructor
        /// <summary>
        /// Field initializers have already run, so both event dates hold today's midnight at this
        /// point.
        /// </summary>
        public ReportData()
        {
            // With a start at today's midnight, PickerDateStart gets that same date and
            // PickerTimeStart is 00:00:00; the end values are split the same way.
            PickerDateStart = DateOfEventsStart.Date;
            PickerTimeStart = DateOfEventsStart.TimeOfDay;
            PickerDateEnd = DateOfEventsEnd.Date;
            PickerTimeEnd = DateOfEventsEnd.TimeOfDay;
        }
        #endregion constructor

        #region Property Notified
        /// <summary>
        /// ReportVerified and ReportVerifiedText are independent fields, and setting one leaves the
        /// other unchanged.
        /// </summary>
        public bool ReportVerified
        {
            get => _ReportVerified;
            set => SetProperty(ref _ReportVerified, value);
        }
        public string ReportVerifiedText
        {
            get => _ReportVerifiedText;
            set => SetProperty(ref _ReportVerifiedText, value);
        }
        /// <summary>
        /// A plain auto-property, unlike the properties around it.
        /// </summary>
        public bool ReportAppCreated { get; set; }
        public int CsoNumber
        {
            get => _CsoNumber;
            set => SetProperty(ref _CsoNumber, value);
        }
        public string CustomerName
        {
            get => _CustomerName;
            set => SetProperty(ref _CustomerName, value);
        }
        public string CustomerLocation
        {
            get => _CustomerLocation;
            set => SetProperty(ref _CustomerLocation, value);
        }
        public string CustomerAddress
        {
            get => _CustomerAddress;
            set => SetProperty(ref _CustomerAddress, value);
        }
        public string CustomerEmail
        {
            get => _CustomerEmail;
            set => SetProperty(ref _CustomerEmail, value);
        }
        public string ScopeOfWorks
        {
            get => _ScopeOfWorks;
            set => SetProperty(ref _ScopeOfWorks, value);
        }
        public string EquipmentType
        {
            get => _EquipmentType;
            set => SetProperty(ref _EquipmentType, value);
        }
        public string Work_JobStatus
        {
            get => _Work_JobStatus;
            set => SetProperty(ref _Work_JobStatus, value);
        }
        public int HasVanStockBeenUsed
        {
            get => _HasVanStockBeenUsed;
            set => SetProperty(ref _HasVanStockBeenUsed, value);
        }
        public string EngineerComments
        {
            get => _EngineerComments;
            set => SetProperty(ref _EngineerComments, value);
        }
        /// <summary>
        /// Setting either event date leaves the picker date and time values untouched.
        /// </summary>
        public DateTime DateOfEventsStart
        {
            get => _DateOfEventsStart;
            set => SetProperty(ref _DateOfEventsStart, value);
        }
        public DateTime DateOfEventsEnd
        {
            get => _DateOfEventsEnd;
            set => SetProperty(ref _DateOfEventsEnd, value);
        }
        /// <summary>
        /// Picker values are stored separately, and nothing here writes them back into
        /// DateOfEventsStart or DateOfEventsEnd.
        /// </summary>
        public DateTime PickerDateStart
        {
            get => _PickerDateStart;
            set => SetProperty(ref _PickerDateStart, value);
        }
        public DateTime PickerDateEnd
        {
            get => _PickerDateEnd;
            set => SetProperty(ref _PickerDateEnd, value);
        }
        public TimeSpan PickerTimeStart
        {
            get => _PickerTimeStart;
            set => SetProperty(ref _PickerTimeStart, value);
        }
        public TimeSpan PickerTimeEnd
        {
            get => _PickerTimeEnd;
            set => SetProperty(ref _PickerTimeEnd, value);
        }
        public bool JobDurationReminderVisible
        {
            get => _JobDurationReminderVisible;
            set => SetProperty(ref _JobDurationReminderVisible, value);
        }
        public string JobDurationReminderText
        {
            get => _JobDurationReminderText;
            set => SetProperty(ref _JobDurationReminderText, value);
        }
        public bool RMA_Collections
        {
            get => _RMA_Collections;
            set => SetProperty(ref _RMA_Collections, value);
        }
        public string RMA_CSOReferenceNo
        {
            get => _RMA_CSOReferenceNo;
            set => SetProperty(ref _RMA_CSOReferenceNo, value);
        }
        public string RMA_Equipment
        {
            get => _RMA_Equipment;
            set => SetProperty(ref _RMA_Equipment, value);
        }
        public string RMA_SerialNo
        {
            get => _RMA_SerialNo;
            set => SetProperty(ref _RMA_SerialNo, value);
        }
        public int RMA_EquipmentRemoved
        {
            get => _RMA_EquipmentRemoved;
            set => SetProperty(ref _RMA_EquipmentRemoved, value);
        }
        public string RMA_LocationInStore
        {
            get => _RMA_LocationInStore;
            set => SetProperty(ref _RMA_LocationInStore, value);
        }
        public int RMA_PinkLabelCompleted
        {
            get => _RMA_PinkLabelCompleted;
            set => SetProperty(ref _RMA_PinkLabelCompleted, value);
        }
        public string CD_Name
        {
            get => _CD_Name;
            set => SetProperty(ref _CD_Name, value);
        }
        public string CD_Position
        {
            get => _CD_Position;
            set => SetProperty(ref _CD_Position, value);
        }
        public string CD_Phone
        {
            get => _CD_Phone;
            set => SetProperty(ref _CD_Phone, value);
        }
        /// <summary>
        /// Separate from the event dates even though it shares their default.
        /// </summary>
        public DateTime CD_DateDate
        {
            get => _CD_DateDate;
            set => SetProperty(ref _CD_DateDate, value);
        }
        public int CD_HardCopyRequested
        {
            get => _CD_HardCopyRequested;
            set => SetProperty(ref _CD_HardCopyRequested, value);
        }
        public string Garderen_FormReason
        {
            get => _Garderen_FormReason;
            set => SetProperty(ref _Garderen_FormReason, value);
        }
        public string Prirodex_HowRiskAssessmentComplete
        {
            get => _Prirodex_HowRiskAssessmentComplete;
            set => SetProperty(ref _Prirodex_HowRiskAssessmentComplete, value);
        }
        public int Prirodex_IsPDFEmailed
        {
            get => _Prirodex_IsPDFEmailed;
            set => SetProperty(ref _Prirodex_IsPDFEmailed, value);
        }
        public int Brabera_ListCount
        {
            get => _Brabera_ListCount;
            set => SetProperty(ref _Brabera_ListCount, value);
        }
        public int Brabera_RxTxFault
        {
            get => _Brabera_RxTxFault;
            set => SetProperty(ref _Brabera_RxTxFault, value);
        }
        /// <summary>
        /// Held as an int rather than a bool.
        /// </summary>
        public int SiteEquipmentChanged
        {
            get => _SiteEquipmentChanged;
            set => SetProperty(ref _SiteEquipmentChanged, value);
        }
        /// <summary>
        /// Section visibility flags; each starts at the value set on its backing field.
        /// </summary>
        public bool GroupResolutionVisibility
        {
            get => _GroupResolutionVisibility;
            set => SetProperty(ref _GroupResolutionVisibility, value);
        }
        public bool GroupCustomerVisibility
        {
            get => _GroupCustomerVisibility;
            set => SetProperty(ref _GroupCustomerVisibility, value);
        }
        public bool GroupRmaVisibility
        {
            get => _GroupRmaVisibility;
            set => SetProperty(ref _GroupRmaVisibility, value);
        }
        public bool GroupMediaVisibility
        {
            get => _GroupMediaVisibility;
            set => SetProperty(ref _GroupMediaVisibility, value);
        }
        public bool GroupSiteEquipmentVisibility
        {
            get => _GroupSiteEquipmentVisibility;
            set => SetProperty(ref _GroupSiteEquipmentVisibility, value);
        }
        #endregion Property Notified
    }
}
