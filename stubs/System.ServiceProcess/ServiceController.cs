// Stand-in for the Windows service manager (System.ServiceProcess.ServiceController), which Mono
// does not implement. It knows the services whose stand-ins run on this machine: the PVI manager
// "PviManSvcx" (its stand-in, the PVI services library in stubs/, runs inside the program, so the
// service is running whenever the program is). Any other name behaves as Windows does for a
// service that is not installed: InvalidOperationException with the Win32 error 1060.
using System.ComponentModel;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        Running = 4,
        ContinuePending = 5
    }

    public class ServiceController
    {
        // Win32 errors of the service manager
        private const int ErrorServiceAlreadyRunning = 1056;
        private const int ErrorServiceDoesNotExist = 1060;

        /// <summary> Services installed here (all of them run in-process). </summary>
        private static readonly string[] installedServices = { "PviManSvcx" };

        private readonly string serviceName;

        public ServiceController(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Invalid value '" + name + "' for parameter 'name'.");
            serviceName = name;
        }

        public static ServiceController[] GetServices()
        {
            ServiceController[] services = new ServiceController[installedServices.Length];
            for (int i = 0; i < installedServices.Length; i++)
                services[i] = new ServiceController(installedServices[i]);
            return services;
        }

        public string ServiceName
        {
            get { return InstalledName() ?? serviceName; }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (InstalledName() == null)
                    throw NotFound();
                return ServiceControllerStatus.Running;
            }
        }

        public void Start()
        {
            if (InstalledName() == null)
                throw NotFound();
            throw new InvalidOperationException("Cannot start service " + serviceName + " on computer '.'.",
                new Win32Exception(ErrorServiceAlreadyRunning));
        }

        /// <summary> Returns once the service has the status; the services here never change theirs. </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (Status != desiredStatus)
                throw new TimeoutException("Time out has expired and the operation has not been completed.");
        }

        public void Close()
        {
        }

        /// <summary> The installed service's name (service names are not case-sensitive), or null. </summary>
        private string InstalledName()
        {
            foreach (string sName in installedServices)
            {
                if (string.Equals(sName, serviceName, StringComparison.OrdinalIgnoreCase))
                    return sName;
            }
            return null;
        }

        private InvalidOperationException NotFound()
        {
            return new InvalidOperationException("Service " + serviceName + " was not found on computer '.'.",
                new Win32Exception(ErrorServiceDoesNotExist));
        }
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }
}
