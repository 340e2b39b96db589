using System;
using System.Windows;
using Torritix.Services.SupportAssist.SupportAssistUI.Hotkeys;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Interfaces
{
    /// <summary>
    /// Binds key combinations to actions on one parent window. Call InitialiseHotKeyWrapper before
    /// RegisterKey so registrations have a window to attach to.
    /// </summary>
    public interface IHotkeyWrapper
    {
        /// <summary>
        /// Paired with OnToolkitLoaded, so listeners can disable or restore input around a load.
        /// </summary>
        event EventHandler OnToolkitLoading;

        event EventHandler OnToolkitLoaded;

        /// <summary>
        /// To register the key along with actionmethod to be invoked on keypress
        /// </summary>
        /// <param name="hotKeys"></param>
        /// <param name="actionMethod"></param>
        void RegisterKey(KeysChecker hotKeys, Action actionMethod);

        /// <summary>
        /// To check the status of hotkey
        /// </summary>
        bool EnableHotKeys { get; set; }

        /// <summary>
        /// To disable the hotkey
        /// </summary>
        void DisableHotKey();

        /// <summary>
        /// To enable the hotkey
        /// </summary>
        void EnableHotKey();

        /// <summary>
        /// To indetify the parentwindow of the hotkeys
        /// </summary>
        /// <param name="window"></param>
        void InitialiseHotKeyWrapper(Window window);
    }
}
