/*
 * Defines a declaration method as a domain object identified by a code, described by
 * multi-language text, and tied to a declaration set by id. Each setter returns early when the
 * value is unchanged. When a value does change, the setter raises change notifications for the
 * property itself and for every derived property computed from it, such as DomainKey,
 * DisplayValue, SecurityKey and DeclarationSet. The Description accessors hook
 * NotifyDescriptionChanged into the text object, so edits made inside the text are reported as
 * changes on this object too.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.DomainObjects;

public sealed class DeclarationMethod : DomainObject, IHasCode, IHasDescription
{
    public DeclarationMethod() { }

    /// <summary>
    /// Copies identity, audit fields and Ts from another instance. Description goes through Clone
    /// instead of being shared by reference, and every other member is assigned directly.
    /// </summary>
    public DeclarationMethod(DeclarationMethod declarationMethod)
    {
        Id = declarationMethod.Id;
        Code = declarationMethod.Code;
        // The null-conditional call leaves a null description as null in the copy instead of
        // throwing.
        Description = declarationMethod.Description?.Clone();
        DeclarationSetId = declarationMethod.DeclarationSetId;
        CreatedBy = declarationMethod.CreatedBy;
        CreatedOn = declarationMethod.CreatedOn;
        ModifiedBy = declarationMethod.ModifiedBy;
        ModifiedOn = declarationMethod.ModifiedOn;
        Ts = declarationMethod.Ts;
    }

    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(Code);

    [JsonIgnore]
    public override string SecurityKey => CreateSecurityKey(DeclarationSetId);

    [FieldToken(nameof(BestmixToken.Field_DeclarationSet))]
    [DatabaseField]
    public int DeclarationSetId
    {
        get => _declarationSetId;
        set
        {
            if (_declarationSetId == value)
            {
                return;
            }

            // SecurityKey and DeclarationSet are both computed from this id, so they are announced
            // as changed along with the id.
            _declarationSetId = value;
            NotifyOfPropertyChange(nameof(SecurityKey));
            NotifyOfPropertyChange(nameof(DeclarationSet));
            NotifyOfPropertyChange(nameof(DeclarationSetId));
        }
    }

    [JsonIgnore]
    public ListDeclarationSet DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId);

    [JsonIgnore]
    public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

    [JsonIgnore]
    public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;

    private MultiLanguageText _description;
    private int _declarationSetId;
    private string _code;
    #region Domain properties

    [DomainKeyField(1)]
    [RequiredField]
    [MaxLength(20)]
    [DatabaseField]
    [OverviewField(1)]
    [LookupEditField(1)]
    [ListviewField(1)]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_Code))]
    [IncludeInAutogenerateCodePluginRequest("UID")]
    public string Code
    {
        get => _code;
        set
        {
            // Compares ignoring case after TrimRight, so setting "abc" over a stored "ABC" returns
            // here: the stored casing stays "ABC" and no notification is raised.
            if (string.Equals(_code, value.TrimRight(), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Code feeds DomainKey and DisplayValue, so both are notified along with Code.
            _code = value.TrimRight();
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(DisplayValue));
            NotifyOfPropertyChange(nameof(Code));
        }
    }

    [FieldToken(nameof(BestmixToken.Field_Description))]
    [DatabaseField]
    [MaxLength(100)]
    [AlwaysAvailableField]
    [RefMapIgnore]
    public MultiLanguageText Description
    {
        // NotifyParent is reattached on every read, so the callback points back at this object
        // whichever path stored the instance in the field.
        get
        {
            var value = _description;
            if (value != null)
            {
                value.NotifyParent = NotifyDescriptionChanged;
            }

            return value;
        }
        set
        {
            // An assignment that compares equal to the current value skips both the notifications
            // and the callback hookup.
            if (_description == value)
            {
                return;
            }
            _description = value;
            NotifyOfPropertyChange(nameof(DescriptionText));
            NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
            NotifyOfPropertyChange(nameof(DisplayValue));
            // Also raised under the interface-qualified name, so listeners bound through
            // IHasDescription see the change.
            NotifyOfPropertyChange($"{nameof(IHasDescription)}.{nameof(IHasDescription.Description)}");
            NotifyOfPropertyChange(nameof(Description));
            if (value != null)
            {
                value.NotifyParent = NotifyDescriptionChanged;
            }

            // Raises the description-derived names once more and adds DisplayToken, which the
            // preceding calls do not cover.
            NotifyDescriptionChanged();
        }
    }

    [JsonIgnore]
    [OverviewField(2)]
    [LookupEditField(2)]
    [FieldToken(nameof(BestmixToken.Field_Description))]
    public string DescriptionText => Description?.Text;

    [JsonIgnore]
    public string DescriptionOrNoDescription => Description?.Text.DescriptionOrNoDescription();
    #endregion

    /// <summary>
    /// Runs as the text object's NotifyParent callback and at the end of the Description setter,
    /// raising every property computed from the description.
    /// </summary>
    private void NotifyDescriptionChanged()
    {
        NotifyOfPropertyChange(nameof(Description));
        NotifyOfPropertyChange(nameof(DescriptionText));
        NotifyOfPropertyChange(nameof(DisplayValue));
        NotifyOfPropertyChange(nameof(DisplayToken));
        NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
    }

    [JsonIgnore]
    public override string DisplayValue => Code + " - " + DescriptionOrNoDescription;

    /// <summary>
    /// Exposes the same Description object through the read-only interface view.
    /// </summary>
    [JsonIgnore]
    IMultiLanguageTextRead IHasDescription.Description => Description;
}
