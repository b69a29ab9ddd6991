/*
 * Wraps a single folder id as a keyed blob value, with the folder resolved on demand and its
 * display value used as the text form.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

public sealed class ProductMasterFolderSelectionValue : BlobValue
{
    private int _folderId;

    [JsonConstructor]
    public ProductMasterFolderSelectionValue()
    {
    }

    /// <summary>
    /// Assigns through the setter, so a folderId of 0 returns early because the field already holds
    /// 0, and no notification fires.
    /// </summary>
    public ProductMasterFolderSelectionValue(int folderId)
    {
        FolderId = folderId;
    }

    /// <summary>
    /// Built from FolderId alone; the collection finds an entry by rebuilding this key from a bare
    /// folder id.
    /// </summary>
    public override string DomainKey => OverwritableObject.CreateDomainKey(FolderId);

    [ProtectedField]
    [DomainKeyField(1)]
    [JsonProperty("Id")]
    [RequiredField]
    [DatabaseField]
    [FieldToken("Field_Folder")]
    public int FolderId
    {
        get => _folderId;
        set
        {
            if (_folderId == value)
                return;

            _folderId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Folder));
            NotifyOfPropertyChange(nameof(FolderId));
        }
    }

    [JsonIgnore]
    public ListFolder Folder => GetListObject<ListFolder>(FolderId);

    public override string ToString()
    {
        return Folder.DisplayValue;
    }
}
