/*
 * Collects and removes the references that blob values on domain objects hold to other domain
 * objects, driven by field metadata from NorrorelMetaModel. Gathering goes from a domain object
 * (or a batch of them) to each selected field, then to the IBlob overload. That overload hands off
 * to a custom implementation, a collection walker or a single-object walker. The walkers group
 * foreign key ids per referenced domain type under the top-level field name and recurse into
 * nested blob fields. Removal uses the same dispatch order, applies each field's delete action in
 * place and returns how many references it dropped or cleared.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.DomainMetaModel;

public static class BlobReferenceHelper
{
    /// <summary>
    /// Batch form that returns one entry per input object, including objects with no references,
    /// and walks only blob-typed database fields of the given domain type's metadata. Unlike the
    /// single-object overload, it does not check IHasCustomBlobReferences on the domain objects
    /// themselves.
    /// </summary>
    public static Dictionary<IDomainObject, EntityBlobReferenceCollection> GetBlobReferences(
        this IEnumerable<IDomainObject> domainObjects, NorrorelDomainType domainType,
        IEnumerable<string> onlyForFieldNames)
    {
        // Null or empty input gives an empty dictionary, not null.
        if (domainObjects.IsNullOrEmpty())
        {
            return new Dictionary<IDomainObject, EntityBlobReferenceCollection>();
        }

        var domainObjectReferences = NorrorelMetaModel.GetClassInfo(domainType);
        // The input objects themselves are the keys, so an object that appears twice makes
        // ToDictionary throw an ArgumentException.
        var domainObjectFieldBlobReferencesLookup = domainObjects.ToDictionary(x => x, x => new EntityBlobReferenceCollection());

        // A null filter is treated as empty, and an empty filter selects every field.
        var onlyForFieldsHashSet = new HashSet<string>(onlyForFieldNames ?? new List<string>());

        // The filter is matched against each field info's FieldName. For example, ["Attachments"]
        // keeps only that field, and names that match nothing are silently ignored.
        var fieldsToProcess = !onlyForFieldsHashSet.Any()
            ? domainObjectReferences.FieldInfos.Values
            : domainObjectReferences.FieldInfos.Where(x => onlyForFieldsHashSet.Contains(x.Value.FieldName)).Select(x => x.Value);

        foreach (var field in fieldsToProcess.Where(x => x.Type.Is<IBlob>() && x.IsDatabaseField))
        {
            foreach (var keyToMerge in domainObjectFieldBlobReferencesLookup.Keys)
            {
                // A null value, or one that is not an IBlob, becomes null through the `as` cast,
                // and the IBlob overload returns null for it, so it is skipped below.
                var blobReferences = (field.FieldPropInfo.GetValue(keyToMerge) as IBlob).GetBlobReferences(field.FieldName);

                if (!blobReferences.IsNullOrEmpty())
                {
                    domainObjectFieldBlobReferencesLookup[keyToMerge].Merge(blobReferences);
                }
            }
        }

        return domainObjectFieldBlobReferencesLookup;
    }

    /// <summary>
    /// Single-object form, where null in gives null out. Custom implementations supply everything
    /// themselves: they are called with a null field name and the field filter is not applied.
    /// Otherwise fields are chosen by RefMapId != -1 rather than by the IBlob and database-field
    /// test used in the batch overload.
    /// </summary>
    public static EntityBlobReferenceCollection GetBlobReferences(this IDomainObject domainObject, IEnumerable<string> onlyForFieldNames = null)
    {
        if (domainObject == null)
        {
            return null;
        }

        if (domainObject is IHasCustomBlobReferences domainObjectWithCustomBlobReferences)
        {
            // Specifics are defined in domainObject, so nothing really to do
            return domainObjectWithCustomBlobReferences.GetCustomBlobReferences(null);
        }

        var domainObjectReferences = NorrorelMetaModel.GetClassInfo(domainObject);
        var resultForEntities = new EntityBlobReferenceCollection();

        var onlyForFieldsHashSet = new HashSet<string>(onlyForFieldNames ?? new List<string>());

        var fieldsToProcess = !onlyForFieldsHashSet.Any()
            ? domainObjectReferences.FieldInfos.Values
            : domainObjectReferences.FieldInfos.Where(x => onlyForFieldsHashSet.Contains(x.Value.FieldName)).Select(x => x.Value);

        foreach (var field in fieldsToProcess.Where(x => x.RefMapId != -1))
        {
            // Non-blob or null field values turn into null here and contribute nothing.
            var entityBlobReferenceCollection = (field.FieldPropInfo.GetValue(domainObject) as IBlob).GetBlobReferences(field.FieldName);

            if (!entityBlobReferenceCollection.IsNullOrEmpty())
            {
                resultForEntities.Merge(entityBlobReferenceCollection);
            }
        }

        return resultForEntities;
    }

    /// <summary>
    /// Dispatches one blob value. `fieldname` is the top-level domain field name, and it labels
    /// every reference found, including references found in nested blobs. A custom implementation
    /// is checked first, so a collection that also implements IHasCustomBlobReferences uses its
    /// custom logic, and a null custom result is replaced by an empty collection.
    /// </summary>
    public static EntityBlobReferenceCollection GetBlobReferences(this IBlob blob, string fieldname)
    {
        if (blob == null)
        {
            return null;
        }

        if (blob is IHasCustomBlobReferences withCustomBlobReferences)
        {
            return withCustomBlobReferences.GetCustomBlobReferences(fieldname) ?? new EntityBlobReferenceCollection();
        }

        if (blob is IBlobValueCollection coll)
        {
            return GetBlobReferencesForBlobCollection(coll, fieldname);
        }

        return GetBlobReferencesForBlobObject(blob, fieldname);
    }

    /// <summary>
    /// Reads T from IBlobValueCollection&lt;T&gt; to get the item metadata, then gathers ids field
    /// by field across the non-empty items. For example, items with CustomerId 3, null and 8 give
    /// the Customer type the ids {3, 8}.
    /// </summary>
    private static EntityBlobReferenceCollection GetBlobReferencesForBlobCollection(IBlobValueCollection coll, string fieldname)
    {
        // A collection that does not implement the generic interface has no item type whose
        // metadata could be read.
        var genericTypeArg = coll.GetType().GetGenericTypeArgumentFor(typeof(IBlobValueCollection<>));
        Ensure.NotNull(genericTypeArg, "The collection should derive from IBlobValueCollection<T>");

        // No need to look at empty items
        var notEmptyColl = coll.WithoutEmpty();

        var objectRefs = NorrorelMetaModel.GetClassInfo(genericTypeArg);

        var result = new EntityBlobReferenceCollection();

        foreach (var field in objectRefs.FieldInfos.Values)
        {
            if (field.IsForeignKey && field.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyId)
            {
                // `continue` also skips the nested-blob check further down for this field.
                if (field.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.Ignore)
                {
                    continue;
                }

                var foreignKeyRefs = new ForeignKeyReferenceCollection();

                foreach (var item in notEmptyColl)
                {
                    var fieldValue = field.FieldPropInfo.GetValue(item);

                    if (fieldValue != null)
                    {
                        // The cast requires the foreign key property to hold an int, and items
                        // whose id is null are left out.
                        foreignKeyRefs.AddReference((int)fieldValue, field.ForeignKeyDeleteAction);
                    }
                }

                var foreignType = field.ForeignObjectType;
                result.Merge(fieldname, NorrorelDomainType.GetByType(foreignType), foreignKeyRefs);
            }

            if (field.IsForeignKey && field.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyIdVariableType)
            {
                if (field.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.Ignore)
                {
                    continue;
                }

                var foreignKeyRefsDict = new Dictionary<NorrorelDomainType, ForeignKeyReferenceCollection>();

                // Every possible target type gets a bucket up front, so each one is merged into
                // the result even when no item references it.
                foreach (var type in field.ForeignObjectPossibleVariableTypes)
                {
                    foreignKeyRefsDict.GetOrAddValueForKey(NorrorelDomainType.GetByType(type), () => new());
                }

                foreach (var item in notEmptyColl)
                {
                    var fieldValue = field.FieldPropInfo.GetValue(item);

                    if (fieldValue != null)
                    {
                        // Each item's stored type name chooses the bucket its id goes into, so one
                        // field can add ids under several domain types.
                        var refType = NorrorelDomainType.GetByName(field.ForeignTypeNamePropInfo.GetValue(item) as string);
                        Ensure.NotNull(refType, "Unexpected null value when getting the domainType for the variable foreign key");

                        foreignKeyRefsDict.GetValueForKey(refType).AddReference((int)fieldValue, field.ForeignKeyDeleteAction);
                    }
                }

                foreach (var kvp in foreignKeyRefsDict)
                {
                    result.Merge(fieldname, kvp.Key, kvp.Value);
                }
            }

            // Nested blobs are searched with the same top-level field name, so their references
            // are attributed to the outer field.
            if (field.Type.Is<IBlob>() && field.FieldPropInfo.CanWrite)
            {
                foreach (var item in notEmptyColl)
                {
                    var blobReferences = (field.FieldPropInfo.GetValue(item) as IBlob).GetBlobReferences(fieldname);
                    result.Merge(blobReferences);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Single-object walker. Unlike the collection path, foreign key buckets are collected in
    /// refsDict and merged once at the end, after the results of nested blobs.
    /// </summary>
    private static EntityBlobReferenceCollection GetBlobReferencesForBlobObject(IBlob blob, string fieldname)
    {
        var result = new EntityBlobReferenceCollection();

        var refsDict = new Dictionary<NorrorelDomainType, ForeignKeyReferenceCollection>();

        var objectRefs = NorrorelMetaModel.GetClassInfo(blob);

        foreach (var field in objectRefs.FieldInfos.Values)
        {
            if (field.IsForeignKey && field.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyId)
            {
                if (field.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.Ignore)
                {
                    continue;
                }

                var fieldValue = field.FieldPropInfo.GetValue(blob);
                var type = NorrorelDomainType.GetByType(field.ForeignObjectType);
                // The bucket is created before the null check, so the referenced type appears in
                // the result even when this object's id is null.
                var foreignKeyRefs = refsDict.GetOrAddValueForKey(type, () => new());

                if (fieldValue == null)
                {
                    continue;
                }

                foreignKeyRefs.AddReference((int)fieldValue, field.ForeignKeyDeleteAction);
            }

            if (field.IsForeignKey && field.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyIdVariableType)
            {
                if (field.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.Ignore)
                {
                    continue;
                }

                foreach (var type in field.ForeignObjectPossibleVariableTypes)
                {
                    var variableFkType = NorrorelDomainType.GetByType(type);

                    refsDict.GetOrAddValueForKey(variableFkType, () => new());
                }

                var fieldValue = field.FieldPropInfo.GetValue(blob);
                // The type name is resolved even when the id is null, so it must name a known
                // domain type in every case.
                var refType = NorrorelDomainType.GetByName(field.ForeignTypeNamePropInfo.GetValue(blob) as string);
                Ensure.NotNull(refType, "The VariableFK NorrorelDomainType cannot be null !");

                var foreignKeyRefs = refsDict.GetOrAddValueForKey(refType, () => new());

                if (fieldValue == null)
                {
                    continue;
                }

                foreignKeyRefs.AddReference((int)fieldValue, field.ForeignKeyDeleteAction);
            }

            // Unlike the collection walker, this branch does not require the property to be
            // writable.
            if (field.Type.Is<IBlob>())
            {
                var entityBlobReferenceCollection = (field.FieldPropInfo.GetValue(blob) as IBlob).GetBlobReferences(fieldname);

                if (!entityBlobReferenceCollection.IsNullOrEmpty())
                {
                    result.Merge(entityBlobReferenceCollection);
                }
            }
        }

        // Fields that point at the same type share one bucket. For example, two Customer foreign
        // keys holding 3 and 5 end up merged as {3, 5}.
        foreach (var kvp in refsDict)
        {
            result.Merge(fieldname, kvp.Key, kvp.Value);
        }

        return result;
    }

    /// <summary>
    /// The target is identified by its runtime type and Id, so refToRemove must not be null.
    /// </summary>
    public static void RemoveBlobReference(this IDomainObject domainObject, IDomainObject refToRemove)
    {
        RemoveBlobReference(domainObject, NorrorelDomainType.GetByType(refToRemove.GetType()), refToRemove.Id);
    }

    /// <summary>
    /// Removes matches in place across the writable blob fields, discarding the per-blob counts; a
    /// null domain object is a no-op.
    /// </summary>
    public static void RemoveBlobReference(this IDomainObject domainObject, NorrorelDomainType domaintypeToRemove, int idToRemove)
    {
        if (domainObject == null)
        {
            return;
        }

        var domainObjectReferences = NorrorelMetaModel.GetClassInfo(domainObject);

        foreach (var field in domainObjectReferences.FieldInfos.Values)
        {
            if (field.Type.Is<IBlob>() && field.FieldPropInfo.CanWrite)
            {
                RemoveBlobReference(field.FieldPropInfo.GetValue(domainObject) as IBlob, domaintypeToRemove, idToRemove);
            }
        }
    }

    public static int RemoveBlobReference(this IBlob blob, IDomainObject refToRemove)
    {
        return RemoveBlobReference(blob, NorrorelDomainType.GetByType(refToRemove.GetType()), refToRemove.Id);
    }

    /// <summary>
    /// Returns the number of references removed or cleared, which is 0 for a null blob, and uses
    /// the same dispatch order as gathering.
    /// </summary>
    public static int RemoveBlobReference(this IBlob blob, NorrorelDomainType domaintypeToRemove, int idToRemove)
    {
        if (blob == null)
        {
            return 0;
        }

        if (blob is IHasCustomBlobReferences withCustomBlobReferences)
        {
            return withCustomBlobReferences.RemoveCustomBlobReference(domaintypeToRemove, idToRemove);
        }

        if (blob is IBlobValueCollection coll)
        {
            return RemoveBlobReferenceFromCollection(coll, domaintypeToRemove, idToRemove);
        }

        return RemoveBlobReferenceFromBlobObject(blob, domaintypeToRemove, idToRemove);
    }

    /// <summary>
    /// In this walker the count includes deleted rows and nested removals, but ids cleared by the
    /// Nullable action are not counted.
    /// </summary>
    private static int RemoveBlobReferenceFromCollection(IBlobValueCollection coll, NorrorelDomainType domaintypeToRemove, int idToRemove)
    {
        var recursiveRemoved = 0;

        var genericTypeArg = coll.GetType().GetGenericTypeArgumentFor(typeof(IBlobValueCollection<>));
        Ensure.NotNull(genericTypeArg, "The collection should derive from BlobValueCollection<T>");

        var objectRefs = NorrorelMetaModel.GetClassInfo(genericTypeArg);

        foreach (var field in objectRefs.FieldInfos.Values)
        {
            if (field.IsForeignKey)
            {
                // A fixed-type key is kept only when its foreign type matches the list object type
                // of the domain type being removed. Variable-type keys pass this check and are
                // filtered item by item below.
                if ((field.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyId && field.ForeignObjectType != domaintypeToRemove.ListObjectType)
                    || field.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.Ignore)
                {
                    continue;
                }

                // Rows are only collected here and removed after the loop, so the collection is
                // not changed while it is being enumerated.
                var removeRefsList = new List<object>();

                foreach (var item in coll)
                {
                    if (field.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyIdVariableType
                        && NorrorelDomainType.GetByName(field.ForeignTypeNamePropInfo.GetValue(item) as string) != domaintypeToRemove)
                    {
                        continue;
                    }

                    // `as int?` yields null for a null or non-int value, so such items never
                    // match.
                    var fieldValue = field.FieldPropInfo.GetValue(item) as int?;
                    if (fieldValue is { } && fieldValue.Value == idToRemove)
                    {
                        if (field.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.DeleteBlobRow)
                        {
                            removeRefsList.Add(item);
                        }
                        else if (field.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.Nullable)
                        {
                            field.FieldPropInfo.SetValue(item, null);
                        }
                        else if (field.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.Blocking)
                        {
                            // Throwing here happens before the collected rows are removed, but any
                            // ids already set to null in earlier items stay cleared.
                            throw new NorrorelException(NorrorelExceptionCode.Internal, "Tried to delete a blocking relation");
                        }
                    }
                }

                removeRefsList.ForEach(x => coll.Remove(x));

                recursiveRemoved += removeRefsList.Count;
            }

            // Recursively go on other fields containing Blob with refs
            if (field.Type.Is<IBlob>() && field.FieldPropInfo.CanWrite)
            {
                // Unlike gathering, this recursion also visits empty items.
                foreach (var item in coll)
                {
                    var blobField = field.FieldPropInfo.GetValue(item) as IBlob;
                    recursiveRemoved += blobField.RemoveBlobReference(domaintypeToRemove, idToRemove);
                }
            }
        }

        return recursiveRemoved;
    }

    /// <summary>
    /// In a single object, the Nullable action clears the id and counts as one removal.
    /// DeleteBlobRow and Blocking both throw, because there is no containing row to drop.
    /// </summary>
    private static int RemoveBlobReferenceFromBlobObject(IBlob blob, NorrorelDomainType domaintypeToRemove, int idToRemove)
    {
        var recursiveRemoved = 0;

        var objectRefs = NorrorelMetaModel.GetClassInfo(blob);

        foreach (var field in objectRefs.FieldInfos.Values)
        {
            if (field.IsForeignKey)
            {
                // Short-circuiting means the type name is read only for variable-type keys.
                if ((field.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyId && field.ForeignObjectType != domaintypeToRemove.ListObjectType)
                    || field.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.Ignore
                    || (field.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyIdVariableType
                        && NorrorelDomainType.GetByName(field.ForeignTypeNamePropInfo.GetValue(blob) as string) != domaintypeToRemove))
                {
                    continue;
                }

                var fieldValue = field.FieldPropInfo.GetValue(blob) as int?;
                if (fieldValue is { } && fieldValue.Value == idToRemove)
                {
                    if (field.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.Nullable)
                    {
                        field.FieldPropInfo.SetValue(blob, null);
                        recursiveRemoved++;
                    }
                    else
                    {
                        if (field.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.DeleteBlobRow)
                        {
                            throw new NorrorelException(NorrorelExceptionCode.Internal, "Tried to delete a blobrow which was not in a collection");
                        }

                        if (field.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.Blocking)
                        {
                            throw new NorrorelException(NorrorelExceptionCode.Internal, "Tried to delete a blocking relation");
                        }
                    }

                    // Recursively go on other fields containing Blob with refs
                    if (field.Type.Is<IBlob>() && field.FieldPropInfo.CanWrite)
                    {
                        var blobField = field.FieldPropInfo.GetValue(blob) as IBlob;
                        recursiveRemoved += blobField.RemoveBlobReference(domaintypeToRemove, idToRemove);
                    }
                }
            }
            else if (field.IsBlobField)
            {
                var blobField = field.FieldPropInfo.GetValue(blob) as IBlob;
                recursiveRemoved += blobField.RemoveBlobReference(domaintypeToRemove, idToRemove);
            }
        }

        return recursiveRemoved;
    }
}
