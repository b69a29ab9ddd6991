/*
 * Computes the differences between two instances of the same meta-model class as a list of
 * replace, add and remove operations, and applies such a list back onto an object. GetChanges
 * walks the fields chosen by GetFieldsToProcess, recursing into nested objects and comparing lists
 * by position or through the complex-list processor; each operation's path is built from field
 * names and list indexes, and its value is JSON text. ApplyPatch turns each path into a queue of
 * segments, and ApplyPatchOperations consumes the front segment at each level, either setting a
 * field directly or grouping deeper operations by field and descending into objects and lists.
 * Values are serialized with settings chosen by the mode and deserialized with the default
 * converters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.JsonDiffPatch;
using Norrorel.Framework.Serialization;
using Norrorel.Framework.Tracking;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Norrorel.Framework.JsonDiffPatch
{
  public class NorrorelJsonDiffPatcher : INorrorelJsonDiffPatcher
  {
    /// <summary>
    /// Selects which fields are compared (see GetFieldsToProcess), and in SkipDefaultValues mode
    /// lets a null on one side and a default on the other count as unchanged.
    /// </summary>
    private readonly NorrorelJsonMode _mode;
    /// <summary>
    /// Only passed on to the complex-list change processor; the apply side handles swap operations
    /// whatever this is set to.
    /// </summary>
    private readonly bool _enableSwapOperations;
    /// <summary>
    /// When set, GuardProtectedField makes applying any operation that touches a protected field
    /// throw.
    /// </summary>
    private readonly bool _guardProtectedFieldChanges;

    /// <summary>
    /// Serializer settings for the mode, used to write operation values while diffing.
    /// </summary>
    internal JsonSerializerSettings DiffPatchSettings { get; }
    /// <summary>
    /// Default converters, used to read operation values back while applying a patch.
    /// </summary>
    private readonly JsonConverter[] _converters;

    /// <summary>
    /// Default mode, protected-field guard off, swap operations on.
    /// </summary>
    public NorrorelJsonDiffPatcher() : this(NorrorelJsonMode.Default, false)
    {
    }

    public NorrorelJsonDiffPatcher(NorrorelJsonMode mode, bool guardProtectedFieldChanges, bool enableSwapOperations = true)
    {
      _mode = mode;
      _enableSwapOperations = enableSwapOperations;
      _guardProtectedFieldChanges = guardProtectedFieldChanges;
      DiffPatchSettings = NorrorelJsonSettings.GetSettingsForMode(mode);
      _converters = NorrorelJsonSettings.GetDefaultConverters().ToArray();
    }

    /// <summary>
    /// Both arguments must be non-null and resolve to the same meta-model class info, or Ensure
    /// throws; the walk starts with an empty path, so top-level operation paths look like "/Field".
    /// </summary>
    public NorrorelJsonDiffPatch GetChanges<T>(T original, T dirty) where T : IMetaModelObject
    {
      var result = new NorrorelJsonDiffPatch();
      // The message is a lambda, so result.Count is read only when the timer evaluates the
      // message, not when the timer is created.
      using (new StopWatchTimer(() => $"NorrorelJsonDiffPatch.GetChanges on object '{typeof(T).Name}' yielded DiffPatch with {result.Count} operations", NorrorelTrackCategory.DiffPatch, (NorrorelTrackProperties)null))
      {
        MetaModelClassInfo classinfo = GetMetaModelClassInfo(original?.GetType());
        MetaModelClassInfo Equalclassinfo = GetMetaModelClassInfo(dirty?.GetType());
        Ensure.Equal(classinfo, Equalclassinfo, $"Can only call NorrorelJsonDiffPatcher.GetChanges on equals object types : '{original?.GetType().Name}' vs '{dirty?.GetType().Name}'");
        IList<MetaModelFieldInfo> fieldInfos = GetFieldsToProcess(classinfo);
        DiscoverFieldChanges(result, "", original, dirty, fieldInfos);
        return result;
      }
    }

    /// <summary>
    /// Recursive worker that is also reachable from the complex-list processor, which is handed
    /// this instance; each nested level appends "/FieldName" to the path.
    /// </summary>
    internal void DiscoverFieldChanges(NorrorelJsonDiffPatch diffPatch, string path, object original, object dirty, IList<MetaModelFieldInfo> fieldInfos)
    {
      if (original == null && dirty == null) return;
      // Exactly one side is null: the whole value at path is replaced with the serialized dirty
      // side, which is the JSON literal null when dirty is the null one.
      if (original == null ^ dirty == null)
      {
        diffPatch.AddReplaceOperation(path ?? "", JsonConvert.SerializeObject(dirty, DiffPatchSettings));
      }
      foreach (MetaModelFieldInfo fieldinfo in fieldInfos)
      {
        var value1 = fieldinfo.FieldPropInfo.GetValue(original);
        var value2 = fieldinfo.FieldPropInfo.GetValue(dirty);
        // Despite its name, this is true only when both values are null, and such a field has no
        // change.
        bool eitherIsNull = (value1 == null && value2 == null);
        bool originalOrDirtyIsNull = (value1 == null) ^ (value2 == null);
        if (eitherIsNull) continue;

        if (originalOrDirtyIsNull)
        {
          // In SkipDefaultValues mode, a null against a default-only value counts as equal; for
          // example, a nullable int field going from null to 0 emits nothing.
          if (_mode == NorrorelJsonMode.SkipDefaultValues && HoldsOnlyDefaultValues(value1 ?? value2)) continue;
          // value2 may be the null side, in which case the operation value is the JSON literal
          // null.
          diffPatch.AddReplaceOperation(path + "/" + fieldinfo.FieldName, JsonConvert.SerializeObject(value2, DiffPatchSettings));
          continue;
        }

        switch (fieldinfo.JsonValueKind)
        {
          case MetaModelJsonValueKind.SimpleType:
            // The static object.Equals compares boxed values through their own Equals, so two
            // boxed 5s count as equal.
            if (!Equals(value1, value2)) diffPatch.AddReplaceOperation(path + "/" + fieldinfo.FieldName, JsonConvert.SerializeObject(value2, DiffPatchSettings));
            break;
          case MetaModelJsonValueKind.ComplextType:
            MetaModelClassInfo classinfo = GetMetaModelClassInfo(fieldinfo.Type);
            IList<MetaModelFieldInfo> childFieldInfos = GetFieldsToProcess(classinfo);
            // Both values are non-null here, so the recursion compares the nested fields under the
            // extended path.
            DiscoverFieldChanges(diffPatch, path + "/" + fieldinfo.FieldName, value1, value2, childFieldInfos);
            break;
          case MetaModelJsonValueKind.SimpleListType:
            DiscoverSimpleListChanges(diffPatch, path + "/" + fieldinfo.FieldName, (IList)value1, (IList)value2, fieldinfo.JsonListValueType);
            break;
          case MetaModelJsonValueKind.ComplexListType:
            // A new processor is created for each list field and is handed this patcher, the
            // operation list and the element type.
            NorrorelJsonDiffPatchComplexListChangesProcessor processor = new(_enableSwapOperations);
            processor.DiscoverComplexListChanges(this, diffPatch, path + "/" + fieldinfo.FieldName, (IList)value1, (IList)value2, fieldinfo.JsonListValueType);
            break;
          case MetaModelJsonValueKind.EnumerableType:
            // Enumerables are compared by their serialized JSON text and, if the text differs,
            // replaced as a whole.
            DiscoverEnumerableChanges(diffPatch, path + "/" + fieldinfo.FieldName, (IEnumerable)value1, (IEnumerable)value2);
            break;
          default:
            throw new NorrorelException(NorrorelExceptionCode.DiffPatchException, $"Unknown MetaModelJsonValueKind in DiffPatcher : {fieldinfo.JsonValueKind} ");
        }
      }
    }

    private bool HoldsOnlyDefaultValues(object value)
    {
      var type = value.GetType();
      // Value types are compared with their zero-initialized instance.
      if (type.IsValueType) return value.Equals(Activator.CreateInstance(type));
      // Other types count as default only if they serialize to an empty JSON object under the
      // mode's settings, so strings and lists never do.
      return JsonConvert.SerializeObject(value, DiffPatchSettings) == "{}";
    }

    private void DiscoverEnumerableChanges(NorrorelJsonDiffPatch diffPatch, string path, IEnumerable coll1, IEnumerable coll2)
    {
      var str1 = JsonConvert.SerializeObject(coll1, DiffPatchSettings);
      var str2 = JsonConvert.SerializeObject(coll2, DiffPatchSettings);
      if (str1 != str2) diffPatch.AddReplaceOperation(path ?? "", str2);
    }

    /// <summary>
    /// Compares by position. Shared indexes get replace operations, extra dirty items become add
    /// operations in ascending index, and surplus original items become remove operations from the
    /// highest index down, so removing them one by one never shifts an index still to be removed.
    /// For example, [1,2,3] to [1,5] gives replace /1 = 5, then remove /2.
    /// </summary>
    private void DiscoverSimpleListChanges(NorrorelJsonDiffPatch diffPatch, string path, IList coll1, IList coll2, Type valueType)
    {
      int coll1Length = coll1.Count;
      int coll2Length = coll2.Count;
      int leastAmount = Math.Min(coll1Length, coll2Length);
      for (var i = 0; i < leastAmount; i++)
      {
        var val1 = coll1[i];
        var val2 = coll2[i];
        if (!Equals(val1, val2))
        {
          diffPatch.AddReplaceOperation($"{path}/{i}", JsonConvert.SerializeObject(val2, DiffPatchSettings));
        }
      }
      if (coll1Length == coll2Length) return;

      if (coll2Length > coll1Length)
      {
        for (var i = leastAmount; i < coll2Length; i++)
        {
          var val2 = coll2[i];
          diffPatch.AddAddOperation($"{path}/{i}", JsonConvert.SerializeObject(val2, DiffPatchSettings));
        }

      }
      else
      {
        for (int i = coll1Length - 1; i >= leastAmount; i--)
        {
          diffPatch.AddRemoveOperation($"{path}/{i}");
        }
      }
    }

    internal IList<MetaModelFieldInfo> GetFieldsToProcess(MetaModelClassInfo classinfo)
    {
      // Starts from every field that is neither JSON-ignored nor marked to skip diff-patching,
      // then narrows the set by mode; any other mode keeps this base set.
      IEnumerable<MetaModelFieldInfo> result = classinfo.FieldInfos.Values.Where(x => !x.IsJsonIgnoredField && !x.IgnoreWhenDiffPatching);
      if (_mode == NorrorelJsonMode.OnlyDatabaseFieldsAndFilterEmptyBlobValues)
      {
        result = result.Where(x => x.IsDatabaseField);
      }
      if (_mode == NorrorelJsonMode.OnlyDatabaseFieldsAndParticatesInChanges)
      {
        result = result.Where(x => x.IsDatabaseField || x.ParticipatesInHasChanges);
      }
      if (_mode == NorrorelJsonMode.IgnoreDoNotSendToClientFields)
      {
        result = result.Where(x => !x.IsDoNotSendToClientField);
      }
      return result.ToList();
    }

    internal MetaModelClassInfo GetMetaModelClassInfo(Type type)
    {
      Ensure.NotNull(type, "Cannot use DiffPatcher on null objects");
      // The lookup uses the type's short Name, not its namespace-qualified name; a null type or a
      // class unknown to the meta-model makes Ensure throw.
      var classinfo = NorrorelMetaModel.GetClassInfo(type.Name);
      Ensure.NotNull(classinfo, "Cannot use DiffPatcher on class not known to the NorrorelMetaModel : '" + type.Name + "'");

      return classinfo;
    }

    public void ApplyPatch<T>(T objectToPatch, NorrorelJsonDiffPatch diffPatch) where T : IMetaModelObject
    {
      using (new StopWatchTimer($"NorrorelJsonDiffPatch.ApplyPatch", NorrorelTrackCategory.DiffPatch, (string)null))
      {
        // A null or empty patch does nothing.
        if (diffPatch.IsNullOrEmpty()) return;
        // Applying a patch consumes these queues, so they are rebuilt here on every call, which
        // also lets the same patch object be applied again.
        diffPatch.ForEach(x => x.InitWorkingPath());
        ApplyPatchOperations(objectToPatch, diffPatch);
      }
    }

    /// <summary>
    /// Each level sees paths relative to objectToPatch: one remaining segment means set that field
    /// directly, and more means the first segment names a nested object or list.
    /// </summary>
    private void ApplyPatchOperations(object objectToPatch, IList<NorrorelJsonDiffPatchOperation> patchOperations, MetaModelClassInfo prefetchedClassinfo = null)
    {
      MetaModelClassInfo classinfo = prefetchedClassinfo ?? GetMetaModelClassInfo(objectToPatch?.GetType());

      var justSetFields = patchOperations.Where(x => x.CurrentWorkingPath.Count == 1).ToList();
      var complexChildren = patchOperations.Where(x => x.CurrentWorkingPath.Count > 1).ToList();

      foreach (NorrorelJsonDiffPatchOperation patchOperation in justSetFields)
      {
        MetaModelFieldInfo fieldToPatch = classinfo.GetFieldInfo(patchOperation.CurrentWorkingPath.Peek());
        ApplySimplePatchOperation(objectToPatch, fieldToPatch, patchOperation);
      }

      // Operations for the same field are grouped, so each nested object or list is read and
      // visited once.
      foreach (IGrouping<string, NorrorelJsonDiffPatchOperation> complexOperationGrouping in complexChildren.GroupBy(x => x.CurrentWorkingPath.Peek()))
      {
        string fieldToPatchName = complexOperationGrouping.Key;
        MetaModelFieldInfo fieldToPatch = classinfo.GetFieldInfo(fieldToPatchName);
        object objectValueToPatch = fieldToPatch.FieldPropInfo.GetValue(objectToPatch);

        // Dropping the field-name segment leaves the next segment, a field name or a list index,
        // at the front of each queue for the child level.
        complexOperationGrouping.ForEach(x => x.CurrentWorkingPath.Dequeue());
        // A protected container field is refused before any of its nested changes are applied.
        GuardProtectedField(fieldToPatch);

        switch (fieldToPatch.JsonValueKind)
        {
          case MetaModelJsonValueKind.ComplextType:
            // A null nested object fails in GetMetaModelClassInfo through Ensure.NotNull.
            ApplyPatchOperations(objectValueToPatch, complexOperationGrouping.ToList());
            break;
          case MetaModelJsonValueKind.SimpleListType:
            ApplySimpleListPatchOperations((IList)objectValueToPatch, complexOperationGrouping.ToList(), fieldToPatch.JsonListValueType);
            break;
          case MetaModelJsonValueKind.ComplexListType:
            ApplyComplexListPatchOperations((IList)objectValueToPatch, complexOperationGrouping.ToList(), fieldToPatch.JsonListValueType);
            break;
          // Enumerable fields are diffed only as whole-field replaces; those carry a single path
          // segment, so they go through justSetFields and never reach this switch.
          default:
            throw new NorrorelException(NorrorelExceptionCode.DiffPatchException, $"Could not handle JsonValueKind '{fieldToPatch.JsonValueKind}' for Patchoperation on '{fieldToPatchName}'");
        }
      }
    }

    private void ApplySimplePatchOperation(object objectToPatch, MetaModelFieldInfo fieldToPatch, NorrorelJsonDiffPatchOperation patchOperation)
    {
      GuardProtectedField(fieldToPatch);

      // The JSON text is read as the field's declared type, using the default converters.
      object valueToSet = JsonConvert.DeserializeObject(patchOperation.Value, fieldToPatch.Type, _converters);
      fieldToPatch.FieldPropInfo.SetValue(objectToPatch, valueToSet);
    }

    /// <summary>
    /// Follows the order in which DiscoverSimpleListChanges emits operations: replacements at
    /// existing indexes, then removals from the highest index down, then additions appended in
    /// their listed order, which puts them back at the trailing positions the diff gave them.
    /// </summary>
    private void ApplySimpleListPatchOperations(IList listToPatch, IList<NorrorelJsonDiffPatchOperation> patchOperations, Type listValueType)
    {
      // Notifications are suspended for the whole batch and re-enabled once; modified is set only
      // by removals or additions.
      var collection = listToPatch as INorrorelObservableCollection;
      collection?.DisableNotification();
      bool modified = false;

      // The parent has already dropped the field-name segment, so the front segment is now the
      // list index.
      patchOperations.ForEach(x => x.InitCurrentIndex());

      foreach (var replacePatchOperation in patchOperations.Where(x => x.Operation == NorrorelJsonDiffPatchOperationType.replace))
      {
        listToPatch[replacePatchOperation.CurrentIndex] = JsonConvert.DeserializeObject(replacePatchOperation.Value, listValueType, _converters);
      }
      // Descending order matters: removing /2 and then /1 from [a,b,c] leaves [a], whereas
      // ascending order would ask for index 2 of a two-item list.
      foreach (var removePatchOperation in patchOperations.Where(x => x.Operation == NorrorelJsonDiffPatchOperationType.remove).OrderByDescending(x => x.CurrentIndex))
      {
        listToPatch.RemoveAt(removePatchOperation.CurrentIndex);
        modified = true;
      }
      foreach (var addPatchOperation in patchOperations.Where(x => x.Operation == NorrorelJsonDiffPatchOperationType.add))
      {
        listToPatch.Add(JsonConvert.DeserializeObject(addPatchOperation.Value, listValueType, _converters));
        modified = true;
      }

      collection?.EnableNotification(modified);
    }

    /// <summary>
    /// Each operation arrives with the element index at the front of its queue, and the element
    /// type must implement IHasDomainKey.
    /// </summary>
    private void ApplyComplexListPatchOperations(IList listToPatch, IList<NorrorelJsonDiffPatchOperation> patchOperations, Type listValueType)
    {
      Ensure.That(listValueType.Is<IHasDomainKey>(false), "Complex list elements must be IHasDomainKey");

      var collection = listToPatch as INorrorelObservableCollection;
      collection?.DisableNotification();
      bool modified = false;

      Dictionary<string, int> listDomainKeys = new Dictionary<string, int>();
      for (int i = 0; i < listToPatch.Count; i++)
      {
        listDomainKeys[((IHasDomainKey)listToPatch[i]).DomainKey] = i;
      }
      // Fetched once and passed down, so nested operations on each element skip the per-object
      // class lookup.
      MetaModelClassInfo classinfo = NorrorelMetaModel.GetClassInfo(listValueType);

      //First complex updates of existing elements
      patchOperations.ForEach(x => x.InitCurrentIndex());

      List<NorrorelJsonDiffPatchOperation> justSetFields = patchOperations.Where(x => x.CurrentWorkingPath.Count == 1).ToList();

      // Nested field changes are applied at the current indexes, before any removal, insertion or
      // move can shift elements.
      foreach (var complexOperationGrouping in patchOperations.Where(x => x.CurrentWorkingPath.Count > 1).ToList().GroupBy(x => x.CurrentIndex))
      {
        object objectValueToPatch = listToPatch[complexOperationGrouping.Key];
        // Removes the index segment, so the element level sees field names at the front.
        complexOperationGrouping.ForEach(x => x.CurrentWorkingPath.Dequeue());
        ApplyPatchOperations(objectValueToPatch, complexOperationGrouping.ToList(), classinfo);
      }

      foreach (var patchOperation in justSetFields.Where(x => x.Operation == NorrorelJsonDiffPatchOperationType.replace))
      {
        listToPatch[patchOperation.CurrentIndex] = JsonConvert.DeserializeObject(patchOperation.Value, listValueType, _converters);
      }

      foreach (var patchOperation in justSetFields.Where(x => x.Operation == NorrorelJsonDiffPatchOperationType.remove).OrderByDescending(x => x.CurrentIndex))
      {
        listToPatch.RemoveAt(patchOperation.CurrentIndex);
        modified = true;
      }
      foreach (var patchOperation in justSetFields.Where(x => x.Operation == NorrorelJsonDiffPatchOperationType.add).OrderBy(x => x.CurrentIndex)) //increasing order here is important, we assume inserting starting at the lowest index
      {
        // For example, inserting x at 1 and y at 3 into [a,b,c] gives [a,x,b,c] and then
        // [a,x,b,y,c], which leaves each item at its target index.
        listToPatch.Insert(patchOperation.CurrentIndex, JsonConvert.DeserializeObject(patchOperation.Value, listValueType, _converters));
        modified = true;
      }
      foreach (var patchOperation in justSetFields.Where(x => x.Operation == NorrorelJsonDiffPatchOperationType.move || x.Operation == NorrorelJsonDiffPatchOperationType.swap))
      {//Move/swap ops always assume from high to low
        // Value holds the target index, which must be lower than the operation's own index, or
        // Ensure.That throws.
        int insertIndex = Convert.ToInt32((patchOperation.Value));
        Ensure.That(insertIndex < patchOperation.CurrentIndex, "");
        object moveObject = listToPatch[patchOperation.CurrentIndex];
        if (patchOperation.Operation == NorrorelJsonDiffPatchOperationType.move)
        {
          // For example, moving /3 to 1 in [a,b,c,d] removes d and inserts it at 1, giving
          // [a,d,b,c]; the items in between shift up by one.
          listToPatch.RemoveAt(patchOperation.CurrentIndex);
          listToPatch.Insert(insertIndex, moveObject);
        }
        else
        {
          // A swap exchanges just the two slots; for example, /3 with 1 turns [a,b,c,d] into
          // [a,d,c,b].
          listToPatch[patchOperation.CurrentIndex] = listToPatch[insertIndex];
          listToPatch[insertIndex] = moveObject;
        }
        modified = true;
      }

      collection?.EnableNotification(modified);
    }

    /// <summary>
    /// Called for each direct field set and for each container field before the patcher descends
    /// into it.
    /// </summary>
    private void GuardProtectedField(MetaModelFieldInfo fieldinfo)
    {
      if (_guardProtectedFieldChanges && fieldinfo.IsProtectedField)
      {
        throw new NorrorelException(NorrorelExceptionCode.DiffPatchException, "The protectedfield '" + fieldinfo.FullName + "' should not have changed at this point !");
      }
    }
  }
}
