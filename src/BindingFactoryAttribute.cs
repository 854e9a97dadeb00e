/*
 * Tags a public static property whose value becomes the factory for the given service type on the
 * declaring class.
 */
using System;

namespace DalleRio;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
public sealed class BindingFactoryAttribute : Attribute
{
	public Type ServiceType { get; }

	public BindingFactoryAttribute(Type serviceType)
	{
		this.ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
	}
}
