/*
 * Every resource exposes a settable Guid identifier.
 */
using System;

namespace DalleRio.Application.Resources
{
    public interface IResource
    {
        Guid Id { get; set; }
    }
}
