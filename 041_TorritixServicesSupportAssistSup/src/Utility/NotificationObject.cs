using System.ComponentModel;
using System.Runtime.CompilerServices;
using Torritix.Services.SupportAssist.SupportAssistUI.Interfaces;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Utility
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for bindings.
    /// </summary>
    public class NotificationObject : INotificationObject
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
