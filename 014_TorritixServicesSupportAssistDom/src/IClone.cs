/*
 * Declares a generic copy method, limited to reference types by constraint.
 */
namespace Torritix.Services.SupportAssist.DomainModel
{
    public interface IClone<T> where T : class
    {
        T Clone();
    }
}
