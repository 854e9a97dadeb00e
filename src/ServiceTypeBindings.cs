/*
 * Groups every binding found for one service type; ResolveBindings fills it, and Validate and
 * AddToServiceCollection read it.
 */
using System;
using System.Collections.Generic;

namespace DalleRio;

public class ServiceTypeBindings
{
    public Type ServiceType { get; set; }

    public List<Binding> Bindings { get; } = new List<Binding>();

    public ServiceTypeBindings(Type serviceType)
    {
        this.ServiceType = serviceType;
    }
}
