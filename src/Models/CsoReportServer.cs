/*
 * Shapes a full report for the server. CsoReportServer carries the customer, dates, RMA_ and CD_
 * fields and flags. It also has nested lists: one JobDetailsPerEquipmentTypeModelServer per
 * equipment entry, BraberaModel till results, media file references and site equipment view
 * models. Van stock comes as an EngAppVanStockWithCsoIdsModel. Lists and nested objects start as
 * new empty instances, so they are null only if null is assigned.
 */
using telbevo.ViewModels;

namespace telbevo.Models;

public class CsoReportServer
{
    /// <summary>
    /// Version text of the app that built the report, carried on the report itself.
    /// </summary>
    public string               AppVersion                  {   get; set;               } = string.Empty;
    public string               CustomerName                {   get; set;               } = string.Empty;
    public string               CustomerLocation            {   get; set;               } = string.Empty;
    public string               CustomerAddress             {   get; set;               } = string.Empty;
    public string               CustomerEmail               {   get; set;               } = string.Empty;
    public int                  CsoNumber                   {   get; set;               }
    public bool                 IsAsbestosPresent           {   get; set;               }
    public int                  ReportType                  {   get; set;               }
    public DateTime             DateOfEventsStart           {   get; set;               }
    public DateTime             DateOfEventsEnd             {   get; set;               }
    public int                  EngineerId                  {   get; set;               }
    public string               ScopeOfWorks                {   get; set;               } = string.Empty;
    public string               EquipmentType               {   get; set;               } = string.Empty;
    public bool                 RMA_Collections             {   get; set;               }
    public bool                 RMA_EquipmentRemoved        {   get; set;               }
    public bool                 RMA_PinkLabelCompleted      {   get; set;               }
    public string               RMA_CSOReferenceNo          {   get; set;               } = string.Empty;
    public string               RMA_Equipment               {   get; set;               } = string.Empty;
    public string               RMA_SerialNo                {   get; set;               } = string.Empty;
    public string               RMA_LocationInStore         {   get; set;               } = string.Empty;
    /// <summary>
    /// Per-equipment details that stand in for the single EquipmentMakeAndModel,
    /// SystemConfiguration and fault fields that CsoReportDownload keeps flat.
    /// </summary>
    public List<JobDetailsPerEquipmentTypeModelServer>   JobDetails                  {   get; set;               } = new();
    /// <summary>
    /// A plain flag set apart from the CD_ fields; nothing in this class updates it when other
    /// properties change.
    /// </summary>
    public bool                 ReportAmendedAfterCustSign  {   get; set;               }
    public string               Work_JobStatus              {   get; set;               } = string.Empty;
    public string               EngineerComments            {   get; set;               } = string.Empty;
    public bool                 ReportAppCreated            {   get; set;               }
    /// <summary>
    /// Has no initializer, so it stays DateTime.MinValue until set.
    /// </summary>
    public DateTime             CD_DateDate                 {   get; set;               }
    public string               CD_Name                     {   get; set;               } = string.Empty;
    public bool                 CD_HardCopyRequested        {   get; set;               }
    public string               CD_Position                 {   get; set;               } = string.Empty;
    public string               CD_Phone                    {   get; set;               } = string.Empty;
    /// <summary>
    /// Prirodex fields record whether a PDF form was used and whether it was emailed. The Prirodex
    /// requirements validation message covers these fields.
    /// </summary>
    public bool                 Prirodex_IsPDFForm            {   get; set;               }
    public bool                 Prirodex_IsPDFEmailed         {   get; set;               }
    /// <summary>
    /// Reason given when the Garderen maintenance form photo cannot be added; validation asks for
    /// either the photo or this reason.
    /// </summary>
    public string               Garderen_FormReason             {   get; set;               } = string.Empty;
    /// <summary>
    /// One BraberaModel per till. VALIDATION_SBraberaTillInspection asks that every till's scanner
    /// gun be tested, and VALIDATION_SBraberaTillPhotoMissing asks for a photo of any gun that
    /// failed.
    /// </summary>
    public List<BraberaModel>    BraberaInspection            {   get; set;               } = new();
    public EngAppVanStockWithCsoIdsModel
                                VanStockData                {   get; set;               } = new();
    public bool                 Brabera_RxTxFault            {   get; set;               }
    /// <summary>
    /// Holds only file names and type and index tags; the media bytes are not part of this object.
    /// </summary>
    public List<MediaItemModelServer>
                                MediaItems                  {   get; set;               } = new();
    /// <summary>
    /// Holds SiteEquipmentViewModel instances directly, whereas the other lists hold plain model
    /// types.
    /// </summary>
    public List<SiteEquipmentViewModel>
                                SiteEquipments              {   get; set;               } = new();
}

/// <summary>
/// One equipment entry of a report. Strings default to empty and bools to false, so an entry built
/// with new() has every check false.
/// </summary>
public class JobDetailsPerEquipmentTypeModelServer
{
    public string       EquipmentType                       {   get; set;   } = string.Empty;
    public string       EquipmentMakeAndModel               {   get; set;   } = string.Empty;
    public string       SystemConfiguration                 {   get; set;   } = string.Empty;
    public string       SystemConfiguration_Other           {   get; set;   } = string.Empty;
    public string       LocationOfEquipment                 {   get; set;   } = string.Empty;
    /// <summary>
    /// According to its text, VALIDATION_SPhotoSystemSettingsPhoto requires a photo when this flag
    /// marks the settings as changed.
    /// </summary>
    public bool         HasSettingsBeenChanged              {   get; set;   }
    public string       NedapSystemId                       {   get; set;   } = string.Empty;
    public string       SystemNetworkSettings               {   get; set;   } = string.Empty;
    /// <summary>
    /// VALIDATION_SNedapPhotoFirmwareUpdate asks for firmware photos from before and after the
    /// update.
    /// </summary>
    public bool         NedapHasFirmwareBeenUpdated         {   get; set;   }
    public bool         DeactivationInstalled               {   get; set;   }
    public bool         DeactivationTestedWorking           {   get; set;   }
    public bool         SystemTested                        {   get; set;   }
    /// <summary>
    /// Kept as a string, so any number in it is neither parsed nor checked here.
    /// </summary>
    public string       NumberOfTills                       {   get; set;   } = string.Empty;
    public bool         SystemOnline                        {   get; set;   }
    public bool         SystemVerified                      {   get; set;   }
    public bool         SystemVerifiedByStoreRep            {   get; set;   }
    public bool         HasNewNCFCompleted                  {   get; set;   }
    public string       Works_FaultReported                 {   get; set;   } = string.Empty;
    public string       Works_FaultReported_Other           {   get; set;   } = string.Empty;
    public bool         RFID_HaveOverheadReaders            {   get; set;   }
    /// <summary>
    /// A count stored as a string; VALIDATION_SRFIDLanyardSecured reports it as missing "the number
    /// of units checked".
    /// </summary>
    public string       RFID_NumberLanyardSecured           {   get; set;   } = string.Empty;
}

public class MediaItemModelServer
{
    /// <summary>
    /// An enum here, while RegularValidationModel.ReportMediaType and PhotoGalleryModel.MediaType
    /// are plain ints, so moving between them needs a cast.
    /// </summary>
    public ReportMediaType
                MediaType       {   get; set;   }
    /// <summary>
    /// An int with no range check here; PhotoGalleryModel uses -1 in its MediaIndex to mean no job.
    /// </summary>
    public int  JobDetailsIndex {   get; set;   }
    public string
                Filename        {   get; set;   } = string.Empty;
}
