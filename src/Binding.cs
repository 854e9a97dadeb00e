/*
 * Holds one discovered registration for a service type: its implementation class, an optional
 * factory that replaces that class when the service is built, and its priority, lifetime and
 * binding type.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio;


public class Binding
{
	public Type Implementation { get; set; }

	public Func<IServiceProvider, object> Factory { get; set; }

	public BindingPriorities Priority { get; set; }

	public ServiceLifetime Lifetime { get; set; }

	public BindingTypes BindingType { get; set; }
}
