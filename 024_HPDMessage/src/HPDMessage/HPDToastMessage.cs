/*
 * Shows one of three user-presence notifications, chosen by the first command-line argument, after
 * checking which of two packaged apps are installed for the user. Main maps the argument to
 * iMsgType (1, 2 or 3; 2 when no argument is given) and returns at once for any other value.
 * CheckUwpAppExist must run before the branch, because both paths read the static install flags it
 * sets. Type 1 hands a message ID to MessagingHelper.QueueMessage. Types 2 and 3 build a Windows
 * toast in Win10Toast and then keep a Windows Forms message loop running until the toast's
 * Activated, Dismissed or Failed handler calls Application.Exit.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Windows.Management.Deployment;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.UI;
using Evritra.VantageService.Utilities.Messaging;

namespace HPDMessage
{
    public class HPDToastMessage
    {
        const string LC_APP_ID = "E046963F.LenovoCompanion_k1h2ywk1493x8!App";
        const string LP_APP_ID = "LenovoCorporation.LenovoSettings_4642shxvsv8s2!App";
        const string LE_APP_ID = "E046963F.LenovoSettingsforEnterprise_k1h2ywk1493x8!App";
        /// <summary>
        /// AppUserModelID that gets a temporary "Lenovo Vantage.lnk" shortcut while the toast is
        /// shown, when the VANTAGE_PFN package is absent.
        /// </summary>
        const string DUMMY_SHORTCUT_APPID = "LenovoVantage.Dummy";
        const string DUMMY_SHORTCUT_APPNAME = "Lenovo Vantage";

        /// <summary>
        /// Family names compared with each installed package's Id.FamilyName; LC_APP_ID is
        /// VANTAGE_PFN followed by "!App".
        /// </summary>
        const string VANTAGE_PFN = "E046963F.LenovoCompanion_k1h2ywk1493x8";
        const string ENTERPRISE_PFN = "E046963F.LenovoSettingsforEnterprise_k1h2ywk1493x8";

        /// <summary>
        /// These match the iMsgType values that Main assigns.
        /// </summary>
        const int APP_LAUNCHED_TYPE_HPD_AUTOLOCK = 1;
        const int APP_LAUNCHED_TYPE_HPD_AIRPLANEMODE_ON = 2;
        const int APP_LAUNCHED_TYPE_HPD_CAMERA_SHUTTER_CLOSED = 3;

        /// <summary>
        /// Each message ID is paired with the package name that ShowToastByVantageAddin sends along
        /// with it.
        /// </summary>
        private const string TOAST_MESSAGE_ID = "FC3D39B3-60A7-67DB-60AC-FC1A325C0208";
        private const string _associatedApp = "E046963F.LenovoCompanion_k1h2ywk1493x8";

        private const string TOAST_MESSAGE_ID_LE = "1C1D2E2C-8364-DA4E-A4B6-00BDECAD6345";
        private const string _associatedAppLE = "E046963F.LenovoSettingsforEnterprise_k1h2ywk1493x8";

        private const string _requestingComponent = "LenovoIntelligentSensing";
        /// <summary>
        /// 1 queues a message, 2 shows the user-presence toast, 3 shows the camera-shutter toast.
        /// </summary>
        static int iMsgType;

        /// <summary>
        /// These stay false if the package enumeration throws.
        /// </summary>
        static bool IsVantageInstalled;
        static bool IsEnterpriseInstalled;

        /// <summary>
        /// A single-threaded apartment is required for the Windows Forms message loop that
        /// Application.Run starts.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // Every exception is swallowed, so a failure ends the program silently.
            try
            {
                IsVantageInstalled = false;
                IsEnterpriseInstalled = false;
                iMsgType = 2;

                // Only args[0] is read. CompareTo is case-sensitive, so "hpd_autolock" matches
                // nothing and the program returns without doing anything.
                if (args.Length > 0)
                {
                    if (args[0].ToString().CompareTo("HPD_AUTOLOCK") == 0)
                        iMsgType = 1;
                    else if (args[0].ToString().CompareTo("HPD_AIRPLANEMODE") == 0)
                        iMsgType = 2;
                    else if (args[0].ToString().CompareTo("HPD_CAMERA_SHUTTER_CLOSED") == 0)
                        iMsgType = 3;
                    else
                        return;
                }

                CheckUwpAppExist();
                if (iMsgType == 1)
                {
                    // The enterprise ID wins when both packages are installed. If neither is
                    // installed, type 1 does nothing.
                    if (IsEnterpriseInstalled)
                    {
                        ShowToastByVantageAddin(TOAST_MESSAGE_ID_LE);
                    }
                    else if (IsVantageInstalled)
                    {
                        ShowToastByVantageAddin(TOAST_MESSAGE_ID);
                    }
                }
                else if (iMsgType == 2)
                {
                    // Application.Run blocks until a toast handler calls Application.Exit. It is
                    // skipped when the toast could not be shown, so the process ends at once.
                    if (Win10Toast.CreateUserPresenceToast(false))
                        Application.Run();
                }
                else if (iMsgType == 3)
                {
                    if (Win10Toast.CreateUserPresenceToast(true))
                        Application.Run();
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Selects the associated package from msgId; any ID other than TOAST_MESSAGE_ID_LE is sent
        /// with _associatedApp. Errors from the queue are ignored.
        /// </summary>
        private static void ShowToastByVantageAddin(string msgId)
        {
            try
            {
                MessagingHelper.QueueMessage(msgId, null, msgId == TOAST_MESSAGE_ID_LE ? _associatedAppLE : _associatedApp); 
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Scans every package registered for the user and sets each flag whose family name
        /// matches. Both flags can end up true.
        /// </summary>
        private static string CheckUwpAppExist()
        {
            string sFilePath = "";
            PackageManager manager = new PackageManager();
            Console.WriteLine("CheckUwpAppExist");
            try
            {
                IEnumerable<Windows.ApplicationModel.Package> packages = manager.FindPackagesForUser(string.Empty);
                Console.WriteLine("packages");

                foreach (Windows.ApplicationModel.Package package in packages)
                {
                    // The two tests are independent rather than else-if, so each package is
                    // checked against both family names.
                    if (package.Id.FamilyName == ENTERPRISE_PFN)
                    {
                        IsEnterpriseInstalled = true;
                        Console.WriteLine("enterprise installed");
                    }
                    if (package.Id.FamilyName == VANTAGE_PFN)
                    {
                        IsVantageInstalled = true;
                        Console.WriteLine("vantage installed");
                    }

                    Console.WriteLine("none installed");
                }
            }
            catch (Exception)
            {
            }
            return sFilePath;
        }

        /// <summary>
        /// Leaving the message loop lets Main return and the process exit.
        /// </summary>
        private static void ToastActivated(ToastNotification sender, object e)
        {
            // Respond based on user's gesture.
            // As we don't have any interactivity in our toast, we don't have to do anything here.
            Application.Exit();
        }

        /// <summary>
        /// User dismissed the toast.
        /// </summary>
        private static void ToastDismissed(ToastNotification sender, ToastDismissedEventArgs e)
        {
            // This also ends the Application.Run loop, so the process does not linger after the
            // toast closes.
            Application.Exit();
        }

        /// <summary>
        /// Toast didn't show.
        /// </summary>
        private static void ToastFailed(ToastNotification sender, ToastFailedEventArgs e)
        {
            Application.Exit();
        }

        private class Win10Toast
        {
            /// <summary>
            /// Returns false only when creating the notifier, showing the toast or removing the
            /// shortcut throws. An exception from LoadXml propagates to the catch in Main.
            /// </summary>
            public static bool CreateUserPresenceToast(bool shutter_closed)
            {
                if(!IsVantageInstalled)
                {
                    // Without the main package, the toast is raised under DUMMY_SHORTCUT_APPID
                    // instead, and this shortcut is installed for it.
                    Shortcut.CheckInstallShortcut("Lenovo Vantage.lnk", DUMMY_SHORTCUT_APPID);
                }
                // This five-second delay applies in both branches, before any toast content is
                // built.
                Thread.Sleep(5000);
                string logoPath = GetLogoFilePath();
                // The resource strings are spliced into XML unescaped, so a < or & in them makes
                // LoadXml throw.
                string title = HPDToast.Properties.Resources.UserPresenceTitle;
                string message;

                if (shutter_closed)
                    message = HPDToast.Properties.Resources.CameraShutterClosedMessage;
                else
                    message = HPDToast.Properties.Resources.UserPresenceMessage;

                string toastcontent = @"
                    <visual>
                        <binding template='ToastGeneric'>
                            <text hint-maxLines='2'>" + title + @"</text>
                            <image placement='appLogoOverride' src='" + logoPath + @"'/>
                            <group>
			                    <subgroup>
			                    <text hint-maxLines='10' hint-wrap='true' hint-style='body'>" + message + @"</text>
                                </subgroup>
                            </group>
                        </binding>
                    </visual>";

                // Background activation means a click raises Activated in this process rather than
                // launching an app.
                string strtoastXML = @"
                <toast activationType='background'>
                    " + toastcontent + @"
                </toast>
                ";

                XmlDocument toastEventXML = new XmlDocument();
                toastEventXML.LoadXml(strtoastXML);

                // Generate a toast.
                ToastNotification toastNotification = new ToastNotification(toastEventXML);
                // The toast expires 30 seconds after it is built.
                toastNotification.ExpirationTime = DateTime.Now.AddSeconds(30);
                // The handlers are attached before Show so that no outcome is missed.
                toastNotification.Activated += ToastActivated;
                toastNotification.Dismissed += ToastDismissed;
                toastNotification.Failed += ToastFailed;
                bool result = true;

                try
                {
                    // Show toast.
                    ToastNotifier notifier = ToastNotificationManager.CreateToastNotifier(IsVantageInstalled ? LC_APP_ID : DUMMY_SHORTCUT_APPID);
                    if (notifier != null)
                    {
                        notifier.Show(toastNotification);
                    }
                    if (IsVantageInstalled == false)
                    {
                        // Waits one second after Show before the temporary shortcut is removed.
                        Thread.Sleep(1000);
                        Shortcut.DeleteShortcut("Lenovo Vantage.lnk", DUMMY_SHORTCUT_APPID);
                    }
                }
                catch (Exception)
                {
                    result = false;
                }

                return result;
            }

            /// <summary>
            /// If the executing assembly lives in directory D, returns D\HPDToastLogo.png. Returns
            /// null when the assembly or its directory is unavailable; the toast's src then becomes
            /// empty.
            /// </summary>
            public static string GetLogoFilePath()
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                if (assembly == null)
                {
                    return null;
                }
                string dir = null;
                if (assembly.Location != null)
                {
                    dir = System.IO.Path.GetDirectoryName(assembly.Location);
                }

                if (dir != null)
                {
                    return dir + @"\HPDToastLogo.png";
                }

                return null;
            }
        }
    }
}
