/*
 * Holds an application id in a settable property for code that reads IAppIdProvider.
 */
namespace DalleRio.Application.Common
{
	public class AppIdProvider : IAppIdProvider
	{
		public string AppId { get; set; }
	}
}
