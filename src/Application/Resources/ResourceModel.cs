/*
 * Sealed resource class whose only declared member is a settable Guid Id.
 */
using System;

namespace DalleRio.Application.Resources
{
    public sealed class ResourceModel : IResource, IAuditableEntity
    {
        public Guid Id { get; set; }
    }
}
