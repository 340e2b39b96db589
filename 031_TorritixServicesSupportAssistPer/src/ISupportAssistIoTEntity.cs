namespace Torritix.Services.SupportAssist.Persistence.IoTEntities
{
    /// <summary>
    /// Marks the entities stored in the agent's database; the unit of work loads the maps from this assembly.
    /// </summary>
    public interface ISupportAssistIoTEntity
    {
    }
}
