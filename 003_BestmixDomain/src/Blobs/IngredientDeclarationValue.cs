/*
 * Holds one ingredient declaration row as a serializable blob: the declaration ingredient with its
 * percentage, default category, processing-aid flag, declaration set and method, plus the row's
 * own allergens, origins, addenda and parameter declaration values. Id properties are stored under
 * short JSON names and resolved to list objects through GetListObject. Derived display and tooltip
 * values combine what the resolved DeclarationIngredient already carries (the inherited part) with
 * the row's own entries. Every setter returns early on an unchanged value; otherwise it stores the
 * value and raises change notifications for each derived property that reads it, so bound views
 * stay current.
 */
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Blobs
{
    [Serializable]
    public class IngredientDeclarationValue : BlobValue
    {
        public IngredientDeclarationValue()
        {
            // The collections start empty rather than null, because the display properties below
            // read Allergens.ListObjects, Origins.ListObjects and Addenda.ListObjects directly.
            // Each collection carries the domain type its ids refer to.
            Allergens = new EntityIdBlobCollection(BestmixDomainType.Allergen, Array.Empty<int>());
            Addenda = new EntityIdBlobCollection(BestmixDomainType.Library, Array.Empty<int>());
            Origins = new EntityIdBlobCollection(BestmixDomainType.Origin, Array.Empty<int>());
            ParameterDeclarationValues = new ParameterDeclarationValueCollection();
        }

        private int _Key;

        /// <summary>
        /// Key is the only field marked as a domain key, and DomainKey is built from it, so
        /// changing Key also notifies DomainKey.
        /// </summary>
        [JsonProperty("KEY")]
        [DomainKeyField(1)]
        [DatabaseField]
        public int Key
        {
            get => _Key;
            set
            {
                if (_Key == value) return;
                _Key = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Key));
            }
        }

        /// <summary>
        /// This identifies the row by ingredient and default category instead of by Key. The
        /// setters of both ids notify it.
        /// </summary>
        [JsonIgnore]
        public string FunctionalDomainKey => CreateDomainKey(DeclarationIngredientId, DefaultCategoryId);

        private int _DeclarationIngredientId;

        [JsonProperty("ID")]
        [DatabaseField]
        public int DeclarationIngredientId
        {
            get => _DeclarationIngredientId;
            set
            {
                // The notifications cover every property that reads through DeclarationIngredient:
                // the inherited allergens, origins and parameter values, their display and tooltip
                // strings, and IsTypeAdditive.
                if (_DeclarationIngredientId == value) return;
                _DeclarationIngredientId = value;
                NotifyOfPropertyChange(nameof(FunctionalDomainKey));
                NotifyOfPropertyChange(nameof(DeclarationIngredient));
                NotifyOfPropertyChange(nameof(InheritedAllergens));
                NotifyOfPropertyChange(nameof(AllergensDisplayValue));
                NotifyOfPropertyChange(nameof(AllergensToolTipValue));
                NotifyOfPropertyChange(nameof(InheritedOrigins));
                NotifyOfPropertyChange(nameof(OriginsDisplayValue));
                NotifyOfPropertyChange(nameof(OriginsToolTipValue));
                NotifyOfPropertyChange(nameof(InheritedParameterDeclarationValues));
                NotifyOfPropertyChange(nameof(ParameterFieldListDisplayValuesList));
                NotifyOfPropertyChange(nameof(ParameterFieldListTooltipValuesList));
                NotifyOfPropertyChange(nameof(IsTypeAdditive));
                NotifyOfPropertyChange(nameof(DeclarationIngredientId));
            }
        }

        [JsonIgnore]
        public ListDeclarationIngredient DeclarationIngredient => GetListObject<ListDeclarationIngredient>(DeclarationIngredientId);

        private double? _Percentage;

        [JsonProperty("P")]
        [DatabaseField]
        public double? Percentage
        {
            get => _Percentage;
            set
            {
                // Nullable Equals compares presence and value, so null to null returns early,
                // while null to 0 counts as a change.
                if (_Percentage.Equals(value)) return;
                _Percentage = value;
                NotifyOfPropertyChange(nameof(Percentage));
            }
        }

        private int? _DefaultCategoryId;

        [JsonProperty("DC")]
        [DatabaseField]
        public int? DefaultCategoryId
        {
            get => _DefaultCategoryId;
            set
            {
                // Only FunctionalDomainKey and DefaultCategory depend on this id; DomainKey does
                // not.
                if (_DefaultCategoryId == value) return;
                _DefaultCategoryId = value;
                NotifyOfPropertyChange(nameof(FunctionalDomainKey));
                NotifyOfPropertyChange(nameof(DefaultCategory));
                NotifyOfPropertyChange(nameof(DefaultCategoryId));
            }
        }

        [JsonIgnore]
        public ListDeclarationCategory DefaultCategory => GetListObject<ListDeclarationCategory>(DefaultCategoryId);

        private bool _ProcessingAid;

        [JsonProperty("PA")]
        [DatabaseField]
        public bool ProcessingAid
        {
            get => _ProcessingAid;
            set
            {
                if (_ProcessingAid == value) return;
                _ProcessingAid = value;
                NotifyOfPropertyChange(nameof(ProcessingAid));
            }
        }

        private int _DeclarationSetId;

        [JsonProperty("DSID")]
        [DatabaseField]
        public int DeclarationSetId
        {
            get => _DeclarationSetId;
            set
            {
                if (_DeclarationSetId == value) return;
                _DeclarationSetId = value;
                // The declaration set decides which parameter ids are listed, so the parameter
                // display and tooltip dictionaries are refreshed along with the set itself.
                NotifyOfPropertyChange(nameof(DeclarationSet));
                NotifyOfPropertyChange(nameof(AllDeclarationSetParameterIds));
                NotifyOfPropertyChange(nameof(ParameterFieldListDisplayValuesList));
                NotifyOfPropertyChange(nameof(ParameterFieldListTooltipValuesList));
                NotifyOfPropertyChange(nameof(DeclarationSetId));
            }
        }

        [JsonIgnore]
        public ListDeclarationSet DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId);

        private int? _DeclarationMethodId;

        [JsonProperty("DMID")]
        [DatabaseField]
        public int? DeclarationMethodId
        {
            get => _DeclarationMethodId;
            set
            {
                if (_DeclarationMethodId == value) return;
                _DeclarationMethodId = value;
                NotifyOfPropertyChange(nameof(DeclarationMethod));
                NotifyOfPropertyChange(nameof(DeclarationMethodId));
            }
        }

        [JsonIgnore]
        public ListDeclarationMethod DeclarationMethod => GetListObject<ListDeclarationMethod>(DeclarationMethodId);

        /// <summary>
        /// This reads through DeclarationIngredient and gives an empty collection when the id does
        /// not resolve to a list object.
        /// </summary>
        [JsonIgnore]
        public EntityIdBlobCollection InheritedAllergens => DeclarationIngredient?.Allergens ?? new EntityIdBlobCollection(BestmixDomainType.Allergen, Array.Empty<int>());

        private EntityIdBlobCollection _Allergens;

        [JsonProperty("A")]
        [DatabaseField]
        public EntityIdBlobCollection Allergens
        {
            get => _Allergens;
            set
            {
                // The static Equals handles null on either side before comparing the old and new
                // collection.
                if (Equals(_Allergens, value)) return;
                _Allergens = value;
                NotifyOfPropertyChange(nameof(AllergensDisplayValue));
                NotifyOfPropertyChange(nameof(AllergensToolTipValue));
                NotifyOfPropertyChange(nameof(Allergens));
            }
        }

        /// <summary>
        /// Inherited descriptions come first inside a grey color tag, followed by the row's own
        /// descriptions. The ", " between the two groups appears only when both groups are
        /// non-empty. For example, inherited A, B and own C give `&lt;color name="Grey"&gt;A,
        /// B&lt;/color&gt;, C`. With nothing inherited, the tag is still written but is empty.
        /// Entries are cast to ListAllergen with as.
        /// </summary>
        [JsonIgnore]
        public string AllergensDisplayValue => "<color name=\"Grey\">" + string.Join(", ", InheritedAllergens.ListObjects.Select(x => (x as ListAllergen).DescriptionOrNoDescription)) + "</color>" + (InheritedAllergens.ListObjects.Any() && Allergens.ListObjects.Any() ? ", " : "") + string.Join(", ", Allergens.ListObjects.Select(x => (x as ListAllergen).DescriptionOrNoDescription));

        /// <summary>
        /// Uses the same order and separator rule as the display value, but without color markup.
        /// If the own list is null, an empty array is joined in its place.
        /// </summary>
        [JsonIgnore]
        public string AllergensToolTipValue => $"{string.Join(", ", InheritedAllergens.ListObjects?.Select(x => (x as ListAllergen).DescriptionOrNoDescription))}{(InheritedAllergens.ListObjects.IsNotNullOrEmpty() && Allergens.ListObjects.IsNotNullOrEmpty() ? ", " : "")}{string.Join(", ", Allergens.ListObjects?.Select(x => (x as ListAllergen).DescriptionOrNoDescription) ?? new string[0])}";

        /// <summary>
        /// Falls back to an empty Origin-typed collection when the ingredient id does not resolve.
        /// </summary>
        [JsonIgnore]
        public EntityIdBlobCollection InheritedOrigins => DeclarationIngredient?.Origins ?? new EntityIdBlobCollection(BestmixDomainType.Origin, Array.Empty<int>());

        private EntityIdBlobCollection _Origins;

        [JsonProperty("O")]
        [DatabaseField]
        public EntityIdBlobCollection Origins
        {
            get => _Origins;
            set
            {
                if (Equals(_Origins, value)) return;
                _Origins = value;
                NotifyOfPropertyChange(nameof(OriginsDisplayValue));
                NotifyOfPropertyChange(nameof(OriginsToolTipValue));
                NotifyOfPropertyChange(nameof(Origins));
            }
        }

        /// <summary>
        /// Follows the allergen display pattern: inherited origins in grey, then the row's own,
        /// with the joining ", " only when both groups have entries.
        /// </summary>
        [JsonIgnore]
        public string OriginsDisplayValue => "<color name=\"Grey\">" + string.Join(", ", InheritedOrigins.ListObjects?.Select(x => (x as ListOrigin).DescriptionOrNoDescription)) + "</color>" + (InheritedOrigins.ListObjects.IsNotNullOrEmpty() && Origins.ListObjects.IsNotNullOrEmpty() ? ", " : "") + string.Join(", ", Origins.ListObjects?.Select(x => (x as ListOrigin).DescriptionOrNoDescription));

        [JsonIgnore]
        public string OriginsToolTipValue => $"{string.Join(", ", InheritedOrigins.ListObjects?.Select(x => (x as ListOrigin).DescriptionOrNoDescription))}{(InheritedOrigins.ListObjects.IsNotNullOrEmpty() && Origins.ListObjects.IsNotNullOrEmpty() ? ", " : "")}{string.Join(", ", Origins.ListObjects?.Select(x => (x as ListOrigin).DescriptionOrNoDescription) ?? new string[0])}";

        private EntityIdBlobCollection _Addenda;

        [JsonProperty("ADD")]
        [DatabaseField]
        public EntityIdBlobCollection Addenda
        {
            get => _Addenda;
            set
            {
                if (Equals(_Addenda, value)) return;
                _Addenda = value;
                NotifyOfPropertyChange(nameof(AddendaDisplayValue));
                NotifyOfPropertyChange(nameof(Addenda));
            }
        }

        /// <summary>
        /// Addenda are shown by library Code rather than description, and there is no inherited
        /// part. A null ListObjects gives an empty string.
        /// </summary>
        [JsonIgnore]
        public string AddendaDisplayValue => string.Join(", ", Addenda.ListObjects?.Select(x => (x as ListLibrary).Code) ?? new List<string>());

        private ParameterDeclarationValueCollection _ParameterDeclarationValues;

        [JsonProperty("PDV")]
        [DatabaseField]
        public ParameterDeclarationValueCollection ParameterDeclarationValues
        {
            get => _ParameterDeclarationValues;
            set
            {
                if (Equals(_ParameterDeclarationValues, value)) return;
                _ParameterDeclarationValues = value;
                NotifyOfPropertyChange(nameof(ParameterFieldListDisplayValuesList));
                NotifyOfPropertyChange(nameof(ParameterFieldListTooltipValuesList));
                NotifyOfPropertyChange(nameof(ParameterDeclarationValues));
            }
        }

        /// <summary>
        /// Supplies the ingredient's own parameter values as the inherited side for the parameter
        /// dictionaries below, or an empty collection.
        /// </summary>
        [JsonIgnore]
        public ParameterDeclarationValueCollection InheritedParameterDeclarationValues => DeclarationIngredient?.ParameterDeclarationValues ?? new ParameterDeclarationValueCollection();

        [JsonIgnore]
        public bool IsMultiSelectReadOnly => false;

        /// <summary>
        /// Marked JsonIgnore, so this flag is not written to JSON; it only raises its own change
        /// notification.
        /// </summary>
        private bool _IsRowReadonly;
        [JsonIgnore]
        public bool IsRowReadonly
        {
            get => _IsRowReadonly;
            set
            {
                if (_IsRowReadonly == value) return;
                _IsRowReadonly = value;
                NotifyOfPropertyChange(nameof(IsRowReadonly));
            }
        }


        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Key);

        /// <summary>
        /// Compares the resolved ingredient's TypeName with the Name of the Additive entry of the
        /// declaration ingredient type enum.
        /// </summary>
        [JsonIgnore]
        public bool IsTypeAdditive => DeclarationIngredient.TypeName == NorrorelEnums.DeclarationIngredientType.Additive.Name;

        /// <summary>
        /// Copies the declaration set's parameter ids into a new list on each read, or returns an
        /// empty list when the set does not resolve.
        /// </summary>
        [JsonIgnore]
        public List<int> AllDeclarationSetParameterIds => DeclarationSet?.Parameters.EntityIds.ToList() ?? new List<int>();

        /// <summary>
        /// Built by the helper from the row's own values, the inherited values and the set's
        /// parameter ids. It is recomputed on every read, which is why the setters of those inputs
        /// notify it.
        /// </summary>
        [JsonIgnore]
        public Dictionary<int, string> ParameterFieldListDisplayValuesList =>
            ParameterDeclarationValueHelper.GetParameterDisplayValuesDictionary(ParameterDeclarationValues, InheritedParameterDeclarationValues, AllDeclarationSetParameterIds);

        [JsonIgnore]
        public Dictionary<int, string> ParameterFieldListTooltipValuesList =>
            ParameterDeclarationValueHelper.GetParameterTooltipValuesDictionary(ParameterDeclarationValues, InheritedParameterDeclarationValues, AllDeclarationSetParameterIds);
    }
}
