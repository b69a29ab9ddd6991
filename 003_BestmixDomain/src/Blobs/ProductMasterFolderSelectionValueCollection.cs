/*
 * Keeps the folders selected for product masters and reports each FolderId as a folder blob
 * reference with the SetNull delete action. Removal by id rebuilds the entry's domain key from the
 * id and looks it up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Blobs;

public sealed class ProductMasterFolderSelectionValueCollection : BlobValueCollection<ProductMasterFolderSelectionValue>, IHasCustomBlobReferences
{
    public ProductMasterFolderSelectionValueCollection() { }
    public ProductMasterFolderSelectionValueCollection(IEnumerable<ProductMasterFolderSelectionValue> content) : base(content) { }

    public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName) =>
        new(blobFieldName, BestmixDomainType.Folder, this.Select(x => x.FolderId), NorrorelForeignKeyDeleteAction.SetNull);

    public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
    {
        // Only id feeds the key, so the entry removed is the one whose FolderId equals id. It
        // returns 1 when that entry is found and removed, and 0 when no entry has that key.
        string domainKey = OverwritableObject.CreateDomainKey(id);

        if (!TryGetByDomainKey(domainKey, out var value))
            return 0;

        Remove(value);
        return 1;
    }

    public bool TryGetByDomainKey(string domainKey, [MaybeNullWhen(false)] out ProductMasterFolderSelectionValue value)
    {
        // The prefix test ignores case, so a key that already carries the prefix in any casing is
        // not prefixed twice. Either form is normalized before the DomainKeyMap lookup.
        domainKey = domainKey.StartsWith(Constants.DOMAINKEYPREFIX, StringComparison.InvariantCultureIgnoreCase) ?
            domainKey.NormalizeDomainKey() :
            (Constants.DOMAINKEYPREFIX + domainKey).NormalizeDomainKey();

        return DomainKeyMap.TryGetValue(domainKey, out value);
    }
}
