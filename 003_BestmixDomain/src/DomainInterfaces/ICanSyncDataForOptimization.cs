/*
 * Runs an asynchronous sync and yields a sequence of FunctionResponse results.
 */
using Norrorel.Framework.Core;
using System.Threading.Tasks;

namespace Bestmix.Domain.DomainInterfaces;

public interface ICanSyncDataForOptimization
{
    Task<IEnumerable<FunctionResponse>> SyncDataForOptimization();
}
