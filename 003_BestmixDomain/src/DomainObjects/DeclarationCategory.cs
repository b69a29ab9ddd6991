/*
 * A declaration category: a code, multi-language singular and plural descriptions, a folder and a
 * declaration set, a type and a threshold action stored as names, flags, a threshold and
 * alternative set overlays. Every setter skips equal values, stores the new one, then notifies the
 * property and everything computed from it. Type and ActionForThreshold are resolved from their
 * stored names through NorrorelEnum.GetByName on each read. The two descriptions have a
 * NotifyParent callback attached in both getter and setter, so edits made inside a text object
 * reach this entity's derived properties. The copy constructor passes every persisted value
 * through the setters, cloning the descriptions and building a new overlay collection.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using System;
using DeclarationCategoryType = Bestmix.Domain.NorrorelEnums.DeclarationCategoryType;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.AttributesExtensions;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// <b>Entity:</b> A declaration category contains a collection of certain ingredients (like raw material, commodity group, ...)
    /// </summary>
    [Root]
    [Subdomain(ApplicationRootSubdomain.Values)]
    [History(HistoryType.CreatedModified)]
    [Compare]
    [Remark(Constants.Remark.DeclarationCategory)]
    [RootDisplayName(Constants.DomainKeys.DeclarationCategory)]
    [Credential(Constants.Role.DeclarationCategoryEdit)]
    [PropertyMaxClusterOrder(3000)]
    [Realm(nameof(DeclarationSetId))]
    public sealed class DeclarationCategory : DomainObject, IHasCode, IHasFolder, IHasPrintValue, IHasThreshold
	{
	    /// <summary>
	    /// Backing field for Description; the callback is attached to it whenever it is read, not
	    /// only when it is set.
	    /// </summary>
	    private MultiLanguageText _description;

	    private MultiLanguageText _pluralDescription;

        private string _code;

        [DomainKeyField(1)]
        [RequiredField]
		[MaxLength(20)]
	    [DatabaseField]
        [OverviewField(1d)]
        [LookupEditField(1d)]
        [ListviewField(1d)]
        [AlwaysAvailableField]
		[FieldToken("Field_Code")]
        public string Code
        {
			get => _code;
			set {
				// The comparison is ordinal, so a case-only change such as "ab" to "AB" counts as
				// a change and notifies.
				if (string.Equals(_code, value, StringComparison.Ordinal)) return;
				_code = value;
				// DomainKey is built from Code, so it is notified before Code itself.
				NotifyOfPropertyChange(nameof(DomainKey));
				NotifyOfPropertyChange(nameof(Code));
			}
        }

		/// <summary>
		/// Description
		/// </summary>
		[DatabaseField]
		[MaxLength(100)]
		[RefMapIgnore]
		[AlwaysAvailableField]
		public MultiLanguageText Description
		{
			get
			{
				MultiLanguageText multiLanguageText = _description;
				if (multiLanguageText != null)
				{
					// The callback is attached again on every read, so whatever instance sits in
					// the field reports in-place edits back to this entity.
					multiLanguageText.NotifyParent = LocalNotifyDescriptionChanged;
				}
				return multiLanguageText;
			}
			set
			{
				// Assigning the instance already held (per the type's == operator) returns before
				// anything is notified or rewired.
				if (_description == value)
				{
					return;
				}
				_description = value;
				NotifyOfPropertyChange(nameof(DescriptionText));
				NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
				NotifyOfPropertyChange(nameof(DescriptionOrNoDescriptionWithoutTags));
				NotifyOfPropertyChange(nameof(Description));
				// A null description gets no callback, but the notifications above and the call
				// below still run.
				if (value != null)
				{
					value.NotifyParent = LocalNotifyDescriptionChanged;
				}
				// Adds DisplayValue and DisplayToken to the names already raised above; the same
				// method also serves as the callback for edits inside the text.
				LocalNotifyDescriptionChanged();
			}
		}

		/// <summary>
		/// Plural description
		/// </summary>
		[DatabaseField]
		[MaxLength(200)]
		[RefMapIgnore]
		[AlwaysAvailableField]
		public MultiLanguageText PluralDescription
		{
			get
			{
				MultiLanguageText multiLanguageText = _pluralDescription;
				if (multiLanguageText != null)
				{
					multiLanguageText.NotifyParent = NotifyPluralDescriptionChanged;
				}
				return multiLanguageText;
			}
			set
			{
				if (_pluralDescription == value)
				{
					return;
				}
				_pluralDescription = value;
				NotifyOfPropertyChange(nameof(PluralDescriptionText));
				NotifyOfPropertyChange(nameof(PluralDescription));
				// The setter notifies only the two names above, while in-place edits reach this
				// entity through NotifyPluralDescriptionChanged.
				if (value != null)
				{
					value.NotifyParent = NotifyPluralDescriptionChanged;
				}
			}
		}

		/// <summary>
		/// Null when no description is assigned.
		/// </summary>
		[JsonIgnore]
		[OverviewField(2d)]
		[LookupEditField(2d)]
		[FieldToken("Field_Description")]
		public string DescriptionText => Description?.Text;

		[JsonIgnore]
		[OverviewField(3d)]
		[LookupEditField(3d)]
		[FieldToken("Field_PluralDescription")]
		public string PluralDescriptionText => PluralDescription?.Text;

        private int _folderId;

        [System.ComponentModel.Browsable(false)]
        [ProtectedField]
        [RequiredField]
		[DatabaseField]
		[AlwaysAvailableField]
		[FieldToken("Field_Folder")]
		public int FolderId
		{
			get => _folderId;
			set {
				if (_folderId == value) return;
				_folderId = value;
				// SecurityKey and Folder are both derived from FolderId.
				NotifyOfPropertyChange(nameof(SecurityKey));
				NotifyOfPropertyChange(nameof(Folder));
				NotifyOfPropertyChange(nameof(FolderId));
			}
		}

		/// <summary>
		/// Looked up from FolderId on every read, so it always matches the current id.
		/// </summary>
		[JsonIgnore]
		[OverviewField(4d)]
		[FieldToken("Field_Folder")]
		public ListObjects.ListFolder Folder => GetListObject<ListObjects.ListFolder>(FolderId, true);

        private string _typeName;

		[DatabaseField]
		[AlwaysAvailableField]
		[FieldToken("Field_Type")]
		public string TypeName
		{
			get => _typeName;
			set {
				if (string.Equals(_typeName, value, StringComparison.Ordinal)) return;
				_typeName = value;
				// Type is resolved from this name on each read, so a new name changes Type as
				// well.
				NotifyOfPropertyChange(nameof(Type));
				NotifyOfPropertyChange(nameof(TypeName));
			}
		}

		/// <summary>
		/// What an unknown or null name yields depends on NorrorelEnum.GetByName.
		/// </summary>
		[JsonIgnore]
		[OverviewField(5d)]
		[LookupEditField(5d)]
		[FieldToken("Field_Type")]
		public DeclarationCategoryType Type => NorrorelEnum.GetByName<DeclarationCategoryType>(TypeName);

        private bool _printValue;

        [DatabaseField]
        [AlwaysAvailableField]
		[FieldToken("Field_PrintValue")]
		public bool PrintValue
		{
			get => _printValue;
			set {
				if (_printValue == value) return;
				_printValue = value;
				NotifyOfPropertyChange(nameof(PrintValue));
			}
		}

        private bool _remove;

        [DatabaseField]
        [AlwaysAvailableField]
		[FieldToken("Field_Remove")]
		public bool Remove
		{
			get => _remove;
			set {
				if (_remove == value) return;
				_remove = value;
				NotifyOfPropertyChange(nameof(Remove));
			}
		}

        private double? _threshold;

        [DatabaseField]
        [AlwaysAvailableField]
		[FieldToken("Field_Threshold")]
		public double? Threshold
		{
			get => _threshold;
			set {
				// Nullable.Equals makes null to null a no-op, while null to 0 counts as a change.
				if (Nullable.Equals(_threshold, value)) return;
				_threshold = value;
				NotifyOfPropertyChange(nameof(Threshold));
			}
		}

        private string _actionForThresholdName;

        [DatabaseField]
        [AlwaysAvailableField]
		[FieldToken("Field_ActionForThreshold")]
		public string ActionForThresholdName
		{
			get => _actionForThresholdName;
			set {
				if (string.Equals(_actionForThresholdName, value, StringComparison.Ordinal)) return;
				_actionForThresholdName = value;
				NotifyOfPropertyChange(nameof(ActionForThreshold));
				NotifyOfPropertyChange(nameof(ActionForThresholdName));
			}
		}

		[JsonIgnore]
		public DeclarationCategoryActionForThreshold ActionForThreshold
		{
			// The enum value is never stored; only its name is kept in ActionForThresholdName.
			get => NorrorelEnum.GetByName<DeclarationCategoryActionForThreshold>(ActionForThresholdName);
			set {
				// Compares with the value resolved from the stored name, not with any cached
				// object.
				if (Equals(ActionForThreshold, value)) return;
				// Storing a null value writes a null name; the name setter already notifies
				// ActionForThreshold, so the next line raises it a second time.
				ActionForThresholdName = value?.Name;
				NotifyOfPropertyChange(nameof(ActionForThreshold));
			}
		}

        private int? _declarationSetId;

        [FieldToken("Field_DeclarationSet")]
        [DatabaseField]
		public int? DeclarationSetId
		{
			get => _declarationSetId;
			set {
				if (_declarationSetId == value) return;
				_declarationSetId = value;
				// SecurityKey also depends on DeclarationSetId, which the class's Realm attribute
				// names.
				NotifyOfPropertyChange(nameof(SecurityKey));
				NotifyOfPropertyChange(nameof(DeclarationSet));
				NotifyOfPropertyChange(nameof(DeclarationSetId));
			}
		}

		[JsonIgnore]
		public ListObjects.ListDeclarationSet DeclarationSet => GetListObject<ListObjects.ListDeclarationSet>(DeclarationSetId, true);

        [JsonIgnore]
        public string DescriptionOrNoDescription => (Description?.Text).DescriptionOrNoDescription();

        [JsonIgnore]
        public string DescriptionOrNoDescriptionWithoutTags => RichTextParser.WithoutCustomFormatTags(DescriptionOrNoDescription);

        [JsonIgnore]
		public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Combines both ids, so changing either the folder or the declaration set changes the key.
        /// </summary>
        [JsonIgnore]
		public override string SecurityKey => CreateSecurityKey(FolderId, DeclarationSetId);

        [JsonIgnore]
		public override string DisplayValue
		{
			get
			{
				// A saved entity shows its translated type name and Id: a type translating to
				// "Declaration category" with Id 42 gives "Declaration category:42". A new entity
				// instead gets EntityCreateNewToken with the type name as its parameter.
				if (!IsNew)
				{
					return $"{GetMappedDomainType().TranslateToken.TokenTranslatedValue}:{Id}";
				}
				return NorrorelTranslateToken.EntityCreateNewToken.WithParams(GetMappedDomainType().TranslateToken.TokenTranslatedValue);
			}
		}

        /// <summary>
        /// Shared by the Description setter and the NotifyParent callback, so replacing the text
        /// and editing it in place notify the same set of names.
        /// </summary>
        private void LocalNotifyDescriptionChanged()
		{
			NotifyOfPropertyChange(nameof(Description));
			NotifyOfPropertyChange(nameof(DescriptionText));
			NotifyOfPropertyChange(nameof(DisplayValue));
			NotifyOfPropertyChange(nameof(DisplayToken));
			NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
		}

		/// <summary>
		/// Notifies only PluralDescription, and no derived text.
		/// </summary>
		private void NotifyPluralDescriptionChanged()
		{
			NotifyOfPropertyChange(nameof(PluralDescription));
		}

        private AlternativeSetOverlaysCollection _alternativeSetOverlays;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeclarationCategory()
        {
            // Ensures a default-built category never holds a null overlay collection.
            AlternativeSetOverlays = new AlternativeSetOverlaysCollection();
        }
        /// <summary>
        /// Copy ctor
        /// </summary>
        /// <param name="declarationCategory">Declaration Category</param>
        public DeclarationCategory(DeclarationCategory declarationCategory)
        {
            Id = declarationCategory.Id;
            Code = declarationCategory.Code;
            // The Clone results are handed to the setters, so the callbacks attach to those
            // objects and not to the source's texts.
            Description = declarationCategory.Description?.Clone();
            PluralDescription = declarationCategory.PluralDescription?.Clone();
            FolderId = declarationCategory.FolderId;
            TypeName = declarationCategory.TypeName;
            PrintValue = declarationCategory.PrintValue;
            Remove = declarationCategory.Remove;
            Threshold = declarationCategory.Threshold;
            ActionForThresholdName = declarationCategory.ActionForThresholdName;
            DeclarationSetId = declarationCategory.DeclarationSetId;
            CreatedBy = declarationCategory.CreatedBy;
            CreatedOn = declarationCategory.CreatedOn;
            ModifiedBy = declarationCategory.ModifiedBy;
            ModifiedOn = declarationCategory.ModifiedOn;
            // The copy gets a new collection built from the source's overlays rather than the same
            // collection reference.
            AlternativeSetOverlays = new AlternativeSetOverlaysCollection(declarationCategory.AlternativeSetOverlays); 
            FullAllergenHighlight = declarationCategory.FullAllergenHighlight;
            Ts = declarationCategory.Ts;
        }

		/// <summary>
		/// Stores the alternative set overlays for the declarationCategory, if required
		/// </summary>
		[DatabaseField]
		[RefMapId(87)]
		public AlternativeSetOverlaysCollection AlternativeSetOverlays
		{
			get => _alternativeSetOverlays;
			set {
				// object.Equals handles null on either side before the new collection is stored.
				if (Equals(_alternativeSetOverlays, value)) return;
				_alternativeSetOverlays = value;
				NotifyOfPropertyChange(nameof(AlternativeSetOverlays));
			}
		}

		private bool _fullAllergenHighlight;

		[DatabaseField]
		[AlwaysAvailableField]
		[FieldToken("Field_FullAllergenHighlight")]
		public bool FullAllergenHighlight
		{
			get => _fullAllergenHighlight;
			set {
				if (_fullAllergenHighlight == value) return;
				_fullAllergenHighlight = value;
				NotifyOfPropertyChange(nameof(FullAllergenHighlight));
			}
		}
		[JsonIgnore]
		public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

		[JsonIgnore]
		public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
	}
}
