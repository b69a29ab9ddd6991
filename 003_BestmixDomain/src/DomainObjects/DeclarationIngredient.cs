/*
 * Models a declaration ingredient as a change-notifying domain object. Its stored fields are a
 * code, a multilingual description, a folder, a type name, flags, a threshold, a declaration set,
 * a nutrient, and collections for categories, allergens, origins, overlays and parameter values.
 * Each setter skips unchanged values and then raises notifications for its own field and for the
 * computed properties built from it. Computed properties are marked JsonIgnore and are rebuilt on
 * each read from the stored fields, resolving ids to list objects through GetListObject. The
 * parameter display dictionary combines ParameterDeclarationValues with the parameters of the
 * assigned declaration set, so a change to either re-announces it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Bestmix.Domain.DomainConstants;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// Domain entity keyed by Code and secured by folder plus declaration set; the interfaces it
    /// implements are served by Code, FolderId, PrintValue and Threshold.
    /// </summary>
    public sealed class DeclarationIngredient : DomainObject, IHasCode, IHasFolder, IHasFolderId, IHasPrintValue, IHasThreshold
    {
        /// <summary>
        /// Creates every collection up front, because the display properties and the copy
        /// constructor dereference them without null checks.
        /// </summary>
        public DeclarationIngredient()
        {
            Categories = new EntityIdBlobCollection(BestmixDomainType.DeclarationCategory);
            Allergens = new EntityIdBlobCollection(BestmixDomainType.Allergen);
            AlternativeSetOverlays = new AlternativeSetOverlaysCollection();
            Origins = new EntityIdBlobCollection(BestmixDomainType.Origin);
            ParameterDeclarationValues = new ParameterDeclarationValueCollection();
        }

        /// <summary>
        /// Copies another instance field by field through the public setters. Each id collection is
        /// rebuilt as a new collection with the source ids added, so the copy gets its own
        /// collections. The source and its collections must be non-null or the EntityIds reads
        /// throw.
        /// </summary>
        public DeclarationIngredient(DeclarationIngredient declarationIngredient)
        {
            Id = declarationIngredient.Id;
            Code = declarationIngredient.Code;
            Description = declarationIngredient.Description?.Clone();
            FolderId = declarationIngredient.FolderId;
            TypeName = declarationIngredient.TypeName;
            Enumber = declarationIngredient.Enumber;
            Categories = new EntityIdBlobCollection(BestmixDomainType.DeclarationCategory);
            Categories.EntityIds.AddRange(declarationIngredient.Categories.EntityIds);
            PrintPercentage = declarationIngredient.PrintPercentage;
            Remove = declarationIngredient.Remove;
            Water = declarationIngredient.Water;
            Threshold = declarationIngredient.Threshold;
            ActionForThresholdName = declarationIngredient.ActionForThresholdName;
            DeclarationSetId = declarationIngredient.DeclarationSetId;
            CreatedBy = declarationIngredient.CreatedBy;
            CreatedOn = declarationIngredient.CreatedOn;
            ModifiedBy = declarationIngredient.ModifiedBy;
            ModifiedOn = declarationIngredient.ModifiedOn;
            AlternativeSetOverlays = new AlternativeSetOverlaysCollection(declarationIngredient.AlternativeSetOverlays);
            FullAllergenHighlight = declarationIngredient.FullAllergenHighlight;
            Allergens = new EntityIdBlobCollection(BestmixDomainType.Allergen);
            Allergens.EntityIds.AddRange(declarationIngredient.Allergens.EntityIds);
            Origins = new EntityIdBlobCollection(BestmixDomainType.Origin);
            Origins.EntityIds.AddRange(declarationIngredient.Origins.EntityIds);
            ParameterDeclarationValues = new ParameterDeclarationValueCollection(declarationIngredient.ParameterDeclarationValues);
            NutrientId = declarationIngredient.NutrientId;
            Ts = declarationIngredient.Ts;
        }

        /// <summary>
        /// Reads as "code - description (type display text)"; the type text comes from looking up
        /// TypeName on every read.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => $"{Code} - {DescriptionOrNoDescription} ({DeclarationIngredientType.GetByName(TypeName).DisplayValue})";

        /// <summary>
        /// Same layout as DisplayValue but with custom format tags stripped from the description.
        /// </summary>
        [JsonIgnore]
        public string DisplayValueWithoutTags => $"{Code} - {DescriptionOrNoDescriptionWithoutTags} ({DeclarationIngredientType.GetByName(TypeName).DisplayValue})";

        [JsonIgnore]
        public NorrorelTranslateToken DisplayTokenWithoutTags => DisplayValueWithoutTags.AsToken();

        /// <summary>
        /// Derived from Code alone, so the Code setter re-announces it.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Built from FolderId and DeclarationSetId; both setters re-announce it when they change.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, DeclarationSetId);

        [DomainKeyField(1)]
        [RequiredField]
        [MaxLength(20)]
        [DatabaseField]
        [LookupEditField(1)]
        [OverviewField(1)]
        [ListviewField(1)]
        [AlwaysAvailableField]
        [FieldToken("Field_Code")]
        public string? Code
        {
            get => _Code;
            set
            {
                // The comparison ignores case, so changing "abc" to "ABC" is treated as no change:
                // the new casing is not stored and no notification fires.
                if (string.Equals(_Code, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _Code = value;
                // DisplayValue, both tag-free variants and DomainKey all embed Code, so bound
                // views and keys are told to refresh before the Code notification itself.
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(DisplayValueWithoutTags));
                NotifyOfPropertyChange(nameof(DisplayTokenWithoutTags));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange();
            }
        }

        private string? _Code;
        [DatabaseField]
        [MaxLength(300)]
        [AlwaysAvailableField]
        [RefMapIgnore]
        public MultiLanguageText? Description
        {
            get
            {
                // The parent callback is reattached on every read. Whichever MultiLanguageText
                // instance is held then reports its own edits through NotifyDescriptionChanged,
                // even if it never passed through the setter.
                var mlbObject = _Description;
                if (mlbObject != null)
                {
                    mlbObject.NotifyParent = NotifyDescriptionChanged;
                }
                return mlbObject;
            }
            set
            {
                // This is a plain equality check, so assigning the same instance again does
                // nothing.
                if (_Description == value)
                {
                    return;
                }
                _Description = value;
                NotifyOfPropertyChange(nameof(DescriptionText));
                NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(DescriptionOrNoDescriptionWithoutTags));
                NotifyOfPropertyChange(nameof(DisplayValueWithoutTags));
                NotifyOfPropertyChange(nameof(DisplayTokenWithoutTags));
                NotifyOfPropertyChange();
                // The new text object gets the callback so later edits inside it still reach this
                // entity; a null value clears the description without wiring anything.
                if (value != null)
                {
                    value.NotifyParent = NotifyDescriptionChanged;
                }
                NotifyDescriptionChanged();
            }
        }

        /// <summary>
        /// Null when there is no description; it forwards to Text and keeps no copy.
        /// </summary>
        [JsonIgnore]
        [LookupEditField(2)]
        [OverviewField(2)]
        [FieldToken("Field_Description")]
        public string? DescriptionText => Description?.Text;

        private MultiLanguageText? _Description;
        [Browsable(false)]
        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public int FolderId
        {
            get => _FolderId;
            set
            {
                // An unchanged id returns early, so Folder and SecurityKey are not re-announced.
                if (_FolderId == value)
                {
                    return;
                }
                _FolderId = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(Folder));
                NotifyOfPropertyChange();
            }
        }

        private int _FolderId;
        [JsonIgnore]
        [OverviewField(3, nameof(DisplayValue))]
        [FieldToken("Field_Folder")]
        public ListFolder Folder => GetListObject<ListFolder>(FolderId, true);

        [DatabaseField]
        [AlwaysAvailableField]
        [LookupEditField(4)]
        [OverviewField(4)]
        [FieldToken("Field_Type")]
        public string TypeName
        {
            get => _TypeName;
            set
            {
                // A case-only change is ignored here, just as in the Code setter.
                if (string.Equals(_TypeName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _TypeName = value;
                // The type's display text is part of DisplayValue and both tag-free variants, so
                // they are refreshed with it.
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(DisplayValueWithoutTags));
                NotifyOfPropertyChange(nameof(DisplayTokenWithoutTags));
                NotifyOfPropertyChange();
            }
        }

        private string? _TypeName;
        [DatabaseField]
        [MaxLength(20)]
        [AlwaysAvailableField]
        [OverviewField(5)]
        [FieldToken("Field_Enumber")]
        [LookupEditField(5)]
        public string? Enumber
        {
            get => _Enumber;
            set
            {
                // The comparison ignores case, so a case-only edit is dropped.
                if (string.Equals(_Enumber, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _Enumber = value;
                NotifyOfPropertyChange();
            }
        }

        private string? _Enumber;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_PrintValue")]
        public bool PrintPercentage
        {
            get => _PrintPercentage;
            set
            {
                if (_PrintPercentage == value)
                {
                    return;
                }
                _PrintPercentage = value;
                // PrintValue mirrors this flag, so it is re-announced whenever the flag changes.
                NotifyOfPropertyChange(nameof(PrintValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public bool PrintValue => PrintPercentage;

        private bool _PrintPercentage;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Remove")]
        public bool Remove
        {
            get => _Remove;
            set
            {
                if (_Remove == value)
                {
                    return;
                }
                _Remove = value;
                NotifyOfPropertyChange();
            }
        }

        private bool _Remove;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Water")]
        public bool Water
        {
            get => _Water;
            set
            {
                if (_Water == value)
                {
                    return;
                }
                _Water = value;
                NotifyOfPropertyChange();
            }
        }

        private bool _Water;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Threshold")]
        public double? Threshold
        {
            get => _Threshold;
            set
            {
                // Equals treats two nulls as equal, so clearing an already empty threshold raises
                // nothing.
                if (Equals(_Threshold, value))
                {
                    return;
                }
                _Threshold = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _Threshold;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_ActionForThreshold")]
        public string? ActionForThresholdName
        {
            get => _ActionForThresholdName;
            set
            {
                // Only the name string is stored; ActionForThreshold is looked up from it, so both
                // are announced on change.
                if (string.Equals(_ActionForThresholdName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _ActionForThresholdName = value;
                NotifyOfPropertyChange(nameof(ActionForThreshold));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public DeclarationIngredientActionForThreshold? ActionForThreshold
        {
            // Looks up the typed value by its stored name on every read.
            get => NorrorelEnum.GetByName<DeclarationIngredientActionForThreshold>(ActionForThresholdName);
            set
            {
                // Compares against the looked-up current value, then writes only the Name;
                // assigning null clears the stored name.
                if (Equals(ActionForThreshold, value))
                {
                    return;
                }
                ActionForThresholdName = value?.Name;
                NotifyOfPropertyChange();
            }
        }

        private string? _ActionForThresholdName;
        [FieldToken("Field_DeclarationSet")]
        [DatabaseField]
        public int? DeclarationSetId
        {
            get => _DeclarationSetId;
            set
            {
                // The declaration set drives the security key, the set lookup, its parameter ids
                // and the parameter display dictionary, so all four are re-announced after a
                // change.
                if (Equals(_DeclarationSetId, value))
                {
                    return;
                }
                _DeclarationSetId = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(DeclarationSet));
                NotifyOfPropertyChange(nameof(AllDeclarationSetParameterIds));
                NotifyOfPropertyChange(nameof(ParameterFieldListDisplayValuesList));
                NotifyOfPropertyChange();
            }
        }

        private int? _DeclarationSetId;

        [JsonIgnore]
        public ListDeclarationSet? DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId, true);

        [JsonIgnore]
        public string? DescriptionOrNoDescription => (Description?.Text).DescriptionOrNoDescription();


        [JsonIgnore]
        public string? DescriptionOrNoDescriptionWithoutTags => RichTextParser.WithoutCustomFormatTags(DescriptionOrNoDescription);


        /// <summary>
        /// Runs when the description text object signals an edit from inside. It re-announces the
        /// description and the display members that read it.
        /// </summary>
        private void NotifyDescriptionChanged()
        {
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(DescriptionText));
            NotifyOfPropertyChange(nameof(DisplayValue));
            NotifyOfPropertyChange(nameof(DisplayToken));
            NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
        }

        [DatabaseField]
        [FieldToken("Field_Categories")]
        [RefMapId(RefMappingIdentifier.DeclarationIngredientCategory)]
        [AlwaysAvailableField]
        public EntityIdBlobCollection Categories
        {
            get => _Categories;
            set
            {
                // Only replacing the whole collection notifies. Adding or removing ids in place
                // does not pass through this setter, so nothing is raised from here.
                if (Equals(_Categories, value))
                {
                    return;
                }
                _Categories = value;
                NotifyOfPropertyChange(nameof(CategoriesDisplayValue));
                NotifyOfPropertyChange();
            }
        }

        private EntityIdBlobCollection _Categories;

        [JsonIgnore]
        [FieldToken("Field_Categories")]
        [OverviewField(6)]
        public string CategoriesDisplayValue => string.Join(", ", Categories.ListObjects.Select(x => RichTextParser.WithoutCustomFormatTags((x as ListDeclarationCategory).DescriptionOrNoDescription)));

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.AlternativeSetOverlays)]
        public AlternativeSetOverlaysCollection AlternativeSetOverlays
        {
            get => _AlternativeSetOverlays;
            set
            {
                // Equals decides whether the new collection counts as a change; otherwise the
                // overlays are stored and announced.
                if (Equals(_AlternativeSetOverlays, value))
                {
                    return;
                }
                _AlternativeSetOverlays = value;
                NotifyOfPropertyChange();
            }
        }

        private AlternativeSetOverlaysCollection _AlternativeSetOverlays;

        [DatabaseField]
        [FieldToken("Field_Allergens")]
        [RefMapId(RefMappingIdentifier.DeclarationIngredientAllergen)]
        [AlwaysAvailableField]
        public EntityIdBlobCollection Allergens
        {
            get => _Allergens;
            set
            {
                // As with Categories, only a replaced collection raises AllergensDisplayValue;
                // in-place edits go unannounced here.
                if (Equals(_Allergens, value))
                {
                    return;
                }
                _Allergens = value;
                NotifyOfPropertyChange(nameof(AllergensDisplayValue));
                NotifyOfPropertyChange();
            }
        }

        private EntityIdBlobCollection _Allergens;

        [JsonIgnore]
        [FieldToken("Field_Allergens")]
        public string AllergensDisplayValue => string.Join(", ", Allergens.ListObjects.Select(x => (x as ListAllergen).DescriptionOrNoDescription));

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_FullAllergenHighlight")]
        public bool FullAllergenHighlight
        {
            get => _FullAllergenHighlight;
            set
            {
                if (_FullAllergenHighlight == value)
                {
                    return;
                }
                _FullAllergenHighlight = value;
                NotifyOfPropertyChange();
            }
        }

        private bool _FullAllergenHighlight;

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Origins")]
        [RefMapId(RefMappingIdentifier.DeclarationIngredientOrigin)]
        public EntityIdBlobCollection Origins
        {
            get => _Origins;
            set
            {
                // Replacing the collection re-announces OriginsDisplayValue, which joins this
                // collection's descriptions.
                if (Equals(_Origins, value))
                {
                    return;
                }
                _Origins = value;
                NotifyOfPropertyChange(nameof(OriginsDisplayValue));
                NotifyOfPropertyChange();
            }
        }

        private EntityIdBlobCollection _Origins;

        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ParameterDeclarationValue)]
        [AlwaysAvailableField]
        public ParameterDeclarationValueCollection ParameterDeclarationValues
        {
            get => _ParameterDeclarationValues;
            set
            {
                // The stored parameter values feed ParameterFieldListDisplayValuesList, so a
                // replaced collection re-announces it.
                if (Equals(_ParameterDeclarationValues, value))
                {
                    return;
                }
                _ParameterDeclarationValues = value;
                NotifyOfPropertyChange(nameof(ParameterFieldListDisplayValuesList));
                NotifyOfPropertyChange();
            }
        }

        private ParameterDeclarationValueCollection _ParameterDeclarationValues;

        [JsonIgnore]
        [FieldToken("Field_Origins")]
        public string OriginsDisplayValue => string.Join(", ", Origins.ListObjects.Select(x => (x as ListOrigin).DescriptionOrNoDescription));

        [DatabaseField]
        [FieldToken("Field_Nutrient")]
        public int? NutrientId
        {
            get => _NutrientId;
            set
            {
                if (Equals(_NutrientId, value))
                {
                    return;
                }
                _NutrientId = value;
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange();
            }
        }

        private int? _NutrientId;

        [JsonIgnore]
        [FieldToken("Field_Nutrient")]
        public ListNutrient? Nutrient => GetListObject<ListNutrient>(NutrientId, true);

        [JsonIgnore]
        public List<int> AllDeclarationSetParameterIds => DeclarationSet?.Parameters.EntityIds.ToList() ?? new List<int>();

        [JsonIgnore]
        public Dictionary<int, string> ParameterFieldListDisplayValuesList => GetParameterFieldListGridDisplayValue(AllDeclarationSetParameterIds);

        /// <summary>
        /// Maps parameter id to a comma-joined display text. Example: one entry with ParameterId 7
        /// and codes "a", "B", whose parameter lists Code "A"/Value "Red", "b"/Value " ", "c"/Value
        /// "Blue", with parameterIds [7, 9], gives 7 → "Red, " plus the translated no-description
        /// text, and 9 → the translated empty text.
        /// </summary>
        public Dictionary<int, string> GetParameterFieldListGridDisplayValue(List<int> parameterIds)
        {
            var retVal = new Dictionary<int, string>();
            // Each stored parameter value adds one entry. Dictionary.Add throws if two entries
            // share a ParameterId.
            foreach (var foopar in ParameterDeclarationValues)
            {
                var parfieldcodes = foopar.ParameterFieldListCodes.Select(x => x);
                // Keeps the parameter's list values whose Code matches one of the chosen codes,
                // ignoring case. Their order follows the parameter's list, not the order of the
                // codes.
                var values = foopar.Parameter.ListValues.Where(x => parfieldcodes.Contains(x.Code, StringComparer.OrdinalIgnoreCase))
                    .Select(x => (object)(x.Value?.ToString().IsNullOrWhiteSpace() != true ? x.Value : NorrorelTranslateToken.NoDescription.TokenTranslatedValue));
                var valueString = string.Join(", ", values);
                retVal.Add(foopar.ParameterId, valueString);
            }
            // A null id list is treated as empty. Ids already filled from stored values keep their
            // text, and repeated ids are skipped by the ContainsKey check.
            foreach (var parameterId in parameterIds ?? new List<int>())
            {
                if (!retVal.ContainsKey(parameterId))
                {
                    // Parameters of the set with no stored value still get a column entry, using
                    // the translated empty text.
                    retVal.Add(parameterId, NorrorelTranslateToken.Empty.TokenTranslatedValue);
                }
            }
            return retVal;
        }

        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
    }
}
