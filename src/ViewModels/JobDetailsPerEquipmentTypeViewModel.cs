/*
 * Holds the job details entered for one equipment type in a report. Each field raises change
 * notifications through SetProperty, so the page updates as values change. The int fields start at
 * 0 and the string fields start empty. SystemConfiguration_Items and Works_FaultReported_Items
 * supply fixed option lists, and the chosen text goes into SystemConfiguration and
 * Works_FaultReported. SectionVisible starts true, so the section shows until code hides it.
 */
using telbevo.Models;

namespace telbevo.ViewModels;

public class JobDetailsPerEquipmentTypeViewModel : BaseSimpleViewModel
{
    public string _EquipmentType = string.Empty;
    /// <summary>
    /// Declared with new. If the base class has a member of this name, code holding a
    /// BaseSimpleViewModel reference reaches that member, not this property.
    /// </summary>
    public new string EquipmentType
    {
        get => _EquipmentType;
        set => SetProperty(ref _EquipmentType, value);
    }

    private bool _SectionVisible = true;
    public bool SectionVisible
    {
        get => _SectionVisible;
        set => SetProperty(ref _SectionVisible, value);
    }

    private string _EquipmentMakeAndModel = string.Empty;
    public string EquipmentMakeAndModel
    {
        get => _EquipmentMakeAndModel;
        set => SetProperty(ref _EquipmentMakeAndModel, value);
    }

    /// <summary>
    /// Fixed choices for the system configuration picker. Each instance builds its own array and
    /// items, so marking one Selected does not affect another instance.
    /// </summary>
    public PickerItemViewModel[] SystemConfiguration_Items { get; set; } =
    [
        new PickerItemViewModel { Text = "EAS Antenna" },
        new PickerItemViewModel { Text = "EAS Underfloor" },
        new PickerItemViewModel { Text = "RFID Underfloor" },
        new PickerItemViewModel { Text = "RFID Overhead" },
        new PickerItemViewModel { Text = "RFID Gate" },
        new PickerItemViewModel { Text = "Other" },
    ];

    private string _SystemConfiguration = string.Empty;
    public string SystemConfiguration
    {
        get => _SystemConfiguration;
        set => SetProperty(ref _SystemConfiguration, value);
    }

    private string _LocationOfEquipment = string.Empty;
    public string LocationOfEquipment
    {
        get => _LocationOfEquipment;
        set => SetProperty(ref _LocationOfEquipment, value);
    }

    private string _NedapSystemId = string.Empty;
    public string NedapSystemId
    {
        get => _NedapSystemId;
        set => SetProperty(ref _NedapSystemId, value);
    }

    private string _SystemNetworkSettings = string.Empty;
    public string SystemNetworkSettings
    {
        get => _SystemNetworkSettings;
        set => SetProperty(ref _SystemNetworkSettings, value);
    }

    /// <summary>
    /// Stored as an int rather than a bool, like the similar fields below, so it can carry more
    /// than two values; it starts at 0.
    /// </summary>
    private int _HasSettingsBeenChanged;
    public int HasSettingsBeenChanged
    {
        get => _HasSettingsBeenChanged;
        set => SetProperty(ref _HasSettingsBeenChanged, value);
    }

    private int _NedapHasFirmwareBeenUpdated;
    public int NedapHasFirmwareBeenUpdated
    {
        get => _NedapHasFirmwareBeenUpdated;
        set => SetProperty(ref _NedapHasFirmwareBeenUpdated, value);
    }

    private int _DeactivationInstalled;
    public int DeactivationInstalled
    {
        get => _DeactivationInstalled;
        set => SetProperty(ref _DeactivationInstalled, value);
    }

    private int _DeactivationTestedWorking;
    public int DeactivationTestedWorking
    {
        get => _DeactivationTestedWorking;
        set => SetProperty(ref _DeactivationTestedWorking, value);
    }

    /// <summary>
    /// Kept as text rather than a number, so whatever is typed is stored without any parse step.
    /// </summary>
    private string _NumberOfTills = string.Empty;
    public string NumberOfTills
    {
        get => _NumberOfTills;
        set => SetProperty(ref _NumberOfTills, value);
    }

    private int _SystemTested;
    public int SystemTested
    {
        get => _SystemTested;
        set => SetProperty(ref _SystemTested, value);
    }

    private int _SystemOnline;
    public int SystemOnline
    {
        get => _SystemOnline;
        set => SetProperty(ref _SystemOnline, value);
    }

    private int _SystemVerified;
    public int SystemVerified
    {
        get => _SystemVerified;
        set => SetProperty(ref _SystemVerified, value);
    }

    private int _SystemVerifiedByStoreRep;
    public int SystemVerifiedByStoreRep
    {
        get => _SystemVerifiedByStoreRep;
        set => SetProperty(ref _SystemVerifiedByStoreRep, value);
    }

    private int _HasNewNCFCompleted;
    public int HasNewNCFCompleted
    {
        get => _HasNewNCFCompleted;
        set => SetProperty(ref _HasNewNCFCompleted, value);
    }

    /// <summary>
    /// Options for the fault reported picker, built fresh for each instance, with Other as the last
    /// entry.
    /// </summary>
    public PickerItemViewModel[] Works_FaultReported_Items { get; set; } =
    [
        new PickerItemViewModel{ Text = "NAL" },
        new PickerItemViewModel{ Text = "FAL" },
        new PickerItemViewModel{ Text = "Out of Order" },
        new PickerItemViewModel{ Text = "Damage" },
        new PickerItemViewModel{ Text = "Other" },
    ];

    private string _Works_FaultReported = string.Empty;
    public string Works_FaultReported
    {
        get => _Works_FaultReported;
        set => SetProperty(ref _Works_FaultReported, value);
    }

    private int _RFID_HaveOverheadReaders;
    public int RFID_HaveOverheadReaders
    {
        get => _RFID_HaveOverheadReaders;
        set => SetProperty(ref _RFID_HaveOverheadReaders, value);
    }

    /// <summary>
    /// Also held as text, like NumberOfTills, so no parse step runs on entry.
    /// </summary>
    private string _RFID_NumberLanyardSecured = string.Empty;
    public string RFID_NumberLanyardSecured
    {
        get => _RFID_NumberLanyardSecured;
        set => SetProperty(ref _RFID_NumberLanyardSecured, value);
    }
}
