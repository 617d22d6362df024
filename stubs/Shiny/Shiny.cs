// Stand-in for Shiny (not served here): the startup, the service host and background jobs. The
// job manager keeps each registered JobInfo instance and runs its job in-process with it, so the
// caller and the job share that instance's parameters.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Shiny.Jobs;

namespace Shiny
{
    public interface IPlatform
    {
    }

    public abstract class ShinyStartup
    {
        public abstract void ConfigureServices(IServiceCollection services, IPlatform platform);
    }

    public static class ShinyHost
    {
        static IServiceProvider _services;

        public static T Resolve<T>() => _services.GetService<T>();

        /// <summary>Builds the services the app's startup configures; the platform calls it.</summary>
        internal static void Init(ShinyStartup startup, IPlatform platform)
        {
            var services = new ServiceCollection();
            startup.ConfigureServices(services, platform);
            _services = services.BuildServiceProvider();
        }
    }

    public static class ServiceCollectionExtensions
    {
        public static void UseJobs(this IServiceCollection services, bool clearJobQueueOnForeground)
        {
            services.AddSingleton<IJobManager, JobManager>();
        }
    }

#if NET
    public static class AndroidShinyHost
    {
        sealed class AndroidPlatform : IPlatform
        {
        }

        public static void ShinyOnCreate(this Android.App.Application application, ShinyStartup startup)
            => ShinyHost.Init(startup, new AndroidPlatform());
    }
#endif
}

namespace Shiny.Jobs
{
    public enum InternetAccess
    {
        None,
        Any,
        Unmetered
    }

    public class JobInfo
    {
        public JobInfo(Type jobType, string identifier = null, bool runOnForeground = false)
        {
            Type = jobType;
            Identifier = identifier ?? jobType.FullName;
            RunOnForeground = runOnForeground;
        }

        public Type Type { get; }

        public string Identifier { get; }

        public bool RunOnForeground { get; }

        public InternetAccess RequiredInternetAccess { get; set; }

        public bool BatteryNotLow { get; set; }

        public bool DeviceCharging { get; set; }

        public bool Repeat { get; set; }

        public IDictionary<string, object> Parameters { get; } = new ConcurrentDictionary<string, object>();

        public void SetParameter<T>(string key, T value) => Parameters[key] = value;
    }

    public interface IJob
    {
        Task Run(JobInfo jobInfo, CancellationToken cancelToken);
    }

    public class JobRunResult
    {
        public JobRunResult(JobInfo job, Exception exception)
        {
            Job = job;
            Exception = exception;
        }

        public JobInfo Job { get; }

        public Exception Exception { get; }

        public bool Success => Exception == null;
    }

    public interface IJobManager
    {
        Task<JobInfo> GetJob(string jobIdentifier);

        Task Register(JobInfo jobInfo);

        Task<JobRunResult> Run(string jobIdentifier, CancellationToken cancelToken = default);

        Task CancelAll();
    }

    class JobManager : IJobManager
    {
        readonly ConcurrentDictionary<string, JobInfo> _jobs = new ConcurrentDictionary<string, JobInfo>();
        readonly IServiceProvider _services;

        public JobManager(IServiceProvider services) => _services = services;

        public Task<JobInfo> GetJob(string jobIdentifier)
            => Task.FromResult(_jobs.TryGetValue(jobIdentifier, out var job) ? job : null);

        public Task Register(JobInfo jobInfo)
        {
            _jobs[jobInfo.Identifier] = jobInfo;
            return Task.CompletedTask;
        }

        public async Task<JobRunResult> Run(string jobIdentifier, CancellationToken cancelToken = default)
        {
            if (!_jobs.TryGetValue(jobIdentifier, out var jobInfo))
            {
                return new JobRunResult(null, new ArgumentException($"No job registered as {jobIdentifier}"));
            }

            try
            {
                var job = (IJob)ActivatorUtilities.CreateInstance(_services, jobInfo.Type);
                await job.Run(jobInfo, cancelToken).ConfigureAwait(false);
                return new JobRunResult(jobInfo, null);
            }
            catch (Exception ex)
            {
                return new JobRunResult(jobInfo, ex);
            }
        }

        public Task CancelAll()
        {
            _jobs.Clear();
            return Task.CompletedTask;
        }
    }
}
