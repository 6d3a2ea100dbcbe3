/*
 * Holds the form state for adding a calendar event and reacts to button taps from the page. The
 * constructor gives the title bar a Save check icon and a back arrow. Each command takes the
 * CommandButtonModel of a tapped button and stores its value on a property. It then asks the
 * validation service to show that button as selected inside its FlexLayout.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;
using telbevo.Data;
using telbevo.Models;
using telbevo.Services;

namespace telbevo.ViewModels;

public class CalendarAddEventViewModel : BaseViewModel
{
    private readonly IValidationService _validationService;

    private const string TITLEVIEW_Title = "Add Event";

    /// <summary>
    /// Read for each new view model, so new events default to the day the page opens.
    /// </summary>
    private static DateTime today => DateTime.Today;

    public CalendarAddEventViewModel(IValidationService validationService)
    {
        _validationService = validationService;

        TitleViewTitle = TITLEVIEW_Title;
        TitleViewIconVisible = true;
        TitleViewIconText = "Save";
        TitleViewIcon = Constants.ICON_Check;
        RequiresBackArrow = true;
    }

    private string _EventType = string.Empty;
    public string EventType
    {
        get => _EventType;
        set => SetProperty(ref _EventType, value);
    }

    private DateTime _StartDate = today;
    public DateTime StartDate
    {
        get => _StartDate;
        set => SetProperty(ref _StartDate, value);
    }

    private DateTime _EndDate = today;
    public DateTime EndDate
    {
        get => _EndDate;
        set => SetProperty(ref _EndDate, value);
    }

    private int _TimeOfDay;
    public int TimeOfDay
    {
        get => _TimeOfDay;
        set => SetProperty(ref _TimeOfDay, value);
    }

    private string _Note = string.Empty;
    public string Note
    {
        get => _Note;
        set => SetProperty(ref _Note, value);
    }

    internal ICommand TimeOfDayCommand => new Command<CommandButtonModel>(x =>
    {
        // Maps the tapped value to a number: AM gives 1, PM gives 2, and any other value,
        // including an unexpected one, gives 3.
        TimeOfDay = x.Value == EnumCalendarTimeOfDayStringOptions.AM ? 1 : (x.Value == EnumCalendarTimeOfDayStringOptions.PM ? 2 : 3);
        // The cast needs x.View to be a FlexLayout; any other view type throws
        // InvalidCastException before the visual is applied.
        _validationService.ApplyMultipleButtonsSelectedVisual((FlexLayout)x.View, x.Value);
    });

    internal ICommand CommandButtonType => new Command<CommandButtonModel>(x =>
    {
        // Stores the raw button value as it is, unlike TimeOfDay, which maps it to a number.
        EventType = x.Value;
        _validationService.ApplyMultipleButtonsSelectedVisual((FlexLayout)x.View, x.Value);
    });
}
