/*
 * Watches KeyBoardHooker key-down events for Ctrl+J. When the websocket peer reports the toolkit
 * enabled, it runs a background sequence that checks the toolkit executable's certificate, sends
 * launch settings over the websocket client and brings the toolkit window forward.
 * InitialiseHotKeyWrapper must run first: it creates the hook, restores the enabled state from the
 * peer or app settings, and stores HotKeyHookMethod as the action OnKeyDown calls. Each exchange
 * is a ClientRequest sent through WebSocketClientMessageWrapper.Instance, whose RequestType names
 * the call and whose answer is read from Response[0].Value. isAnotherInstanceInProgress, set on
 * the key path and cleared by LaunchToolkit, blocks overlapping launches.
 */
using System.Runtime.InteropServices;
using System;
using System.Windows;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.WebsocketConnection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using Torritix.Services.SupportAssist.Logger;
using System.Diagnostics;
using System.IO;
using Torritix.Services.SupportAssist.ApplicationSettings;
using System.Globalization;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistShared.Resources;
using System.Windows.Interop;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Hotkeys
{
    public class HotKeyWrapper : IHotkeyWrapper
    {
        static readonly ILogger Logger = LogManager.GetLogger(typeof(HotKeyWrapper));
        KeyBoardHooker _KeyBoardHooker;
        /// <summary>
        /// Set by RegisterKey; InitialiseHotKeyWrapper stores HotKeyHookMethod here, and OnKeyDown
        /// calls it for Ctrl+J.
        /// </summary>
        Action _actionMethod;
        /// <summary>
        /// Set on the key path just before the action runs and cleared by LaunchToolkit whether it
        /// finishes, rejects the certificate or throws, so Ctrl+J presses in between are ignored.
        /// </summary>
        bool isAnotherInstanceInProgress = false;
        /// <summary>
        /// OnToolkitLoading is raised on the key-handling path before the action; OnToolkitLoaded
        /// is raised later from LaunchToolkit's worker thread, so handlers that touch WPF UI need
        /// to marshal to the UI thread.
        /// </summary>
        public event EventHandler OnToolkitLoading;
        public event EventHandler OnToolkitLoaded;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        private void OnKeyDown(KeyboardEventArgs e)
        {
            if (!_KeyBoardHooker.EnableHook)
                return;

            string keyString = e.Key.ToString();
            // Modifier names are joined in a fixed Ctrl, Alt, Shift order, so Ctrl+Shift gives
            // "CtrlShift" and Ctrl+Alt+J falls through; Win is not included, so Ctrl+Win+J still
            // counts as "Ctrl".
            string modKeyString = (e.isCtrlPressed ? "Ctrl" : string.Empty) +
                                  (e.isAltPressed ? "Alt" : string.Empty) +
                                  (e.isShiftPressed ? "Shift" : string.Empty);

            switch (modKeyString)
            {
                case "Ctrl":
                    switch (keyString)
                    {
                        case "J":
                            try
                            {
                                Logger.Info("Ctrl+ J is pressed.");
                                ClientRequest clientRequest = CreateClientRequest();
                                clientRequest.RequestType = ClientApi.GetToolkitStatus.ToString();
                                // The status is fetched before the in-progress check below, so
                                // every Ctrl+J press costs one round trip even when it is then
                                // ignored.
                                var toolkitStatusResponse = JsonConvert.DeserializeObject<ClientRequest>(WebSocketClientMessageWrapper.Instance.SendRequest(clientRequest));
                                var isToolkitEnabled = toolkitStatusResponse.Response[0].Value;
                                Logger.Debug(isToolkitEnabled);
                                if (isAnotherInstanceInProgress || IsAgentToolKitRunning())
                                    return;
                                // The comparison ignores case, so "True" and "true" both proceed;
                                // any other non-null value, including empty, turns the hotkey off
                                // and reports that back.
                                if (isToolkitEnabled.ToLower() == "true")
                                {
                                    OnToolkitLoading?.Invoke(this, new EventArgs());
                                    // Set before the action so a second Ctrl+J arriving while the
                                    // launch thread works is dropped at the check above.
                                    isAnotherInstanceInProgress = true;
                                    _actionMethod();
                                }
                                else
                                {
                                    DisableHotKey();
                                }
                            }
                            catch (Exception exception)
                            {
                                Logger.Error("Exception occurred duing On key down in HotKeyManager", exception);
                            }
                            break;
                    }
                    break;

                case "CtrlShift":
                    //nothing
                    break;
            }
        }

        /// <summary>
        /// Proxies the hook's flag; reading or writing it before InitialiseHotKeyWrapper has
        /// created the hook throws.
        /// </summary>
        public bool EnableHotKeys
        {
            get
            {
                return _KeyBoardHooker.EnableHook;
            }
            set
            {
                _KeyBoardHooker.EnableHook = value;
            }
        }

        /// <summary>
        /// Exposes to Register Key for KeyBoardHooker Class
        /// </summary>
        /// <param name="hotKeys"></param>
        /// <param name="actionMethod"></param>
        public void RegisterKey(KeysChecker hotKeys, Action actionMethod)
        {
            Logger.Info("RegisterHotKey called.");
            _actionMethod = actionMethod;
        }

        public void DisableHotKey()
        {
            try
            {
                Logger.Info("Disable HotKey called.");
                // The local flag changes before the request is sent, so if sending throws, the
                // hook stays off while the exception is only logged; the value sent is
                // bool.ToString(), "False" here.
                EnableHotKeys = false;
                ClientRequest request = CreateClientRequest();
                request.RequestArguments.Add(new Arguments()
                {
                    Key = "HotKeyEnabled: ",
                    Value = EnableHotKeys.ToString()
                });
                request.RequestType = ClientApi.SendHotKeyStatus.ToString();
                WebSocketClientMessageWrapper.Instance.SendRequest(request);
            }
            catch (Exception)
            {
                Logger.Error("Exception occured while disabling hotkey");
            }
        }

        public void EnableHotKey()
        {
            try
            {
                Logger.Info("EnableHotKey called.");
                // Mirrors DisableHotKey, sending "True" under the same argument key.
                EnableHotKeys = true;
                ClientRequest request = CreateClientRequest();
                request.RequestArguments.Add(new Arguments()
                {
                    Key = "HotKeyEnabled: ",
                    Value = EnableHotKeys.ToString()
                });
                request.RequestType = ClientApi.SendHotKeyStatus.ToString();
                WebSocketClientMessageWrapper.Instance.SendRequest(request);
            }
            catch (Exception)
            {
                Logger.Error("Exception occured while disabling hotkey");
            }
        }

        private void InjectWindowHandle(Window window)
        {
            _KeyBoardHooker = new KeyBoardHooker(window);
            _KeyBoardHooker.EnableHook = false;
            // Removing before adding keeps at most one OnKeyDown subscription on this hook; it
            // starts disabled until the stored setting is applied.
            _KeyBoardHooker.KeyDown -= OnKeyDown;
            _KeyBoardHooker.KeyDown += OnKeyDown;
        }
        public void InitialiseHotKeyWrapper(Window window)
        {
            Logger.Info("HotKey Initilizor called.");
            try
            {
                InjectWindowHandle(window);
                ClientRequest clientRequest = CreateClientRequest();
                clientRequest.RequestType = ClientApi.GetHotKeyStatus.ToString();
                string isHotKeyEnabled = JsonConvert.DeserializeObject<ClientRequest>(WebSocketClientMessageWrapper.Instance.SendRequest(clientRequest)).Response[0].Value;
                Logger.Info("ApplicationConfiguration.AppSettings.EnableHotKey" + ApplicationConfiguration.AppSettings.EnableHotKey);
                Logger.Info("IsHotKeyEnabled Value From DB" + isHotKeyEnabled);
                // An empty peer value falls back to the app setting: a null setting means enabled,
                // otherwise it must parse as a boolean, e.g. "false" disables. A non-boolean
                // string throws into the catch below, which skips RegisterKey.
                if (string.IsNullOrEmpty(isHotKeyEnabled))
                {
                    EnableHotKeys = ApplicationConfiguration.AppSettings.EnableHotKey == null || Convert.ToBoolean(ApplicationConfiguration.AppSettings.EnableHotKey);
                }
                else
                {
                    EnableHotKeys = Convert.ToBoolean(isHotKeyEnabled);
                }
                Logger.Info("IsHotKeyEnabled" + EnableHotKeys.ToString());
                // Runs last, so any earlier failure leaves no action stored for OnKeyDown.
                RegisterKey(new KeysChecker { CtrlKeyModifier = true, Keys = "J" }, HotKeyHookMethod);
            }
            catch (Exception e)
            {
                Logger.Error("Exception Occurred while HotKey Initialization: ", e);
            }

        }

        /// <summary>
        /// Launches Technician Toolkit executable and passes relevant arguments to it.
        /// </summary>
        private void HotKeyHookMethod()
        {
            // LaunchToolkit runs on a new thread so the key handler returns at once; if the
            // toolkit process already exists, nothing starts.
            if (!IsAgentToolKitRunning())
            {
                Logger.Info("Launching Agent Toolkit.");
                Thread t = new Thread(LaunchToolkit);
                t.Start();
            }

        }

        /// <summary>
        /// Launches Technician Toolkit executable and passes relevant arguments to it.
        /// </summary>
        private void LaunchToolkit()
        {
            // Removing "(x86)" and trimming turns "C:\Program Files (x86)" into "C:\Program
            // Files", so a 32-bit process still points at the 64-bit Program Files folder.
            string agentToolKitExePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace("(x86)", "").Trim() +@"/Torritix/SupportAssistAgent/TechnicianToolkit/TechnicianToolkit.exe";
            Logger.Info("Hot Key agentToolKitExePath :" + agentToolKitExePath);
            try
            {
                // Checks the executable's signature and that its certificate subject matches the
                // single listed name; on failure the flag is cleared so a later Ctrl+J can try
                // again.
                if (!CertificateUtility.ValidateCertificateSignatureAndSubject(agentToolKitExePath, new List<string> { "Prinevo" }))
                {
                    Logger.Info("Not Launching AgentToolKit since the instance is not trusted one.");
                    isAnotherInstanceInProgress = false;
                    return;
                }

                ClientRequest getHardwareIdRequest = CreateClientRequest();
                getHardwareIdRequest.RequestType = ClientApi.GetHardwareId.ToString();
                // Response[0] is read without checks; an empty response throws into the catch,
                // which clears the flag.
                string HardwareId = JsonConvert.DeserializeObject<ClientRequest>(WebSocketClientMessageWrapper.Instance.SendRequest(getHardwareIdRequest)).Response[0].Value;

                if (OnToolkitLoaded != null)
                {
                    OnToolkitLoaded(this, new EventArgs());
                }
                Logger.Info("Setting CultureInfo :" + ApplicationInfo.Language + "-" + ApplicationInfo.Culture);
                Logger.Info("Hot Key Path Logging :" + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client", "Agent"));
                // The same request object is reused: its argument list is still empty, so after
                // switching the type it carries only the arguments added here.
                getHardwareIdRequest.RequestType = ClientApi.SetSubDir.ToString();
                getHardwareIdRequest.RequestArguments.Add(new Arguments { Key = ClientApiKeys.CultureInfo.ToString(), Value = ApplicationInfo.Language + "-" + ApplicationInfo.Culture });
                getHardwareIdRequest.RequestArguments.Add(new Arguments { Key = ClientApiKeys.AlternateSADir.ToString(), Value = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client", "Agent") });
                // The runtime port wins when positive; otherwise the configured WssPort string is
                // sent as is.
                getHardwareIdRequest.RequestArguments.Add(new Arguments { Key = ClientApiKeys.WsPort.ToString(), Value = ApplicationInfo.WSPort > 0 ? ApplicationInfo.WSPort.ToString() : ApplicationConfiguration.AppSettings.WssPort });
                getHardwareIdRequest.RequestArguments.Add(new Arguments { Key = ClientApiKeys.GuidId.ToString(), Value = ApplicationInfo.GuidID });
                // Added only when non-empty, so the request carries no HardwareId argument at all
                // rather than a blank one.
                if (!string.IsNullOrEmpty(HardwareId))
                {
                    getHardwareIdRequest.RequestArguments.Add(new Arguments { Key = ClientApiKeys.HardwareId.ToString(), Value = HardwareId });
                }
                // Started before the request is sent so polling for the toolkit window overlaps
                // with sending it.
                Task.Run(() =>
                {
                    BringWindowToFront();
                });
                WebSocketClientMessageWrapper.Instance.SendRequest(getHardwareIdRequest);
                isAnotherInstanceInProgress = false;
            }
            catch (Exception exception)
            {
                isAnotherInstanceInProgress = false;
                Logger.Error("Launching Agent Toolkit failed :" + exception.Message);
            }
        }

        private void BringWindowToFront()
        {
            Logger.Info("SetForegroundWindow");
            try
            {
                // Checks once a second, up to 20 times (about 20 seconds), and stops as soon as
                // the process appears; if it never does, nothing is brought forward.
                int count = 0;
                bool isToolkitRunning = false;
                while (count < 20)
                {
                    isToolkitRunning = IsAgentToolKitRunning();
                    if (isToolkitRunning)
                    {
                        break;
                    }
                    else
                    {
                        count++;
                    }
                    Thread.Sleep(1000);
                }
                if (!isToolkitRunning)
                {
                    return;
                }
                Process[] process = Process.GetProcessesByName("TechnicianToolkit");
                if (process.Length == 0)
                    return;

                SetForegroundWindow(process[0].MainWindowHandle);
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred while bringing toolkit window to front : " + e.Message);
            }
        }

        private void SaveToolKitDetails()
        {
            try
            {
                Logger.Info("Save AgentToolkit Timestamp");
                ClientRequest request = CreateClientRequest();
                request.RequestType = ClientApi.SaveToolKitToTimeStamp.ToString();
                WebSocketClientMessageWrapper.Instance.SendRequest(request);
            }
            catch (Exception e)
            {
                Logger.Error("Some Error Occured while saving save tool kit details: "+ e.Message);
            }
        }

        /// <summary>
        /// True when any process with the toolkit's executable name exists.
        /// </summary>
        private bool IsAgentToolKitRunning()
        {
            Process[] process = Process.GetProcessesByName("TechnicianToolkit");

            if (process.Length != 0)
            {
                Logger.Info("Toolkit process running");
                return true;
            }
            return false;
        }
        /// <summary>
        /// Every request starts with an empty, non-null argument list so callers can Add without
        /// checks.
        /// </summary>
        private ClientRequest CreateClientRequest()
        {
            return new ClientRequest() { RequestArguments = new List<Arguments>() };
        }

    }
}
