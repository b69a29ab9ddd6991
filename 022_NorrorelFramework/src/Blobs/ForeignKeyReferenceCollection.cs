/*
 * Holds foreign-key references and adds or finds them by referenced id. AddReference keeps at most
 * one entry per id by merging repeats into the existing entry.
 */
namespace Norrorel.Framework.Blobs
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using Newtonsoft.Json;

    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Enums;
    using Norrorel.Framework.Extensions;
    using Norrorel.Framework.Core;

    public class ForeignKeyReferenceCollection : BlobValueCollection<ForeignKeyReference>
    {
        public ForeignKeyReferenceCollection()
        {

        }

        public ForeignKeyReferenceCollection(IEnumerable<ForeignKeyReference> references)
        {
            this.AddRange(references);
        }

        public void AddReference(int id, NorrorelForeignKeyDeleteAction deleteAction = NorrorelForeignKeyDeleteAction.Blocking)
        {
            // Looks up the id's decimal text as a domain key. An existing entry keeps the larger
            // numeric delete action instead of getting a second entry.
            var existing = this.GetByDomainKey($"{id}");
            if (existing != null)
            {
                existing.DeleteActionAsInt = Math.Max(existing.DeleteActionAsInt, (int)deleteAction);
            }
            else
            {
                this.Add(new ForeignKeyReference(id, deleteAction));
            }
        }

        public bool ReferencesId(int id)
        {
            // True when a reference with this id's key exists, whatever its delete action.
            return this.GetByDomainKey($"{id}") != null;
        }
    }
}
