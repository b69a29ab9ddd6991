/*
 * Indexes a fixed set of hierarchical entities by id, by parent and by child when it is
 * constructed, and answers ancestor and descendant queries from those lookups. Duplicate ids make
 * the constructor throw ArgumentException.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using System.Collections.ObjectModel;

namespace Norrorel.Framework.Helpers
{
    public class Hierarchy<T> where T : IHierarchical
    {
        private readonly Dictionary<int, T> _entitiesById;
        private readonly Dictionary<int, List<int>> _childIdsByParentId;
        private readonly Dictionary<int, int?> _parentIdsByChildId;

        public IReadOnlyList<T> Entities { get; }

        public Hierarchy(IEnumerable<T> hierarchicalEntities)
        {
            _entitiesById = hierarchicalEntities.ToDictionary(x => x.HierarchicalId);
            // Only a null ParentId is left out, so a ParentId of -1 becomes a key like any other
            // id.
            _childIdsByParentId = hierarchicalEntities.Where(x => x.ParentId.HasValue).GroupBy(x => x.ParentId!.Value).ToDictionary(x => x.Key, x => x.Select(y => y.HierarchicalId).ToList());
            _parentIdsByChildId = hierarchicalEntities.ToDictionary(x => x.HierarchicalId, x => x.ParentId);
            Entities = new ReadOnlyCollection<T>(hierarchicalEntities.ToList());
        }

        public T GetById(int id)
        {
            return _entitiesById[id];
        }

        public List<int> GetChildren(int parentId, int levelsToSearch = int.MaxValue)
        {
            var result = new List<int>();

            var searchIds = new List<int>() { parentId };

            // The level count is tested and then decremented, so a levelsToSearch of 1 returns
            // only direct children; Except(result) keeps ids already found from being expanded
            // again.
            while (searchIds.Any() && levelsToSearch-- > 0)
            {
                searchIds = searchIds.SelectMany(x => _childIdsByParentId.GetValueForKey(x) ?? new List<int>()).Except(result).ToList();

                result.AddRange(searchIds);
            }

            return result.Distinct().ToList();
        }

        public List<int> GetParents(int childId, int levelsToSearch = int.MaxValue)
        {
            var result = new List<int>();

            int? currentId = childId;

            while (currentId.HasValue && levelsToSearch-- > 0)
            {
                currentId = _parentIdsByChildId.GetValueForKey(currentId.Value);

                if (currentId.HasValue)
                {
                    result.Add(currentId.Value);
                }
            }

            // Ids are collected nearest parent first and then reversed, so for a chain 1 → 2 → 3,
            // GetParents(3) returns [1, 2].
            return result.Distinct().Reverse().ToList();
        }

        public Hierarchy<T> CreateMinimalHierarchy(IEnumerable<int> entityIds)
        {
            var ids = entityIds.SelectMany(x => GetParents(x)).ToList();
            ids.AddRange(entityIds);

            // The indexer throws KeyNotFoundException for any id this hierarchy does not hold.
            return new Hierarchy<T>(ids.Distinct().Select(x => _entitiesById[x]));
        }
    }
}
