/*
 * Compares an original and a changed list of domain-keyed items and writes the operations that
 * turn the first into the second into a shared diff patch. DiscoverComplexListChanges stores its
 * inputs in fields, then runs three steps in a fixed order. The first step builds key and index
 * maps, the second delegates field-level comparison of items present in both lists, and the third
 * emits remove, add and move or swap operations. A working key list simulates the list as each
 * index operation is applied, so every emitted path refers to the list's state at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Exceptions;
using System.Collections;
using Newtonsoft.Json;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.JsonDiffPatch
{
    public class NorrorelJsonDiffPatchComplexListChangesProcessor
    {
        /// <summary>
        /// Fixed at construction; when false, every reordering is emitted as a move.
        /// </summary>
        private readonly bool _enableSwapOperations;

        private NorrorelJsonDiffPatcher _diffPatcher;
        
        private NorrorelJsonDiffPatch _diffPatch;

        private string _currentPath;

        /// <summary>
        /// Original List
        /// </summary>
        private IList _list1;

        /// <summary>
        /// Changed List 
        /// </summary>
        private IList _list2;

        private Type _listValueType;

        /// <summary>
        /// Domain Ids of _list1
        /// </summary>
        private List<string> _list1DomainKeys;

        /// <summary>
        /// Domain Ids of _list2
        /// </summary>
        private List<string> _list2DomainKeys;

        /// <summary>
        /// Dynamic list used to keep track of operations 
        /// It stores the domain Id's now in the place of the given index
        /// </summary>
        private List<string> _workingListDomainKeys;


        /// <summary>
        /// Domain Id's of _list1 to index in this Array
        /// Used to quickly determine value + index during DiffPatch operations
        /// </summary>
        private Dictionary<string, int> _list1DomainKeyToIndexMap;

        /// <summary>
        /// Domain Id's of _list2 to index in this Array
        /// </summary>
        private Dictionary<string, int> _list2DomainKeyToIndexMap;


        /// <summary>
        /// Indexes of Domain Id's to list within constructor.If exists in _list1, but has become removed in _list2
        /// </summary>
        private Dictionary<string, int> _list1RemovedItemsToIndexMap;


        /// <summary>
        /// Indexes of Domain Id's to list within constructor. If not exists in _list1, but added in _list2
        /// </summary>
        private Dictionary<string, int> _list2AddedItemsToIndexMap;


        public NorrorelJsonDiffPatchComplexListChangesProcessor(bool enableSwapOperations)
        {
            _enableSwapOperations = enableSwapOperations;
        }

        /// <summary>
        /// Entry point, reusable across calls because every derived map is rebuilt from scratch.
        /// The three steps depend on each other: the replace and index steps read the maps that
        /// CalculateIndexMaps builds.
        /// </summary>
        public void DiscoverComplexListChanges(NorrorelJsonDiffPatcher diffPatcher, NorrorelJsonDiffPatch diffPatch, string currentPath, IList list1, IList list2, Type listValueType)
        {
            _diffPatcher = diffPatcher;
            _diffPatch = diffPatch;
            _currentPath = currentPath;
            _list1 = list1;
            _list2 = list2;
            _listValueType = listValueType;
            CalculateIndexMaps();
            CalculateReplaceOperations();
            CalculateIndexOperations();
        }

        private void CalculateIndexMaps()
        {
            _list1DomainKeyToIndexMap = new Dictionary<string, int>();
            _list2DomainKeyToIndexMap = new Dictionary<string, int>();
            _list1DomainKeys = new List<string>();
            _list2DomainKeys = new List<string>();
            _workingListDomainKeys = new List<string>();

            // Items are cast to IHasDomainKey, so each element must implement it. A repeated key
            // makes Dictionary.Add throw, and that error is rethrown as a NorrorelException naming
            // the key.
            for (var i = 0; i < _list1.Count; i++)
            {
                var key = ((IHasDomainKey)_list1[i]).DomainKey;
                try
                {
                    _list1DomainKeyToIndexMap.Add(key, i);
                    _list1DomainKeys.Add(key);
                    // The working list starts as a copy of list1's keys and is then edited in step
                    // with each emitted operation.
                    _workingListDomainKeys.Add(key);
                }
                catch (Exception e)
                {
                    throw new NorrorelException(NorrorelExceptionCode.DiffPatchException, "Unable to add key (duplicate ?) while diffpatching : " + key + "  (Message : " + e.Message);
                }
            }

            for (var i = 0; i < _list2.Count; i++)
            {
                var key = ((IHasDomainKey)_list2[i]).DomainKey;
                try
                {
                    _list2DomainKeyToIndexMap.Add(key, i);
                    _list2DomainKeys.Add(key);
                }
                catch (Exception e)
                {
                    throw new NorrorelException(NorrorelExceptionCode.DiffPatchException, "Unable to add key (duplicate ?) while diffpatching : " + key + "  (Message : " + e.Message);
                }
            }

            // Keys only in list1 count as removed and keep their list1 index; keys only in list2
            // count as added and keep their list2 index.
            _list1RemovedItemsToIndexMap = new Dictionary<string, int>();
            _list2AddedItemsToIndexMap = new Dictionary<string, int>();

            foreach (var pair in _list1DomainKeyToIndexMap)
            {
                if (!_list2DomainKeyToIndexMap.ContainsKey(pair.Key))
                {
                    _list1RemovedItemsToIndexMap.Add(pair.Key, pair.Value);
                }
            }

            foreach (var pair in _list2DomainKeyToIndexMap)
            {
                if (!_list1DomainKeyToIndexMap.ContainsKey(pair.Key))
                {
                    _list2AddedItemsToIndexMap.Add(pair.Key, pair.Value);
                }
            }
        }


        /// <summary>
        /// The field set is resolved once for the element type and reused for every item pair.
        /// </summary>
        private void CalculateReplaceOperations()
        {
            var metaModelclassInfo = _diffPatcher.GetMetaModelClassInfo(_listValueType);
            var fieldInfosToProcess = _diffPatcher.GetFieldsToProcess(metaModelclassInfo);

            foreach (var pair in _list2DomainKeyToIndexMap)
            {

                // Added items have no counterpart to compare and are serialized whole later, so
                // they are skipped here.
                if (_list2AddedItemsToIndexMap.ContainsKey(pair.Key))
                {
                    continue;
                }
                var list1Index = _list1DomainKeyToIndexMap[pair.Key];
                var list2Index = pair.Value;

                var list1Item = _list1[list1Index];
                var list2Item = _list2[list2Index];
                // The item path uses the list1 index, so field changes address each item by its
                // original position.
                var itempath = _currentPath + "/" + list1Index;

                _diffPatcher.DiscoverFieldChanges(_diffPatch, itempath, list1Item, list2Item, fieldInfosToProcess);
            }

        }

        /// <summary>
        /// First remove all deleted items Starting from the last positioned item
        /// Then add all new items
        /// Then move or swap the remaining items into their new position
        /// </summary>
        private void CalculateIndexOperations()
        {
            // Removing from the highest index down keeps lower indexes valid. For example,
            // removing positions 3 and 1 from [A,B,C,D] gives /3 then /1, leaving [A,C].
            foreach (var pair in _list1RemovedItemsToIndexMap.OrderByDescending(x => x.Value))
            {
                _diffPatch.AddRemoveOperation(_currentPath + "/" + pair.Value);
                _workingListDomainKeys.RemoveAt(pair.Value);
            }

            // Inserting in ascending list2 order means each add lands on its final index. After
            // this loop the working list holds exactly list2's keys, only possibly in another
            // order.
            foreach (var pair in _list2AddedItemsToIndexMap.OrderBy(x => x.Value))
            {
                var list2Item = _list2[pair.Value];
                _diffPatch.AddAddOperation(_currentPath + "/" + pair.Value, JsonConvert.SerializeObject(list2Item, _diffPatcher.DiffPatchSettings));
                _workingListDomainKeys.Insert(pair.Value, pair.Key);
            }

            // Walks the target positions from left to right; each position before indexCounter
            // already matches list2. Example: list1 [A,B,C] and list2 [C,A,D] give remove /1 and
            // add /2, leaving [A,C,D]. At position 0, A belongs at 1, so C is taken from working
            // index 1 and becomes [C,A,D] by either a swap or a move.
            var indexCounter = 0;
            while (indexCounter < _workingListDomainKeys.Count)
            {
                var id = _workingListDomainKeys[indexCounter];
                var list2Index = _list2DomainKeyToIndexMap[id];
                if (list2Index != indexCounter)
                {
                    // Finds the key that list2 places at indexCounter. Single succeeds because
                    // list2 indexes are unique and every one of them is present.
                    var id2 = _list2DomainKeyToIndexMap.Single(x => x.Value == indexCounter);
                    var workingIndex = _workingListDomainKeys.IndexOf(id2.Key);
                    // The wanted key cannot sit at or before indexCounter, because those positions
                    // are already settled.
                    Ensure.That(indexCounter < workingIndex, "");

                    // A swap is chosen only when enabled and the current item's destination lies
                    // at or beyond the wanted key's slot, so the item is not sent past its target.
                    // Otherwise a move is used, which shifts the items in between by one.
                    if (list2Index >= workingIndex && _enableSwapOperations)
                    {
                        _diffPatch.AddSwapOperation(_currentPath + "/" + workingIndex, indexCounter);

                        var idtemp = _workingListDomainKeys[workingIndex];
                        _workingListDomainKeys[workingIndex] = _workingListDomainKeys[indexCounter];
                        _workingListDomainKeys[indexCounter] = idtemp;
                    }
                    else
                    {
                        _diffPatch.AddMoveOperation(_currentPath + "/" + workingIndex, indexCounter);
                        _workingListDomainKeys.RemoveAt(workingIndex);
                        _workingListDomainKeys.Insert(indexCounter, id2.Key);
                    }
                }

                indexCounter++;
            }
        }
    }
}
