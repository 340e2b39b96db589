namespace Torritix.Services.SupportAssist.SupportAssistUI.Interfaces
{
    /// <summary>
    /// Abstraction over the embedded web view, so view models can drive the page without a
    /// reference to the control.
    /// </summary>
    public interface ICustomWindow
    {
        /// <summary>
        /// Navigate to url
        /// </summary>
        /// <param name="url"/>
        void Navigate(string url);

        /// <summary>
        /// Invoke Command 
        /// </summary>
        /// <param name="functionName"/>
        void InvokeScript(string functionName);

        /// <summary>
        /// Invoke Command with arguments
        /// </summary>
        /// <param name="functionName"/>
        /// <param name="args"/>
        void InvokeScript(string functionName, params object[] args);

        /// <summary>
        /// InvokeScriptSync
        /// </summary>
        /// <param name="functionName"/>
        void InvokeScriptSync(string functionName);

        /// <summary>
        /// state go to given state
        /// </summary>
        /// <param name="state">state</param>
        void StateToGo(string state);
    }
}
