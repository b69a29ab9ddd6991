/*
 * Groups foreign-key references by blob field and domain type, keyed by a FieldWithFkRef pair, and
 * merges such maps. The constructors build a map with one entry, or an empty map when the input is
 * null. Merge folds another map into this instance in place and returns this instance, so calls
 * can be chained.
 */
namespace Norrorel.Framework.Blobs
{
    using System.Collections.Generic;
    using System.Linq;

    using Norrorel.Framework.DomainMetaModel;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Enums;

    public class EntityBlobReferenceCollection : Dictionary<FieldWithFkRef, ForeignKeyReferenceCollection>
    {
        public EntityBlobReferenceCollection()
        {

        }

        public EntityBlobReferenceCollection(string blobFieldName, NorrorelDomainType type, ForeignKeyReferenceCollection references)
        {
            if (references != null)
            {
                this.Add(new FieldWithFkRef(blobFieldName, type), references);
            }
        }

        public EntityBlobReferenceCollection(string blobFieldName, NorrorelDomainType type, IEnumerable<int> ids, NorrorelForeignKeyDeleteAction deleteAction)
        {
            if (ids != null)
            {
                // Every id gets the same delete action, and a repeated id becomes a separate
                // reference here.
                this.Add(new FieldWithFkRef(blobFieldName, type), new ForeignKeyReferenceCollection(ids.Select(id => new ForeignKeyReference(id, deleteAction))));
            }
        }

        public EntityBlobReferenceCollection Merge(string blobFieldName, NorrorelDomainType type, ForeignKeyReferenceCollection coll)
        {
            // A null collection yields an empty map, so nothing is merged.
            return this.Merge(new EntityBlobReferenceCollection(blobFieldName, type, coll));
        }

        public EntityBlobReferenceCollection Merge(EntityBlobReferenceCollection othercollection)
        {
            if (othercollection == null)
            {
                return this;
            }

            foreach (var pair in othercollection)
            {
                var key = pair.Key;

                if (!this.ContainsKey(key))
                {
                    // The incoming ForeignKeyReferenceCollection instance itself is stored, so
                    // later merges into this key also change the other map's value.
                    this.Add(key, pair.Value);
                }
                else
                {
                    var fkReferences = this[key];
                    foreach (var fkReference in othercollection[key])
                    {
                        var existing = fkReferences.GetByDomainKey(fkReference.DomainKey);
                        if (existing == null)
                        {
                            fkReferences.Add(fkReference);
                        }
                        else
                        {
                            // When both sides reference the same domain key, the larger numeric
                            // delete action wins: an existing 1 and an incoming 3 leave 3.
                            existing.DeleteActionAsInt = System.Math.Max(existing.DeleteActionAsInt, fkReference.DeleteActionAsInt);
                        }
                    }
                }
            }

            return this;
        }
    }
}
