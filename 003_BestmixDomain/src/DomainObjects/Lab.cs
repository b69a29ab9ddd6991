/*
 * Represents a laboratory with a code, a description and a folder, and can link to an optional
 * cross-reference table. Its domain key comes from Code and its security key from FolderId.
 * FolderId and CrossReferenceTableId raise change notifications for the properties derived from
 * them.
 */
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.DomainObjects;

/// <summary>
/// Repraesenterer laboratorier.
/// </summary>
public sealed class Lab : DomainObjectWithCodeDescFolder
{
    [JsonIgnore]
    public override string DomainKey
    {
        get
        {
            return CreateDomainKey(Code);
        }
    }

    /// <summary>
    /// Derived from the folder, which is why the FolderId setter announces a SecurityKey change.
    /// </summary>
    [JsonIgnore] public override string SecurityKey => CreateSecurityKey(FolderId);

    [Browsable(false)]
    [ProtectedField]
    [ReadOnlyForExistingEntity]
    [RequiredField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_Folder))]
    public override int FolderId
    {
        get { return base.FolderId; }
        set
        {
            // Setting the same folder again does nothing and raises no notification.
            if (FolderId == value) return;
            base.FolderId = value;
            NotifyOfPropertyChange(nameof(SecurityKey));
        }
    }

    [ProtectedField]
    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_CustomerCrossReferenceTable))]
    public int? CrossReferenceTableId
    {
        get => crossReferenceTableId;
        set
        {
            // Nullable.Equals treats two nulls as equal and null against a number as different.
            // Clearing or setting the link therefore notifies, but repeating a value does not.
            if (Nullable.Equals(crossReferenceTableId, value)) return;
            crossReferenceTableId = value;
            NotifyOfPropertyChange(nameof(CrossReferenceTable));
            NotifyOfPropertyChange(nameof(CrossReferenceTableId));
        }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_CustomerCrossReferenceTable))]
    public ListCrossReferenceTable? CrossReferenceTable => GetListObject<ListCrossReferenceTable>(CrossReferenceTableId);

    private int? crossReferenceTableId;
}
