using telbevo.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace telbevo.Services
{
    public interface ICalendarService
    {
        /// <summary>
        /// This returns a message and a model together, so callers can report a failure without an
        /// exception.
        /// </summary>
        Task<(string Message, List<CalendarTimelineModel> Model)> GetEngineerCalendarAsync();
        /// <summary>
        /// The same method serves both updates and removals. Only the path decides which. True when
        /// the server took the change.
        /// </summary>
        Task<bool> PostToServerForUpdateOrRemoveAsync<T>(T[] model, string path);
    }
}
