/*
 * Pairs a service type with the factory read from a static property.
 */
using System;

namespace DalleRio;

public class BindingFactory
{
	public Type ServiceType { get; set; }

	public Func<IServiceProvider, object> Factory { get; set; }
}
