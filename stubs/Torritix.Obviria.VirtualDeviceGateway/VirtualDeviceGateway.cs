// Stand-in for the vendor platform's service shell pool (Torritix.Obviria.ServiceShell.Core) and its virtual device
// gateway service (Torritix.Obviria.VirtualDeviceGateway), which registers virtual devices (a device type and a
// hardware ID) with the system. The gateway here is the folder named by OBVIRIA_DEVICE_GATEWAY (without it the
// service is not installed and the pool has no factory for it): Register writes "<request id>.request" holding the
// device type and hardware ID, one a line; the request is Pending until "<request id>.status" holds another
// RequestStatus name, written by whoever plays the gateway's side.
using System;
using System.IO;

namespace Torritix.Obviria.ServiceShell.Core
{
    using Torritix.Obviria.VirtualDeviceGateway;

    public interface IServiceFactory
    {
        /// <summary>Creates a client of the service; disposing the returned object closes it.</summary>
        IDisposable Create<T>(out T service) where T : class;
    }

    public static class ServiceFactoryPool
    {
        /// <summary>The factory of the named service; null when that service is not installed.</summary>
        public static IServiceFactory Get(string serviceName)
        {
            string folder = Environment.GetEnvironmentVariable("OBVIRIA_DEVICE_GATEWAY");
            return serviceName == "VirtualDeviceGateway.Principal" && !string.IsNullOrEmpty(folder) && Directory.Exists(folder)
                ? new DeviceGatewayFactory(folder)
                : null;
        }
    }

    internal sealed class DeviceGatewayFactory : IServiceFactory
    {
        private readonly string _folder;

        internal DeviceGatewayFactory(string folder)
        {
            _folder = folder;
        }

        public IDisposable Create<T>(out T service) where T : class
        {
            var controller = new DeviceController(_folder);
            service = controller as T ?? throw new NotSupportedException("The device gateway offers no " + typeof(T).Name);
            return controller;
        }
    }
}

namespace Torritix.Obviria.VirtualDeviceGateway
{
    public enum RequestStatus
    {
        Pending,
        Scheduled,
        Accepted,
        Rejected,
        Failed
    }

    public interface IDeviceController
    {
        /// <summary>Asks for a virtual device of that type and hardware ID; returns the request's id.</summary>
        Guid Register(string deviceType, string deviceId);

        RequestStatus GetRequestStatus(Guid requestId);
    }

    internal sealed class DeviceController : IDeviceController, IDisposable
    {
        private readonly string _folder;

        internal DeviceController(string folder)
        {
            _folder = folder;
        }

        public Guid Register(string deviceType, string deviceId)
        {
            Guid requestId = Guid.NewGuid();
            File.WriteAllLines(Path.Combine(_folder, requestId + ".request"), new[] { deviceType, deviceId });
            return requestId;
        }

        public RequestStatus GetRequestStatus(Guid requestId)
        {
            if (!File.Exists(Path.Combine(_folder, requestId + ".request")))
                throw new ArgumentException("Unknown request " + requestId);
            string status = Path.Combine(_folder, requestId + ".status");
            return File.Exists(status) ? (RequestStatus)Enum.Parse(typeof(RequestStatus), File.ReadAllText(status).Trim()) : RequestStatus.Pending;
        }

        public void Dispose()
        {
        }
    }
}
