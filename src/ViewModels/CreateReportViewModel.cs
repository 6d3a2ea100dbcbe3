/*
 * Holds state for the report creation page: a new ReportData flagged with ReportAppCreated, a
 * cloud flag, the list of report types, the Cso number text and an asbestos value.
 */
using System.Text.Json.Serialization;

namespace telbevo.ViewModels;

public class CreateReportViewModel : BaseViewModel
{
	private const string TITLEVIEW_Title = "Create Cso Report";
	
	public ReportData ReportData { get; set; } = new ReportData { ReportAppCreated = true };
	public bool IsCloud { get; set; }
	
	private ReportTypeListViewModel[] _ReportTypes;
	public ReportTypeListViewModel[] ReportTypes
	{
		get => _ReportTypes;
		set => SetProperty(ref _ReportTypes, value);
	}

    private string _CsoNumber = string.Empty;
    public string CsoNumber
    {
        get => _CsoNumber;
        set => SetProperty(ref _CsoNumber, value);
    }

    [JsonIgnore]
    private int _IntAsbestosPresent;
    /// <summary>
    /// JsonIgnore on the property keeps this value out of System.Text.Json output and input.
    /// </summary>
    [JsonIgnore]
    public int IntAsbestosPresent
    {
        get => _IntAsbestosPresent;
        set => SetProperty(ref _IntAsbestosPresent, value);
    }

    public CreateReportViewModel()
    {
        TitleViewTitle = TITLEVIEW_Title;
        RequiresBackArrow = true;
    }
}
