/*
 * Requires every manager to expose a read-only IBackendServices instance.
 */
using Norrorel.Framework.Backend.Interfaces;

namespace Norrorel.Framework.Backend.ManagerInterfaces;

public interface IManager
{
	IBackendServices BackendServices { get; }
}
