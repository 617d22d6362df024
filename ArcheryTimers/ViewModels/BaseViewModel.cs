/*
 * Shared base for view models, whose [Reactive] properties raise change notifications through
 * ReactiveObject.
 */
using ArcheryTimers.Models;
using ArcheryTimers.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace ArcheryTimers.ViewModels
{
    public class BaseViewModel : ReactiveObject
    {
        /// <summary>
        /// Looked up from DependencyService on every read, since the expression-bodied property
        /// caches nothing.
        /// </summary>
        public IDataStore<MyTimer> DataStore => Xamarin.Forms.DependencyService.Get<IDataStore<MyTimer>>();

        [Reactive] public bool IsBusy { get; set; } = false;
        [Reactive] public string Title { get; set; }

        public BaseViewModel()
        {
            Title = string.Empty;
        }
    }
}
