/*
 * Marks a class so RemoveMediatRIgnoredServices drops its service registrations.
 */
using System;

namespace DalleRio.Application
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MediatRIgnoreAttribute : Attribute
    {
    }
}
