/*
 * Contract for a view model that receives the startup argument array.
 */
namespace Torritix.Services.SupportAssist.SupportAssistInstaller.ViewModel
{
    public interface IAppViewModel
    {
        void SetInitialInformation(string[] args);
    }
}
