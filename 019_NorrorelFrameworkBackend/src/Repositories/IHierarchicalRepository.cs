/*
 * Extends the entity repository with parent and child lookups by id and a call that takes a whole
 * IHierarchical structure to change.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Backend.Repositories;

public interface IHierarchicalRepository : IEntityRepository
{
	Task<IEnumerable<IHierarchical>> GetParents(int childId);
	Task<IEnumerable<IHierarchical>> GetChildren(int parentId);
	Task ChangeHierarchicalStructure(IEnumerable<IHierarchical> hierarchicalStructure);
}
