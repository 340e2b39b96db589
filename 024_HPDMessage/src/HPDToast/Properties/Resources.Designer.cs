namespace HPDToast.Properties
{
    /// <summary>
    /// The toast texts (Resources.resx), read by HPDToastMessage.Win10Toast.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("HPDToast.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string UserPresenceTitle
        {
            get
            {
                return ResourceManager.GetString("UserPresenceTitle");
            }
        }

        internal static string UserPresenceMessage
        {
            get
            {
                return ResourceManager.GetString("UserPresenceMessage");
            }
        }

        internal static string CameraShutterClosedMessage
        {
            get
            {
                return ResourceManager.GetString("CameraShutterClosedMessage");
            }
        }
    }
}
