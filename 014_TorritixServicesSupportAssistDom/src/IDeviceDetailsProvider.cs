namespace Torritix.Services.SupportAssist.SystemDetailsProvider
{
    using Torritix.Services.SupportAssist.DomainModel;

    /// <summary>
    /// This system's details (service tag, model, first boot, ...), as 013, 032 and 033 ask for them.
    /// </summary>
    public interface IDeviceDetailsProvider
    {
        DeviceDetails GetDeviceDetails();
    }
}
