/*
 * Fetches the engineer's calendar from the REST service, deserializes it and flattens its jobs,
 * holidays and notes into one list of timeline entries ordered by date; it also posts arrays of
 * changes back to the server. GetEngineerCalendarAsync builds the job entries itself, then the two
 * private helpers append holiday and note entries to that same list, and only after that is the
 * list sorted. The result is a tuple of a message and the list: the list stays null whenever no
 * model was obtained, and the message is set only when the request or its reading throws.
 */
using System.Text.Json;
using Microsoft.Maui.Graphics;
using telbevo.Data;
using telbevo.Models;
using telbevo.ViewModels;

namespace telbevo.Services
{
    public class CalendarService : ICalendarService
    {
        #region private const string
        /// <summary>
        /// Fixed Details text given to every holiday entry.
        /// </summary>
        private const string STRING_Holiday = "Holiday";
        /// <summary>
        /// Date formats shared by all three entry kinds: abbreviated month, abbreviated weekday and
        /// two-digit day, formatted with the current culture.
        /// </summary>
        private const string FORMAT_Month = "MMM";
        private const string FORMAT_WeekDay = "ddd";
        private const string FORMAT_Day = "dd";
        #endregion

        #region services
        /// <summary>
        /// Set once by the constructor and only read afterwards.
        /// </summary>
        IJsonService _json;
        IRestService _rest;
        IThemeService _theme;
        public CalendarService(IJsonService jsonService, IRestService restService, IThemeService themeService)
        {
            _json = jsonService;
            _rest = restService;
            _theme = themeService;
        }
        #endregion services

        #region Public Methods
        public async Task<(string Message, List<CalendarTimelineModel>? Model)> GetEngineerCalendarAsync()
        {
            // Stays null on a failed status, on an exception or when deserialization gives no
            // model; in each of these cases the method returns a null list.
            CalendarDetailsByEngineerModel? result = null!;
            List<CalendarTimelineModel>? items = null;
            string msg = string.Empty;

            try
            {
                var response = await _rest.GetResponseAsync("CsoReport/GetEngCalendar/");
                // A non-success status is not an exception, so the caller then gets an empty
                // message together with a null list.
                if (response.IsSuccessStatusCode)
                {
                    string responseJson = await response.Content.ReadAsStringAsync();
                    result = _json.TryDeserializeModel<CalendarDetailsByEngineerModel>(responseJson);
                }
            }
            catch
            {
                // Any exception lands here, including one thrown while reading the body or
                // deserializing it; result keeps whatever it held.
                msg = "Couldn't fetch calendar, check network connection";
            }

            if (result != null)
            {
                // Read once and shared by every job entry; holiday and note entries set
                // IconBgColor instead and leave IconColor unset.
                var iconColor = _theme.GetCalendarJobIconColor;
                // Month and day strings end in a newline and the weekday string does not. Time
                // uses the 24-hour clock, so a job starting at 14:05 shows "14:05". Details
                // spreads site name, address and city, CSO number with job, and engineer names
                // over four lines.
                items = result.Jobs.Select(x => new CalendarTimelineModel()
                {
                    Date = x.StartDate,
                    Icon = "\uE92A",
                    DateStringMonth = x.StartDate.ToString(FORMAT_Month) + Environment.NewLine,
                    DateStringWeekDay = x.StartDate.ToString(FORMAT_WeekDay),
                    DateStringDay = x.StartDate.ToString(FORMAT_Day) + Environment.NewLine,
                    Details = $"{x.DetailSiteName}\n{x.DetailSiteAddress1},{x.DetailSiteCity}\nCso: {x.CsoNumber} : {x.DetailJob}\nAttending: {x.EngNames}",
                    Time = x.StartDate.ToString("HH:mm"),
                    Type = EnumCalendarEntryTypes.Job,
                    IconColor = iconColor,
                }).ToList();

                // Both helpers add to this list in place, so jobs, holidays and notes must all be
                // in it before the sort below.
                AddHolidaysToCalendar(items, result.Holidays);
                AddNotesToCalendar(items, result.Notes);

                // OrderBy is a stable sort, so entries sharing the same Date keep their insertion
                // order: jobs first, then holidays, then notes.
                items = items.OrderBy(x => x.Date).ToList();
            }
            // On success msg is still the empty string it started as.
            return (msg, items);
        }
        /// <summary>
        /// Returns whether the server took the change; an error while posting or a failed status
        /// gives false.
        /// </summary>
        public async Task<bool> PostToServerForUpdateOrRemoveAsync<T1>(T1[] model, string path)
        {
            // Serialization runs before the try, so only the post and the status read are guarded
            // by the catch.
            string msg = _json.TrySerializeModel(model)!;
            try
            {
                // The path is appended to the fixed "CsoReport/" prefix, so a path of "X" posts to
                // "CsoReport/X".
                return (await _rest.PostResponseAsync("CsoReport/" + path, msg)).IsSuccessStatusCode;
            }
            catch
            {
                //Can't save
                return false;
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Holiday entries carry no Time and no IconColor, and all of them share the same Details
        /// text.
        /// </summary>
        private static void AddHolidaysToCalendar(List<CalendarTimelineModel> items, CalendarHolidaysServerGetModel[] holidays)
        {
            var holidaysMods = holidays.Select(x => new CalendarTimelineModel()
            {
                Date = x.HolidayDate,
                DateStringMonth = x.HolidayDate.ToString(FORMAT_Month) + Environment.NewLine,
                DateStringWeekDay = x.HolidayDate.ToString(FORMAT_WeekDay),
                DateStringDay = x.HolidayDate.ToString(FORMAT_Day) + Environment.NewLine,
                Icon = "\uE92C",
                Details = STRING_Holiday,
                Type = EnumCalendarEntryTypes.Holiday,
                IconBgColor = Colors.DarkOliveGreen,
            }).ToList();
            items.AddRange(holidaysMods);
        }
        /// <summary>
        /// Note Details is the location, a newline, then the time-of-day label; TimeOfDayRef keeps
        /// the raw number as well.
        /// </summary>
        private static void AddNotesToCalendar(List<CalendarTimelineModel> items, CalendarNotesServerGetModel[] notes)
        {
            var notesMods = notes.Select(x => new CalendarTimelineModel()
            {
                Date = x.Date,
                DateStringMonth = x.Date.ToString(FORMAT_Month) + Environment.NewLine,
                DateStringWeekDay = x.Date.ToString(FORMAT_WeekDay),
                DateStringDay = x.Date.ToString(FORMAT_Day) + Environment.NewLine,
                Icon = "\uE92B",
                Details = x.Location + "\n" + ConvertEnumCalendarNotesTimeReference(x.TimeRef),
                TimeOfDayRef = x.TimeRef,
                Type = EnumCalendarEntryTypes.Note,
                IconBgColor = Colors.DarkGoldenrod,
            }).ToList();
            items.AddRange(notesMods);
        }
        /// <summary>
        /// Maps 1 to AM, 2 to PM and 3 to AllDay; any other value gives an empty string, so such a
        /// note's Details ends right after its newline.
        /// </summary>
        private static string ConvertEnumCalendarNotesTimeReference(int timeRef) => timeRef switch
        {
            1 => EnumCalendarTimeOfDayStringOptions.AM,
            2 => EnumCalendarTimeOfDayStringOptions.PM,
            3 => EnumCalendarTimeOfDayStringOptions.AllDay,
            _ => string.Empty,
        };
        #endregion Private Methods
    }
}
