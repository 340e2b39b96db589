namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// This interface is used to process the WorkFlow task.
    /// </summary>
    public interface ISupportAssistWorkflowTasks
    {
        /// <summary>
        /// This method is used to call Take over and normal flow based on the criteria.
        /// </summary>
        void ProcessWorkFlowTask();
    }
}
