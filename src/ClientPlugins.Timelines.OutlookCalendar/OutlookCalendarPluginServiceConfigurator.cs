/*
 * The loader and fetcher are single shared instances, while each resolution creates a new wizard
 * view model.
 */
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.OutlookCalendar;
public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<OutlookCalendarDayViewLoader>();
        services.AddSingleton<OutlookCalendarActivityFetcher>();
        services.AddTransient<Wizard.AddOutlookCalendarSourceTimelineViewModel>();
    }
}
