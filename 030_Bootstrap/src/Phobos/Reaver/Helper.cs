using System.Linq;
using Microsoft.FSharp.Core;

namespace Phobos.Reaver
{
    public static class Helper
    {
        /// <summary>The first value of the first property with the key, searching the device and then the devices below it.</summary>
        public static FSharpOption<string> findDeviceTreeProp(string key, IReaverAdapter.V1.DeviceV1 device)
        {
            var property = device.Properties.FirstOrDefault(p => p.Key == key && p.Values.Any());
            if (property != null) return FSharpOption<string>.Some(property.Values.First());
            return device.Children.Select(child => findDeviceTreeProp(key, child)).FirstOrDefault(found => found != null);
        }
    }
}
