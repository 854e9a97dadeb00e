/*
 * Internal contract for work that is started asynchronously through RunAsync.
 */
using System.Threading.Tasks;

namespace DalleRio.Application.Utilities
{
    internal interface IParallelTask
    {
        Task RunAsync();
    }
}
