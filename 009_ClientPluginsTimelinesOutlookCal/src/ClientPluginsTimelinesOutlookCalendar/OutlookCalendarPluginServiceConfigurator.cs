using Finkit.ManicTime.Enums;
using Finkit.ManicTime.Models.OutlookCalendar;
using ManicTime;
using ManicTime.Api;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.OutlookCalendar;
public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<OutlookCalendarDayViewLoader>();
        services.AddSingleton<OutlookCalendarActivityFetcher>();
    }
}
