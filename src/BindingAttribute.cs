/*
 * Marks a class as an implementation of ServiceType and is read as-is by the binding engine;
 * placed more than once, it binds one class to several service types.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class BindingAttribute : Attribute
{
	public Type ServiceType { get; }

	public Func<IServiceProvider, object> Factory { get; private set; }

	/// <summary>
	/// When left unset, a binding gets Low priority and a Scoped lifetime, and BindingType keeps
	/// the enum's default value.
	/// </summary>
	public BindingPriorities Priority { get; set; } = BindingPriorities.Low;

	public ServiceLifetime Lifetime { get; set; } = ServiceLifetime.Scoped;

	public BindingTypes BindingType { get; set; }

	public BindingAttribute(Type serviceType)
	{
		this.ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));
	}
}
