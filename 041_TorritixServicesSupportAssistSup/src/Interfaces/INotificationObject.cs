using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Interfaces
{
    /// <summary>
    /// INotifationObject Interface extends INotifyProperty 
    /// </summary>
    public interface INotificationObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Property Changed Delegate to notify that the property has been changed
        /// </summary>
        /// <param name="propertyName">Property whose value has been changed</param>
        void OnPropertyChanged([CallerMemberName]string propertyName = null);
    }
}
