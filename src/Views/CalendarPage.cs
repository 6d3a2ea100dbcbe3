/*
 * Shows the engineer's calendar entries as a list and lets the user delete holidays and notes or
 * open the page that adds events. BuildContentAsync loads the entries through the calendar service
 * off the UI thread, stores them in ViewModel.List and binds a CollectionView to it, whose
 * template selector gives job rows a plain template and every other row a swipe-to-delete one. The
 * delete command posts a removal to the matching endpoint, then reloads the whole list from the
 * service and reports either the load status or the failure. Tapping a row only shows an alert
 * that entries can't be edited.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using telbevo.Converters;
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Models;
using telbevo.Services;
using telbevo.ViewModels;

namespace telbevo.Views;

public class CalendarPage : BasePage<CalendarViewModel>
{
    #region Constant Strings
    static readonly string[] CLASS_Calendar                = [ "Calendar" ];
    static readonly string[] CLASS_CalendarDateMonth       = [ "CalendarDateMonth" ];
    static readonly string[] CLASS_CalendarDateWeek        = [ "CalendarDateWeek" ];
    static readonly string[] CLASS_CalendarDateDay         = [ "CalendarDateDay" ];
    static readonly string[] CLASS_CalendarIcon            = [ "CalendarIcon" ];
    static readonly string[] CLASS_CalendarTime            = [ "CalendarTime" ];

    const string STRING_CalendarEmpty               = "Calendar is empty";
  
    const string ERROR_NotDeleted                   = "Couldn't delete from the calendar, check network connection";
    const string API_RemoveHolidays                 = "RemoveEngHolidays/";
    const string API_RemoveNotes                    = "RemoveCalendarNotes/";
    #endregion

    #region Private Fields
    readonly ICalendarService _calendarService;
    readonly ISwipeViewService _swipeViewService;
    readonly IValidationService _validationService;

    /// <summary>
    /// Status text returned by the last calendar load; an empty string means there is nothing to
    /// report, and it is what the status popup shows after loading or deleting.
    /// </summary>
    string calendarStatus;
    #endregion

    //Constructor
    public CalendarPage(ICalendarService calendarService, ISwipeViewService swipeViewService, IThemeService themeService, IValidationService validationService) : base(themeService)
    {
        _calendarService = calendarService;
        _swipeViewService = swipeViewService;
        _validationService = validationService;
        calendarStatus = string.Empty;
    }

    protected override async Task BuildContentAsync()
    {
        await ShowStatusAsync("Loading...");

        await Task.Run(async () =>
        {
            (calendarStatus, var List) = await _calendarService.GetEngineerCalendarAsync();

            
            // A null list becomes empty, since the ObservableCollection constructor rejects null.
            List ??= [];
            ViewModel.List = new ObservableCollection<CalendarTimelineModel>(List);
        });

        // Each row realized with this template gets its own new grid wrapped in a swipe view that
        // runs CommandDelete.
        var deleteSwipeTemplate = new DataTemplate(() => _swipeViewService.CreateSingleDeleteSwipeView(GetGridDataTemplate(), CommandDelete));
        var basicTemplate = new DataTemplate(GetGridDataTemplate);

        CollectionView calendarCollectionView = new()
        {
            StyleClass = Constants.CLASS_Default,
            ItemsSource = ViewModel.List,
            ItemTemplate = new CalendarDataTemplateSelector
            {
                CanDeleteTemplate = deleteSwipeTemplate,
                CannotDeleteTemplate = basicTemplate
            },
            BindingContext = ViewModel
        };

        // Binding ItemsSource to List, besides the initial assignment, lets the collection view
        // follow when the delete command replaces ViewModel.List, as long as the view model
        // reports that change.
        calendarCollectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(ViewModel.List));

        await AddContentAsync(calendarCollectionView);

        // Picks the popup text: an empty status with no entries shows "Calendar is empty", an
        // empty status with, say, three entries shows an empty string, and any non-empty status is
        // shown as it is.
        await UpdateStatusPopupForDismisalAsync(calendarStatus.Length == 0 && ViewModel.List.Count == 0 ? STRING_CalendarEmpty : calendarStatus);
    }

    protected override async Task ExecuteTitleIconTappedAsync()
    {
        if (!BusyHelper.IsBusy())
        {     
            // Goes to the add event page by absolute route, handing it a fresh view model under
            // the "model" key.
            await Shell.Current.GoToAsync("//MainPage/CalendarPage/CalendarAddEventPage", CreateNavParameters(new CalendarAddEventViewModel(_validationService), "model"));
        }   
    }

    /// <summary>
    /// A new command is created on each read of this property; every swipe view built by the delete
    /// template reads it once.
    /// </summary>
    private ICommand CommandDelete
    {
        get => new Command<CalendarTimelineModel>(async x => 
        {            
            await ShowStatusAsync("Deleting...");
            // Starts true, so an entry that is neither a holiday nor a note posts nothing, is not
            // reported as a failed delete and just triggers the reload.
            bool posted = true;

            if (x.Type == EnumCalendarEntryTypes.Holiday)
            {
                CalendarHolidaysServerPostModel[] NewPostingArray =
                [
                    new CalendarHolidaysServerPostModel
                    {
                        EngineerId = Preferences.Get(Constants.PREF_EngineerId, 0),
                        HolidayDate = x.Date,
                    }
                ];

                posted = await _calendarService.PostToServerForUpdateOrRemoveAsync(NewPostingArray, API_RemoveHolidays);
            }
            else if (x.Type == EnumCalendarEntryTypes.Note)
            {
                // Deleting a note sends the same fields that were used to create it: the note text
                // (Details without its last line, the time of day) as Location and TimeOfDayRef as
                // TimeReference, so the server can find the stored note.
                CalendarNotesServerPostModel[] NewPostingArray = 
                [
                    new CalendarNotesServerPostModel 
                    {
                        EngineerId = Preferences.Get(Constants.PREF_EngineerId, 0), 
                        Date = x.Date,
                        Location = x.Details[..x.Details.LastIndexOf('\n')],
                        TimeReference = x.TimeOfDayRef
                    }
                ];

                posted = await _calendarService.PostToServerForUpdateOrRemoveAsync(NewPostingArray, API_RemoveNotes);
            }
            
            (calendarStatus, var List) = await _calendarService.GetEngineerCalendarAsync();
            List ??= [];
            ViewModel.List = new ObservableCollection<CalendarTimelineModel>(List);

            // A delete the server did not take says so; the entry stays listed.
            await UpdateStatusPopupForDismisalAsync(posted ? calendarStatus : ERROR_NotDeleted);
        });
    }

    private ICommand SelectionChangedCommand
    {
        get => new Command<CalendarTimelineModel>(x =>
        {   
            if (!BusyHelper.IsBusy())
            {
                // Any tap on a row ends here; the busy state is released straight after the alert
                // call.
                CallDisplayAlertFromMainThread("Info", "Jobs and Events are not editable. To make a change to an event, delete it (swipe left to right) and re-add.", "Ok");
                BusyHelper.IsNotBusyNow();
            }    
        });
    }
    
    /// <summary>
    /// Builds the visual tree of one calendar row: a date label made of month, day and weekday
    /// spans, the entry's icon in a border whose background is bound, the details with an optional
    /// time below, and a separator spanning three columns along the bottom. Every value is bound by
    /// property name to the row's CalendarTimelineModel, and a tap on the row runs
    /// SelectionChangedCommand.
    /// </summary>
    private Grid GetGridDataTemplate()
    {
        Span dateMonth = new()
        { 
            FontAttributes = FontAttributes.Bold, 
            FontSize = 14
        };
        dateMonth.SetBinding(Span.TextProperty, "DateStringMonth");

        Span dateWeekDay = new()
        {
            FontSize = 14
        };
        dateWeekDay.SetBinding(Span.TextProperty, "DateStringWeekDay");

        Span dateDay = new()
        {
            FontSize = 22
        };
        dateDay.SetBinding(Span.TextProperty, "DateStringDay");

        Label dateLabel = new()
        {
            StyleClass = CLASS_CalendarDateMonth,
            FormattedText = new ()
            {
                Spans = 
                { 
                    dateMonth,
                    dateDay, 
                    dateWeekDay 
                }
            }
        };

        Label iconLabel = new()
        {
            StyleClass = CLASS_CalendarIcon
        };
        iconLabel.SetBinding(Label.TextProperty, "Icon");
        iconLabel.SetBinding(Label.TextColorProperty, "IconColor");

        Border iconBorder = new()
        {
            StyleClass = CLASS_CalendarIcon,
            Content = iconLabel
        };
        iconBorder.SetBinding(Border.BackgroundColorProperty, "IconBgColor");


        Label detailsLabel = new()
        {
            StyleClass = CLASS_Calendar
        };
        detailsLabel.SetBinding(Label.TextProperty, "Details");

        Label timeLabel = new()
        {
            StyleClass = CLASS_CalendarTime
        };
        timeLabel.SetBinding(Label.TextProperty, "Time");
        // The time line is hidden when the entry's Time is empty.
        timeLabel.SetBinding(Label.IsVisibleProperty, new Binding("Time", converter: new TrueIfStringIsNotEmptyConverter()));

        VerticalStackLayout detailsTimeVSL = new()
        {
            StyleClass = CLASS_Calendar,
            Children =
            {
                detailsLabel,
                timeLabel
            }
        };        

        BoxView separator = new()
        {
            StyleClass = Constants.CLASS_Default,
            VerticalOptions = LayoutOptions.End
        };
        Grid.SetColumnSpan(separator, 3);

        TapGestureRecognizer t = new()
        {
            Command = SelectionChangedCommand
        };
        // "." binds the whole row item, so the command receives the tapped CalendarTimelineModel.
        t.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

        Grid grid = new()
        {
            StyleClass = CLASS_Calendar,
            Children =
            {
                dateLabel,
                iconBorder,
                detailsTimeVSL,
                separator
            },
            GestureRecognizers = { t }
        };

        return grid;
    }

    private class CalendarDataTemplateSelector : DataTemplateSelector
    {
        override protected DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is CalendarTimelineModel calendarItem)
            {
                // Job rows get the plain template and so can't be swiped to delete; holidays,
                // notes and any other type get the delete swipe.
                return calendarItem.Type == EnumCalendarEntryTypes.Job ? CannotDeleteTemplate : CanDeleteTemplate;   
            }
            // Items that are not calendar models get no template.
            return null;
        }

        public DataTemplate CanDeleteTemplate { get; set; }
        public DataTemplate CannotDeleteTemplate { get; set; }
    }
}
