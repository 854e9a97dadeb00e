/*
 * The kinds of change to a resource: created, updated or deleted.
 */
namespace DalleRio.Application.Resources
{
    public enum ResourceAccessTypes
    {
        Created,
        Updated,
        Deleted
    }
}
