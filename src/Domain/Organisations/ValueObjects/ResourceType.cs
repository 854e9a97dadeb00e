/*
 * Kinds of organisation resources, written lowercased in routing keys and queues.
 */
namespace DalleRio.Domain.Organisations.ValueObjects
{
	public enum ResourceType
	{
		Store,
		Product,
		Order,
		Customer
	}
}
