/*
 * Helpers shared by notification commands: turning an SVG file into a tray Icon, locating the
 * bundled toast image next to the entry assembly, reading a static resource string by property
 * name, and splitting a key=value argument.
 */
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.SupportAssistShared.Resources;
using Torritix.Services.SupportAssist.Logger;
using Svg;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Notification
{
    public class BaseNotification
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(BaseNotification));
        string _IconPath;
        IWebApiClient webApiClient;

        public Icon GetNotificationIcon(string iConPath)
        {
            var SvgPath = iConPath;
            if (SvgPath == null)
                return null;
            // A null path yields a null icon; otherwise the bitmap is disposed once its icon
            // handle has been taken.
            using (var bitmap = Svg.SvgDocument.Open(SvgPath).Draw())
            {
                return Icon.FromHandle((bitmap.GetHicon()));
            }
        }

        public string GetNotificationImage()
        {
            // The path is cached only once the file is found, so a missing file returns null and
            // is looked for again on the next call.
            if (string.IsNullOrEmpty(_IconPath))
            {
                string svgPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), Path.Combine("Resources", "torritix_toast_SupportAssistAgent.svg"));
                if (File.Exists(svgPath))
                {
                    _IconPath = svgPath;
                }
            }

            return _IconPath;
        }       

        public string GetResourceStringValue(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return "";
            }

            // Reads a static property of the shared resource class by reflection; an unknown or
            // empty name gives an empty string.
            var SAClient = typeof(SupportAssistClient);
            var property = SAClient.GetProperty(propertyName);
            if (property == null)
            {
                return "";
            }

            return property.GetValue(null, null).ToString();
        }

        public CommandKalueInfo GetValueFromCommand(string commandArgs, char seprator)
        {
            if (string.IsNullOrEmpty(commandArgs))
                return null;

            // Only the first two parts are kept: "queueid=7=x" gives Key "queueid" and Value "7",
            // while "queueid" alone gives null.
            var arguments = commandArgs.Split(seprator);
            if (arguments.Length < 2)
                return null;

            return new CommandKalueInfo { Key = arguments[0], Value = arguments[1] };
        }

    }
}
