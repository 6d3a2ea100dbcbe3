/*
 * Defines two types: the calendar page view model and CalendarTimelineModel, one entry on its
 * timeline. The page view model carries the timeline entries bound to the page and sets a title
 * bar with an Add icon and a back arrow. Each entry keeps its date and display strings for month,
 * weekday and day, held apart from the date. It also keeps an icon with its colours, details, a
 * time and a type number. The display properties raise change notifications through SetProperty.
 * Date and TimeOfDayRef are plain auto-properties, so changing them does not update bound views.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;
using telbevo.Data;
using telbevo.Models;

namespace telbevo.ViewModels;

public class CalendarViewModel : BaseViewModel
{
    private const string TITLEVIEW_Title = "Calendar";
    private const string TITLEVIEW_IconText = "Add";

    /// <summary>
    /// Starts as an empty collection, so bindings do not begin on null. Replacing the whole
    /// collection raises a change notification; adds and removes notify through the collection
    /// itself.
    /// </summary>
    private ObservableCollection<CalendarTimelineModel> _List = [];
    public ObservableCollection<CalendarTimelineModel> List
    {
        get => _List;
        set => SetProperty(ref _List, value);
    }

    public CalendarViewModel()
    {
        TitleViewTitle = TITLEVIEW_Title;
        TitleViewIconText = TITLEVIEW_IconText;
        TitleViewIcon = Constants.ICON_Add;
        TitleViewIconVisible = true;
        RequiresBackArrow = true;
    }
}

public class CalendarTimelineModel : BaseSimpleViewModel
{
    #region [    VARIABLES    ] 
    public DateTime Date { get; set; }
    public int TimeOfDayRef { get; set; }

    private Color _IconColor = Colors.White;
    public Color IconColor
    {
        get => _IconColor;
        set => SetProperty(ref _IconColor, value);
    }
    
    private Color _IconBgColor = Colors.Transparent;
    public Color IconBgColor
    {
        get => _IconBgColor;
        set => SetProperty(ref _IconBgColor, value);
    }

    private string _DateStringMonth = string.Empty;
    public string DateStringMonth
    {
        get => _DateStringMonth;
        set => SetProperty(ref _DateStringMonth, value);
    }

    private string _DateStringWeekDay = string.Empty;
    public string DateStringWeekDay
    {
        get => _DateStringWeekDay;
        set => SetProperty(ref _DateStringWeekDay, value);
    }

    private string _DateStringDay = string.Empty;
    public string DateStringDay
    {
        get => _DateStringDay;
        set => SetProperty(ref _DateStringDay, value);
    }

    private string _Icon = string.Empty;
    public string Icon
    {
        get => _Icon;
        set => SetProperty(ref _Icon, value);
    }
    #endregion
    
    private string _Details = string.Empty;
    public string Details
    {
        get => _Details;
        set => SetProperty(ref _Details, value);
    }

    private string _Time = string.Empty;
    public string Time
    {
        get => _Time;
        set => SetProperty(ref _Time, value);
    }
    
    private int _Type;
    public int Type
    {
        get => _Type;
        set => SetProperty(ref _Type, value);
    }
}
