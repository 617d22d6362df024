using System.Collections.Generic;
using System.Threading.Tasks;

namespace ArcheryTimers.Services
{
    /// <summary>
    /// The timer store the view models reach through DependencyService; DataStore keeps it in
    /// SQLite.
    /// </summary>
    public interface IDataStore<T>
    {
        Task<int> AddTimerAsync(T item);
        Task<int> UpdateTimerAsync(T item);
        Task<bool> DeleteTimerAsync(int id);
        Task<T> GetTimerAsync(int id);
        Task<IEnumerable<T>> GetTimersAsync(bool forceRefresh = false);
    }
}
