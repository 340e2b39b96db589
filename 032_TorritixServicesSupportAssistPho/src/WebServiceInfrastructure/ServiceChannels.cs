using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// The binding the SOAP clients talk over, chosen from the service address.
    /// </summary>
    public interface IBindingProvider
    {
        Binding GetBinding(string url);
    }

    /// <summary>
    /// Creates channels of a service contract to an address.
    /// </summary>
    public interface IWebServiceChannelFactory
    {
        TChannel CreateChannel<TChannel>(Binding binding, string url);
    }

    /// <summary>
    /// Basic HTTP (SOAP 1.1), with transport security for https addresses.
    /// </summary>
    public class BindingProvider : IBindingProvider
    {
        public Binding GetBinding(string url)
        {
            bool isHttps = new Uri(url).Scheme == Uri.UriSchemeHttps;
            return new BasicHttpBinding(isHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                SendTimeout = TimeSpan.FromMinutes(2)
            };
        }
    }

    public class WebServiceChannelFactory : IWebServiceChannelFactory
    {
        public TChannel CreateChannel<TChannel>(Binding binding, string url)
        {
            return new ChannelFactory<TChannel>(binding, new EndpointAddress(url)).CreateChannel();
        }
    }
}
