/*
 * An empty interface that declares nothing for its implementers.
 */
namespace DalleRio.Application.Resources
{
    public interface IAuditableEntity
    {
    }
}
