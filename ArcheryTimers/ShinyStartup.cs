namespace ArcheryTimers
{
    using Microsoft.Extensions.DependencyInjection;
    using Shiny;

    /// <summary>
    /// Subclasses Shiny's startup type, which supplies the services the app registers.
    /// </summary>
    public class ShinyStartup : Shiny.ShinyStartup
    {
        public ShinyStartup()
        {
        }

        /// <summary>
        /// Registers only Shiny's job support, passing true to UseJobs; nothing else is added.
        /// </summary>
        public override void ConfigureServices(IServiceCollection services, IPlatform platform) => services.UseJobs(true);
    }
}
