/*
 * Builds a form for adding a holiday or a note to the engineer's calendar and posts it to the
 * server. BuildContentAsync lays out the event type choice, a note entry, a date range and
 * time-of-day buttons, all bound to the view model, and then keeps the validation list the element
 * service holds. When the title icon is tapped and those validations pass,
 * ExecuteTitleIconTappedAsync expands the date range into one posting per day and sends it to the
 * holiday or the note endpoint. The page goes back only when the post succeeds; otherwise it stays
 * with the entries and shows the error.
 */
using CommunityToolkit.Maui.Converters;
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Models;
using telbevo.Services;
using telbevo.ViewModels;

namespace telbevo.Views;

public class CalendarAddEventPage : BasePage<CalendarAddEventViewModel>
{
    #region Constant Strings
    /// <summary>
    /// Index 0 is the holiday label and index 1 the note label; the posting branch compares
    /// EventType with index 0 and the visibility binding with index 1, so reordering these swaps
    /// the behaviour.
    /// </summary>
    static readonly string[] BUTTONS_Type = [ "Holiday", "Note" ];

    const string QUESTION_EventType                     = "Select a calendar event to add";
    const string QUESTION_DateHeader                    = "Event Date";
    const string QUESTION_StartDate                     = "Start date";
    const string QUESTION_EndDate                       = "End date";
    const string QUESTION_TimeOfDay                     = "Time of day";
    const string QUESTION_Note                          = "Note";
    
    const string REMINDER_OneDate                       = "To add for only one day, use the same Start and End date.\nEvents are visible to Brightwell.";

    const string ERROR_NotSaved                         = "Couldn't save to the calendar, check network connection";
    const string API_UpdateHolidays                     = "UpdateEngHolidays/";
    const string API_UpdateNotes                        = "UpdateCalendarNotes/";
    #endregion

    #region Private fields
    readonly ICalendarService _calendarService;
    readonly IElementService _elementService;
    readonly IValidationService _validationService;

    /// <summary>
    /// Starts empty and is replaced at the end of BuildContentAsync with the element service's
    /// list, so it is checked on submit only after the page has been built.
    /// </summary>
    RegularValidationCalendarAddEventModel ValidationList = new();
    #endregion

    //Constructor
    public CalendarAddEventPage(ICalendarService calendarService, IElementService elementService, IThemeService themeService, IValidationService validationService) : base(themeService)
    {
        _calendarService = calendarService;
        _elementService = elementService;
        _validationService = validationService;

        // Set before BuildContentAsync runs, so the element service is on the calendar add event
        // list that the build clears and later hands to ValidationList.
        _elementService.ValidationListType = EnumValidationListTypes.CalendarAddEvent;
    }
    
    protected override async Task BuildContentAsync()
    {
        // Clearing first means the list taken at the end of the build holds only what this build
        // registered, not entries left from an earlier build.
        _elementService.ValidationListCalendarAddEvent.Validations.Clear();

        var ReminderLabel = _elementService.CreateReminderLabel(REMINDER_OneDate);
        var EventTypeButtons = _elementService.CreateMultipleButtonTextQuestion(QUESTION_EventType, BUTTONS_Type, ViewModel.CommandButtonType, -1, true);
        var NoteBorder = _elementService.CreateQuestionEntry(QUESTION_Note, QUESTION_Note, true, null, "add short note");
        // The note entry shows only while EventType equals "Note"; with Holiday or nothing
        // selected it is hidden.
        NoteBorder.SetBinding(VisualElement.IsVisibleProperty, CreateNoteVisibilityBinding());
        var DateBorder = _elementService.CreateDatePickerRange(QUESTION_DateHeader, QUESTION_StartDate, QUESTION_EndDate, nameof(ViewModel.StartDate), nameof(ViewModel.EndDate));
        string[] TimeOfDays = [ EnumCalendarTimeOfDayStringOptions.AM, EnumCalendarTimeOfDayStringOptions.PM, EnumCalendarTimeOfDayStringOptions.AllDay ];
        var TimeOfDayButtons = _elementService.CreateMultipleButtonTextQuestion(QUESTION_TimeOfDay, TimeOfDays, ViewModel.TimeOfDayCommand, -1, true);

        // Uses the same rule as the note entry, so the time of day is asked only for notes.
        TimeOfDayButtons.SetBinding(VisualElement.IsVisibleProperty, CreateNoteVisibilityBinding());


        ScrollView scrollView = new()
        {
            StyleClass = Constants.CLASS_Default,
            Content    = new VerticalStackLayout()
            {
                StyleClass = Constants.CLASS_Section,
                Children =
                {
                    ReminderLabel,
                    EventTypeButtons,
                    NoteBorder,
                    DateBorder,
                    TimeOfDayButtons
                }
            },
            BindingContext = ViewModel
        };

        await AddContentAsync(scrollView);
        await UpdateStatusPopupForDismisalAsync("");
        ValidationList = _elementService.ValidationListCalendarAddEvent;
    }

    protected override async Task ExecuteTitleIconTappedAsync()
    {
        if (!BusyHelper.IsBusy())
        {            
            if (_validationService.CheckRegularValidation(ValidationList.Validations, ViewModel))
            {
                await ShowStatusAsync("Submitting...");

                // Both posts run off the UI thread. Navigation back only happens once the server
                // took the change; otherwise the page stays, with the entries, to try again.
                bool posted = await Task.Run(async () =>
                {
                    // Only an exact match with "Holiday" takes this branch; any other EventType
                    // value is posted as a note.
                    if (ViewModel.EventType == BUTTONS_Type[0]) //Holiday 
                    {
                        var NewPostingArray = CreateNewArrayOfHolidays(ViewModel.StartDate, ViewModel.EndDate);
                        return await _calendarService.PostToServerForUpdateOrRemoveAsync(NewPostingArray, API_UpdateHolidays);
                    }
                    else //Note
                    {
                        var NewPostingArray = CreateNewArrayOfNotes(ViewModel.StartDate, ViewModel.EndDate, ViewModel.Note, ViewModel.TimeOfDay);
                        return await _calendarService.PostToServerForUpdateOrRemoveAsync(NewPostingArray, API_UpdateNotes);
                    }
                });
                // On success the busy state is not released here before navigating back; both
                // failure paths release it so the user can try again.
                if (posted)
                {
                    // ".." returns to the previous page in the Shell stack, passing the view model
                    // along through CreateNavParameters.
                    await Shell.Current.GoToAsync("..", CreateNavParameters(ViewModel, "CalendarAddEventPage"));
                }
                else
                {
                    await UpdateStatusPopupForDismisalAsync(ERROR_NotSaved);
                    BusyHelper.IsNotBusyNow();
                }
            }
            else 
            {
                BusyHelper.IsNotBusyNow();
            }
        }   
    }

    private static Binding CreateNoteVisibilityBinding()
    {
        return new Binding(
            path: "EventType",
            mode: BindingMode.Default,
            converter: new IsEqualConverter(),
            converterParameter: BUTTONS_Type[1]
        );
    }

    /// <summary>
    /// Builds one holiday posting per calendar day from startDate to endDate inclusive, all for the
    /// engineer id stored in preferences, sorted by date ascending; for example 3 to 5 March gives
    /// three postings, and an end date before the start gives an empty array.
    /// </summary>
    private static CalendarHolidaysServerPostModel[] CreateNewArrayOfHolidays(DateTime startDate, DateTime endDate)
    {
        List<CalendarHolidaysServerPostModel> NewPostingList = [];
        // Falls back to 0 when no engineer id is stored.
        int UserId = Preferences.Get(Constants.PREF_EngineerId, 0);
        
        foreach (DateTime day in EachDay(startDate, endDate))
        {
            NewPostingList.Add(new CalendarHolidaysServerPostModel {  EngineerId = UserId, HolidayDate = day });
        }

        return NewPostingList.Distinct()
               .OrderBy(x => x.HolidayDate)
               .ToArray();
    }

    /// <summary>
    /// Builds one note posting per day in the range, each with the same note text, passed in as
    /// location, and the same time reference; the result is ordered newest date first, then by time
    /// reference.
    /// </summary>
    private static CalendarNotesServerPostModel[] CreateNewArrayOfNotes(DateTime startDate, DateTime endDate, string location, int timeReference)
    {
        List<CalendarNotesServerPostModel> NewPostingList = [];
        int UserId = Preferences.Get(Constants.PREF_EngineerId, 0);

        foreach (DateTime day in EachDay(startDate, endDate))
        {
            NewPostingList.Add(new CalendarNotesServerPostModel {  EngineerId = UserId, Date = day, Location = location, TimeReference = timeReference });
        }

        return NewPostingList.Distinct()
               .OrderByDescending(x => x.Date)
               .ThenBy(x => x.TimeReference)
               .ToArray();
    }

    private static IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
    {
        // Both ends are compared by date only, so times of day are ignored: from Monday 15:00 thru
        // Monday 09:00 still yields Monday once, at midnight.
        for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
            yield return day;
    }
}
