/*
 * Registers the plugin's authentication, credential, loader, fetcher, data access and calendar
 * service types with the dependency injection container.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class ExchangeCalendarPluginServiceConfigurator : ManicTime.IServiceConfigurator
	{
		public void ConfigureServices(IServiceCollection services)
		{
			// Singletons give one shared instance per container, so any state they hold is shared
			// by every consumer.
			services.AddSingleton<Office365Authentication>();
			services.AddSingleton<Office365Credentials>();
			services.AddSingleton<ExchangeCalendarDayViewLoader>();
			services.AddSingleton<ExchangeCalendarActivityFetcher>();
			services.AddSingleton<ManicTime.Office365Calendar.DataAccessApi>();
			// Transient, unlike the rest, so each resolution creates a fresh wizard view model.
			services.AddTransient<Wizard.AddExchangeCalendarSourceTimelineViewModel>();
			services.AddSingleton<Office365CalendarService>();
		}
	}
}
