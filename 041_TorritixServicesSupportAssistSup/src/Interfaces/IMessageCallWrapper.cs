using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.SupportAssistUI.Utility;
using System;
using System.ComponentModel;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Interfaces
{
    /// <summary>
    /// IMessageCallWrapper methods and events will be defined here
    /// </summary>
    public interface IMessageCallWrapper
    {
        /// <summary>
        /// event is raised when receiving messagecall from other UI components or client component
        /// </summary>
        event EventHandler<UIMessageCallEventArtuments> OnMessageCallFromUI;

        /// <summary>
        /// event is raised when registered property changed
        /// </summary>
        event PropertyChangedEventHandler RegisterPropertyChanged;

        /// <summary>
        /// event is raised when messagecall from core is received to UIClient process
        /// </summary>
        event EventHandler<MessageEventArguments> OnClientMessageReceived;

        /// <summary>
        /// event is raised when to signin through UI from core with in sacui
        /// </summary>
        event EventHandler OnSignIn;

        /// <summary>
        /// event is raised when to redirect to getsupport through intial init message
        /// </summary>
        event EventHandler<MessageEventArguments> OnUIRedirect;

        /// <summary>
        /// event is raised on terminate ack
        /// </summary>
        event EventHandler OnTerminateAck;

        /// <summary>
        /// event is raised on intitack
        /// </summary>
        event EventHandler<MessageEventArguments> OnInitAck;

        /// <summary>
        /// event is raised on receiving issre status
        /// </summary>
        event EventHandler<MessageEventArguments> IsSREStateChanged;

        /// <summary>
        /// event is raised when to Open UIBackdrop through notification
        /// </summary>
        event EventHandler<MessageEventArguments> IsUIBackdropOpened;

        /// <summary>
        /// event is raised when to sacui invvoke SourceReferrer after login
        /// </summary>
        event EventHandler<MessageEventArguments> OnNotifySACGetSupport;

        /// <summary>
        /// Updates the registered user name
        /// </summary>
        /// <param name="userName"></param>
        void UpdateRegisteredUserName(string userName);

        /// <summary>
        /// To send response received after init.
        /// </summary>
        /// <param name="message"></param>
        void InitResponseReceived(string message);

        /// <summary>
        /// To send message to core
        /// </summary>
        /// <param name="message"></param>
        void SendMessageToCore(string message);

        /// <summary>
        /// To start Login process from UI.
        /// </summary>
        /// <param name="isOldMyAccountUsed">Flag to indicate old MyAccount Login or not</param>
        void StartLoginProcess(string isOldMyAccountUsed);

        /// <summary>
        /// To Log 
        /// </summary>
        /// <param name="jsonData"></param>
        void WriteUIActionLog(string jsonData, bool isApplicationClose);

        /// <summary>
        /// To Get Initial Information
        /// </summary>
        string GetInitialInformation();

        /// <summary>
        /// To Get EnableKeyboard
        /// </summary>
        bool EnableHotKey();

        /// <summary>
        /// method to get window details
        /// </summary>
        string GetWindowDetails();
    }
}
