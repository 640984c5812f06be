using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

[ApplicationStatusProvider(ApplicationStatusPriority = ApplicationStatusPriority.HigherThanDefault)]
public class SocketStatusProvider : IApplicationStatusProvider
{
    #region public methods

    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
    {
        bool? isPrivate = DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId);
        if (isPrivate != null)
        {
            return isPrivate == true ? ApplicationStatus.PrivateBrowsing : ApplicationStatus.Active;
        }

        return null;
    }
    #endregion public methods
}
