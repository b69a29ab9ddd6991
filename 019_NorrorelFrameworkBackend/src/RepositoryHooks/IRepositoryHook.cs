/*
 * Non-generic hook base whose Init receives the backend services.
 */
using Norrorel.Framework.Backend.Interfaces;

namespace Norrorel.Framework.Backend.RepositoryHooks;

 
public interface IRepositoryHook
{
	void Init(IBackendServices backendServices);
}
