/*
 * Attribute allowed on any code element that stores one ResourceAccessTypes value, fixed by its
 * constructor and exposed read-only.
 */
using System;
using System.Linq;

namespace DalleRio.Application.Resources
{
    [AttributeUsage(AttributeTargets.All)]
    public class ResourceAccessTypesAttribute : Attribute
    {
        public ResourceAccessTypes ResourceAccessTypes { get; }

        public ResourceAccessTypesAttribute(ResourceAccessTypes resourceAccessTypes)
        {
            ResourceAccessTypes = resourceAccessTypes;
        }
    }
}
