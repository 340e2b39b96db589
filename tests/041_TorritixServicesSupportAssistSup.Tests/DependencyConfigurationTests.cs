/*
 * Checks the UI's Unity container for each business line. Commercial or promanage settings pick
 * the commercial click feed path and labels, the web API client and message bridge are single
 * instances, the account settings are the object passed in, and TLS 1.2 is the only protocol. The
 * container lives in a static, so each case unconfigures it first and then shows that a second
 * Configure keeps the container.
 */
using System;
using System.Net;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;
using Torritix.Services.SupportAssist.SupportAssistUI.UnityConfiguration;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using Unity;
using Xunit;

namespace SupportAssistUI.Tests
{
    [Collection("SupportAssistUI")]
    public class DependencyConfigurationTests
    {
        [Theory]
        [InlineData(false, false, typeof(ConsumerClickFeedPath), typeof(UILabelConsumer))]
        [InlineData(true, false, typeof(CommercialClickFeedPath), typeof(UILabelCommercial))]
        [InlineData(false, true, typeof(CommercialClickFeedPath), typeof(UILabelCommercial))]
        public void BuildsTheUIContainerOfTheBusinessLine_WithTls12Only(bool isCommercial, bool isPromanage, Type clickFeedPath, Type label)
        {
            ApplicationConfiguration.AppSettings.HostName = "127.0.0.1";
            ApplicationConfiguration.AppSettings.KatanaPort = "1";
            var settings = new AppSettings { IsCommercial = isCommercial, IsPromanage = isPromanage, MyAccountSettings = new MyAccountSettings() };

            // Drops a container left by an earlier case or test, because Configure builds only
            // once.
            DependencyConfiguration.UnConfigure();
            DependencyConfiguration.Configure(settings);
            IUnityContainer container = DependencyConfiguration.UnityContainer;

            Assert.IsType(clickFeedPath, container.Resolve<IClickFeedPath>());
            Assert.IsType(label, container.Resolve<IUILabel>());
            // Two resolves give the same object, so these are registered as single instances.
            Assert.Same(container.Resolve<IWebApiClient>(), container.Resolve<IWebApiClient>());
            Assert.Same(container.Resolve<IMessageCallWrapper>(), container.Resolve<IMessageCallWrapper>());
            Assert.IsType<Torritix.SupportAssist.WebSocketClient.WebSocketClient>(container.Resolve<IWebSocketClient>());
            Assert.Same(settings.MyAccountSettings, container.Resolve<IMyAccountSettings>());
            // Configure also sets the process-wide protocol, which affects every later HTTPS call
            // in the test process.
            Assert.Equal(SecurityProtocolType.Tls12, ServicePointManager.SecurityProtocol);

            // Built once: a second call keeps the container.
            DependencyConfiguration.Configure(new AppSettings { IsCommercial = !isCommercial, MyAccountSettings = new MyAccountSettings() });
            Assert.Same(container, DependencyConfiguration.UnityContainer);
            // A null settings argument throws even when the container already exists.
            Assert.Throws<ArgumentNullException>(() => DependencyConfiguration.Configure(null));
        }
    }
}
