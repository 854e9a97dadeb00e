/*
 * Holds an application id that callers can both read and set.
 */
namespace DalleRio.Application.Common
{
	public interface IAppIdProvider
	{
		string AppId { get; set; }
	}
}
