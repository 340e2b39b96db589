namespace Torritix.Services.SupportAssist.DomainModel
{
    using System;
    /// <summary>
    /// Process-wide static state. Each setter stores the value, then raises its event synchronously
    /// with a null sender, even when the value did not change. ExcaliburRequest raises no event.
    /// </summary>
    public sealed class ResponseEventHandler
    {
        private static BaseModel _response;
        /// <summary>
        /// Handlers on these static events stay referenced until they are removed.
        /// </summary>
        private static bool _websocketStarted;
        private static bool _katanaStarted;
        /// <summary>
        /// Gets or sets the Response event handler.
        /// </summary>
        public static event EventHandler<MessageEventArguments> OnDiagResponse;
        public static BaseModel Response
        {
            get { return _response; }
            set
            {
                // Stored before raising, so handlers reading Response see the new value.
                _response = value;
                if (OnDiagResponse != null)
                {
                    OnDiagResponse(null, new MessageEventArguments(_response));
                }
            }
        }
        /// <summary>
        /// Gets or sets the flag indicating whether the websocket is started.
        /// </summary>
        public static event EventHandler<bool> OnWebSocketStarted;
        public static bool WebsocketStarted
        {
            get { return _websocketStarted; }
            set
            {
                _websocketStarted = value;
                if (OnWebSocketStarted != null)
                {
                    OnWebSocketStarted(null, _websocketStarted);
                }
            }
        }
        /// <summary>
        /// Gets or sets the flag indicating whether katana is started.
        /// </summary>
        public static event EventHandler<bool> OnKatanaStarted;
        public static bool KatanaStarted
        {
            get { return _katanaStarted; }
            set
            {
                _katanaStarted = value;
                if (OnKatanaStarted != null)
                {
                    OnKatanaStarted(null, _katanaStarted);
                }
            }
        }
        /// <summary>
        /// Gets or sets the katana request
        /// </summary>
        public static BaseModel ExcaliburRequest { get; set; }
    }
}
