/*
 * Holds one ingredient's declaration values for editing, next to copies of the values as loaded,
 * and reports whether the row needs saving. Each editable value (percentage, default category,
 * addenda, processing aid, allergens, origins, parameter declaration values) has a current and an
 * Original property. A matching Changed property compares the two, and SaveRow ORs all of those
 * flags together with IsNew. Allergens, origins and parameter values also carry an Inherited set
 * from the declaration ingredient, which feeds only the display and tooltip strings and none of
 * the Changed flags. Every setter raises notifications for the computed properties that depend on
 * it, so a bound view sees DomainKey, display strings and SaveRow refresh after any assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using OverwritableObject = Norrorel.Framework.Core.OverwritableObject;

namespace Bestmix.Domain.Dtos
{
    public class IngredientDeclarationRow:OverwritableObjectWithListObjects, IHasFormattedTextValue, IHasExtraFormattedTextValue
    {
        /// <summary>
        /// Every collection starts as an empty collection of its matching domain type, so a row
        /// built by the parameterless constructor can be compared and displayed before anything is
        /// assigned.
        /// </summary>
        private EntityIdBlobCollection _addenda = new(BestmixDomainType.Library);
        private EntityIdBlobCollection _originalAddenda = new(BestmixDomainType.Library);
        private EntityIdBlobCollection _inheritedAllergens = new(BestmixDomainType.Allergen);
        private EntityIdBlobCollection _allergens = new(BestmixDomainType.Allergen);
        private EntityIdBlobCollection _originalAllergens = new(BestmixDomainType.Allergen);
        private EntityIdBlobCollection _inheritedOrigins = new(BestmixDomainType.Origin);
        private EntityIdBlobCollection _origins = new(BestmixDomainType.Origin);
        private EntityIdBlobCollection _originalOrigins = new(BestmixDomainType.Origin);
        /// <summary>
        /// The parameter collections also start empty, so the count comparison in
        /// CheckForParameterDeclarationChanges sees 0 against 0 until values are assigned.
        /// </summary>
        private ParameterDeclarationValueCollection _parameterDeclarationValues = new();
        private ParameterDeclarationValueCollection _originalParameterDeclarationValues = new();
        private ParameterDeclarationValueCollection _inheritedParameterDeclarationValues = new();

        /// <summary>
        /// Leaves ids at zero, nullable values at null, flags false and all collections empty.
        /// </summary>
        public IngredientDeclarationRow() {}

        /// <summary>
        /// Builds a row that is not yet stored. Original values stay at their defaults and IsNew is
        /// set, so SaveRow is true whatever the other comparisons return.
        /// </summary>
        public IngredientDeclarationRow(int ingredientId, DeclarationIngredient declarationIngredient,
            bool assignDefaultCategory)
        {
            IngredientId = ingredientId;
            DeclarationIngredientId = declarationIngredient.Id;
            // Inherited allergens and origins are assigned the collections returned by the
            // declaration ingredient, and these are shown beside the row's own values.
            InheritedAllergens = declarationIngredient.Allergens;
            InheritedOrigins = declarationIngredient.Origins;

            // A default category is picked only when asked for and only when it is unambiguous. If
            // the ingredient's categories are {7}, DefaultCategoryId becomes 7. With zero or two
            // or more categories it stays null.
            if (assignDefaultCategory && declarationIngredient.Categories.EntityIds.Count == 1) DefaultCategoryId = declarationIngredient.Categories.EntityIds.First();
            
            // A new row starts at 100 percent.
            Percentage = 100;
            IsNew = true;
        }

        /// <summary>
        /// Builds a row from a stored declaration value. Each current property and its Original
        /// counterpart are set from the same source value, so every Changed comparison starts from
        /// identical inputs and IsNew stays false.
        /// </summary>
        public IngredientDeclarationRow(int key, int ingredientId, IngredientDeclarationValue ingredientDeclarationValue, int declarationIngredientId, List<int> declarationIngredientAllergens, List<int> declarationIngredientOrigins, ParameterDeclarationValueCollection declarationIngredientParameterDeclarationValues, List<int> allDeclarationSetParameterIds)
        {
            Key = key;
            IngredientId = ingredientId;
            Percentage = ingredientDeclarationValue.Percentage;
            OriginalPercentage = ingredientDeclarationValue.Percentage;
            DefaultCategoryId = ingredientDeclarationValue.DefaultCategoryId;
            OriginalDefaultCategoryId = ingredientDeclarationValue.DefaultCategoryId;
            
            Addenda = ingredientDeclarationValue.Addenda;
            OriginalAddenda = ingredientDeclarationValue.Addenda;
            DeclarationIngredientId = declarationIngredientId;
            ProcessingAid = ingredientDeclarationValue.ProcessingAid;
            OriginalProcessingAid = ingredientDeclarationValue.ProcessingAid;
            Allergens = ingredientDeclarationValue.Allergens;
            OriginalAllergens = ingredientDeclarationValue.Allergens;
            // The inherited ids are appended into the collection the field already holds, rather
            // than replacing that collection with the caller's list.
            InheritedAllergens.EntityIds.AddRange(declarationIngredientAllergens);
            Origins = ingredientDeclarationValue.Origins;
            OriginalOrigins = ingredientDeclarationValue.Origins;
            InheritedOrigins.EntityIds.AddRange(declarationIngredientOrigins);
            ParameterDeclarationValues = ingredientDeclarationValue.ParameterDeclarationValues;
            OriginalParameterDeclarationValues = ingredientDeclarationValue.ParameterDeclarationValues;
            // Inherited parameter values and the full set of parameter ids are only read by the
            // display and tooltip dictionaries.
            InheritedParameterDeclarationValues = declarationIngredientParameterDeclarationValues;
            AllDeclarationSetParameterIds = allDeclarationSetParameterIds;
        }

        /// <summary>
        /// Combines the ingredient id, the declaration ingredient id and the default category, with
        /// a missing category counted as 0. Ingredient 12 with declaration ingredient 5 and no
        /// category gives the key for (12, 5, 0). Two rows that differ only in category therefore
        /// get different keys.
        /// </summary>
        public string DomainKey =>
            OverwritableObject.CreateDomainKey(IngredientId, DeclarationIngredientId, DefaultCategoryId ?? 0);

        private int? _key;

        /// <summary>
        /// Key takes no part in DomainKey or SaveRow.
        /// </summary>
        public int? Key
        {
            get => _key;
            set
            {
                // Each setter returns early on an equal value, so reassigning the same value
                // raises no notifications.
                if (_key == value) return;

                _key = value; NotifyOfPropertyChange();
            }
        }


        private int _ingredientId;

        public int IngredientId
        {
            get => _ingredientId;
            set
            {
                if (_ingredientId == value) return;

                _ingredientId = value;
                // DomainKey and Ingredient are both derived from this id, so listeners are told to
                // re-read them.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(()=>Ingredient);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Looked up again from the id through the base class on every read, and left out of JSON
        /// because only the id is stored.
        /// </summary>
        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

        private double? _percentage;

        public double? Percentage
        {
            get => _percentage;
            set
            {
                if (_percentage == value) return;

                _percentage = value;
                // Notifies PercentageChanged and SaveRow, since both are derived from this value.
                NotifyOfPropertyChange(()=>PercentageChanged);
                NotifyOfPropertyChange(()=> SaveRow);
                NotifyOfPropertyChange();
            }
        }

        private double? _originalPercentage;

        public double? OriginalPercentage
        {
            get => _originalPercentage;
            set
            {
                if (_originalPercentage == value) return;

                _originalPercentage = value;
                NotifyOfPropertyChange(()=>PercentageChanged);
                NotifyOfPropertyChange(()=> SaveRow);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Uses EqualsWithinTolerance instead of exact equality, so values that differ only within
        /// that helper's tolerance count as unchanged.
        /// </summary>
        [JsonIgnore]
        public bool PercentageChanged => !Percentage.EqualsWithinTolerance(OriginalPercentage);

        private int? _defaultCategoryId;

        public int? DefaultCategoryId
        {
            get => _defaultCategoryId;
            set
            {
                if (_defaultCategoryId == value) return;

                // The category id feeds DomainKey, the category object and both extra description
                // strings, so all of them are notified.
                _defaultCategoryId = value;
                NotifyOfPropertyChange(()=>DomainKey);
                NotifyOfPropertyChange(() => DefaultCategoryChanged);
                NotifyOfPropertyChange(() => SaveRow);
                NotifyOfPropertyChange(() => DefaultCategory);
                NotifyOfPropertyChange(()=>ExtraDescriptionOrNoDescription);
                NotifyOfPropertyChange(()=>ExtraUnformattedTextValue);
                NotifyOfPropertyChange();
            }
        }

        private int? _originalDefaultCategoryId;

        public int? OriginalDefaultCategoryId
        {
            get => _originalDefaultCategoryId;
            set
            {
                if (_originalDefaultCategoryId == value) return;

                _originalDefaultCategoryId = value;
                NotifyOfPropertyChange(() => DefaultCategoryChanged);
                NotifyOfPropertyChange(() => SaveRow);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Plain nullable comparison: null against 3 counts as changed, and null against null does
        /// not.
        /// </summary>
        [JsonIgnore]
        public bool DefaultCategoryChanged => DefaultCategoryId != OriginalDefaultCategoryId;

        [JsonIgnore]
        public ListDeclarationCategory DefaultCategory
        {
            // Setting the object only changes the id. Assigning null clears DefaultCategoryId, and
            // the lookup then follows from the id.
            get => GetListObject<ListDeclarationCategory>(DefaultCategoryId);
            set
            {
                if (Equals(DefaultCategory,value)) return;

                DefaultCategoryId = value?.Id;
                NotifyOfPropertyChange(() => ExtraDescriptionOrNoDescription);
                NotifyOfPropertyChange(()=>ExtraUnformattedTextValue);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Passes null into DescriptionOrNoDescription when there is no category or it has no
        /// description text, so that helper decides what is shown for a row without a category.
        /// </summary>
        [JsonIgnore]
        public string ExtraDescriptionOrNoDescription => (DefaultCategory?.Description?.Text).DescriptionOrNoDescription();

        /// <summary>
        /// The same extra text with the custom format tags stripped by RichTextParser.
        /// </summary>
        [JsonIgnore]
        public string ExtraUnformattedTextValue => RichTextParser.WithoutCustomFormatTags(ExtraDescriptionOrNoDescription);

        public EntityIdBlobCollection Addenda
        {
            get => _addenda;
            set
            {
                // The guard compares collection objects with Equals. Edits made inside an existing
                // collection do not pass through this setter and raise none of these
                // notifications.
                if (Equals(_addenda, value)) return;

                _addenda = value;
                NotifyOfPropertyChange(() => AddendaChanged);
                NotifyOfPropertyChange(() => SaveRow);
                NotifyOfPropertyChange(()=>AddendaDisplayValue);
                NotifyOfPropertyChange();
            }
        }

        public EntityIdBlobCollection OriginalAddenda
        {
            get => _originalAddenda;
            set
            {
                if (Equals(_originalAddenda, value)) return;

                _originalAddenda = value;
                NotifyOfPropertyChange(()=>AddendaChanged);
                NotifyOfPropertyChange(()=> SaveRow);
                NotifyOfPropertyChange();
            }
        }
	
        /// <summary>
        /// Compares as sets, so order and repeats are ignored. Current {3,1} against original
        /// {1,3,3} counts as unchanged.
        /// </summary>
        [JsonIgnore]
        public bool AddendaChanged => !Addenda.EntityIds.ToHashSet().SetEquals(OriginalAddenda.EntityIds);

        private int _declarationIngredientId;

        public int DeclarationIngredientId
        {
            get => _declarationIngredientId;
            set
            {
                if (_declarationIngredientId == value) return;

                // The declaration ingredient id drives the description strings and the additive
                // check, so each of them is notified along with DomainKey.
                _declarationIngredientId = value; 
                NotifyOfPropertyChange(()=>DomainKey);
                NotifyOfPropertyChange(()=>DeclarationIngredient);
                NotifyOfPropertyChange(()=>DescriptionOrNoDescription);
                NotifyOfPropertyChange(()=>UnformattedTextValue);
                NotifyOfPropertyChange(()=>IsTypeAdditive);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Looked up from the id on each read through the base class.
        /// </summary>
        [JsonIgnore]
        public ListDeclarationIngredient DeclarationIngredient => GetListObject<ListDeclarationIngredient>(DeclarationIngredientId);

        /// <summary>
        /// Passes null into DescriptionOrNoDescription when the ingredient or its description text
        /// is missing.
        /// </summary>
        [JsonIgnore]
        public string DescriptionOrNoDescription => (DeclarationIngredient?.Description?.Text).DescriptionOrNoDescription();
        
        [JsonIgnore]
        public string UnformattedTextValue => RichTextParser.WithoutCustomFormatTags(DescriptionOrNoDescription);

        private bool _processingAid;

        public bool ProcessingAid
        {
            get => _processingAid;
            set
            {
                if (_processingAid == value) return;

                _processingAid = value;
                NotifyOfPropertyChange(()=>ProcessingAidChanged);
                NotifyOfPropertyChange(()=> SaveRow);
                NotifyOfPropertyChange();
            }
        }

        private bool _originalProcessingAid;

        public bool OriginalProcessingAid
        {
            get => _originalProcessingAid;
            set
            {
                if (_originalProcessingAid == value) return;

                _originalProcessingAid = value; 
                NotifyOfPropertyChange(()=>ProcessingAidChanged);
                NotifyOfPropertyChange(()=> SaveRow);
                NotifyOfPropertyChange();
            }
        }
	
        /// <summary>
        /// Direct flag comparison, one of the inputs to SaveRow.
        /// </summary>
        [JsonIgnore]
        public bool ProcessingAidChanged => ProcessingAid != OriginalProcessingAid;
        /// <summary>
        /// Notifies only the display and tooltip strings. Inherited allergens are not part of
        /// AllergensChanged or SaveRow.
        /// </summary>
        public EntityIdBlobCollection InheritedAllergens
        {
            get => _inheritedAllergens;
            set
            {
                if (Equals(_inheritedAllergens, value)) return;

                _inheritedAllergens = value;
                NotifyOfPropertyChange(()=>AllergensDisplayValue);
                NotifyOfPropertyChange(()=>AllergensToolTipValue);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The row's own allergens, which are compared against OriginalAllergens and shown after
        /// the inherited ones.
        /// </summary>
        public EntityIdBlobCollection Allergens
        {
            get => _allergens;
            set
            {
                if (Equals(_allergens, value)) return;

                _allergens = value;
                NotifyOfPropertyChange(()=>AllergensChanged);
                NotifyOfPropertyChange(()=> SaveRow);
                NotifyOfPropertyChange(()=>AllergensDisplayValue);
                NotifyOfPropertyChange(()=>AllergensToolTipValue);
                NotifyOfPropertyChange();
            }
        }

        public EntityIdBlobCollection OriginalAllergens
        {
            get => _originalAllergens;
            set
            {
                if (Equals(_originalAllergens, value)) return;

                _originalAllergens = value;
                NotifyOfPropertyChange(()=>AllergensChanged);
                NotifyOfPropertyChange(()=> SaveRow);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Set comparison, so reordering the same allergen ids does not mark the row for saving.
        /// </summary>
        [JsonIgnore]
        public bool AllergensChanged => !Allergens.EntityIds.ToHashSet().SetEquals(OriginalAllergens.EntityIds);

        /// <summary>
        /// Inherited names are wrapped in a grey color tag and the row's own names follow. The
        /// separating comma appears only when both lists are non-empty. Inherited [Milk] with own
        /// [Egg, Soy] gives &lt;color name="Grey"&gt;Milk&lt;/color&gt;, Egg, Soy. With nothing
        /// inherited it gives an empty grey tag followed by Egg, Soy. A null ListObjects is treated
        /// as an empty list.
        /// </summary>
        [JsonIgnore]
        public string AllergensDisplayValue =>
            $"<color name=\"Grey\">{string.Join(", ", InheritedAllergens.ListObjects?.Select(x=>(x as ListAllergen).DescriptionOrNoDescription) ?? Array.Empty<string>())}</color>{(InheritedAllergens.ListObjects.IsNotNullOrEmpty() && Allergens.ListObjects.IsNotNullOrEmpty() ? ", " : "")}{string.Join(", ", Allergens.ListObjects?.Select(x=>(x as ListAllergen).DescriptionOrNoDescription) ?? Array.Empty<string>())}";
        
        /// <summary>
        /// The same text as the display value, without the color tag.
        /// </summary>
        [JsonIgnore]
        public string AllergensToolTipValue =>
            $"{string.Join(", ", InheritedAllergens.ListObjects?.Select(x=>(x as ListAllergen).DescriptionOrNoDescription) ?? Array.Empty<string>())}{(InheritedAllergens.ListObjects.IsNotNullOrEmpty() && Allergens.ListObjects.IsNotNullOrEmpty() ? ", " : "")}{string.Join(", ", Allergens.ListObjects?.Select(x=>(x as ListAllergen).DescriptionOrNoDescription) ?? Array.Empty<string>())}";
        /// <summary>
        /// Like the inherited allergens, these affect only the display and tooltip strings and
        /// never OriginsChanged or SaveRow.
        /// </summary>
        public EntityIdBlobCollection InheritedOrigins
        {
            get => _inheritedOrigins;
            set
            {
                if (Equals(_inheritedOrigins, value)) return;

                _inheritedOrigins = value;
                NotifyOfPropertyChange(()=>OriginsDisplayValue);
                NotifyOfPropertyChange(()=>OriginsToolTipValue);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The row's own origins, compared against OriginalOrigins.
        /// </summary>
        public EntityIdBlobCollection Origins
        {
            get => _origins;
            set
            {
                if (Equals(_origins, value)) return;

                _origins = value;
                NotifyOfPropertyChange(()=>OriginsChanged);
                NotifyOfPropertyChange(()=> SaveRow);
                NotifyOfPropertyChange(()=>OriginsDisplayValue);
                NotifyOfPropertyChange(()=>OriginsToolTipValue);
                NotifyOfPropertyChange();
            }
        }

        public EntityIdBlobCollection OriginalOrigins
        {
            get => _originalOrigins;
            set
            {
                if (Equals(_originalOrigins, value)) return;

                _originalOrigins = value;
                NotifyOfPropertyChange(()=>OriginsChanged);
                NotifyOfPropertyChange(()=> SaveRow);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Set comparison of origin ids, ignoring order and repeats.
        /// </summary>
        [JsonIgnore]
        public bool OriginsChanged => !Origins.EntityIds.ToHashSet().SetEquals(OriginalOrigins.EntityIds);

        /// <summary>
        /// Built like the allergen display value: inherited origins in grey, then the row's own,
        /// with a comma only when both are non-empty.
        /// </summary>
        [JsonIgnore]
        public string OriginsDisplayValue =>
            $"<color name=\"Grey\">{string.Join(", ", InheritedOrigins.ListObjects?.Select(x=>(x as ListOrigin).DescriptionOrNoDescription) ?? Array.Empty<string>())}</color>{(InheritedOrigins.ListObjects.IsNotNullOrEmpty() && Origins.ListObjects.IsNotNullOrEmpty() ? ", " : "")}{string.Join(", ", Origins.ListObjects?.Select(x=>(x as ListOrigin).DescriptionOrNoDescription) ?? Array.Empty<string>())}";
        
        /// <summary>
        /// The origin text without the color tag.
        /// </summary>
        [JsonIgnore]
        public string OriginsToolTipValue =>
            $"{string.Join(", ", InheritedOrigins.ListObjects?.Select(x=>(x as ListOrigin).DescriptionOrNoDescription) ?? Array.Empty<string>())}{(InheritedOrigins.ListObjects.IsNotNullOrEmpty() && Origins.ListObjects.IsNotNullOrEmpty() ? ", " : "")}{string.Join(", ", Origins.ListObjects?.Select(x=>(x as ListOrigin).DescriptionOrNoDescription) ?? Array.Empty<string>())}";

        /// <summary>
        /// Compares the declaration ingredient's type name with the name of the Additive type.
        /// </summary>
        [JsonIgnore]
        public bool IsTypeAdditive => DeclarationIngredient.TypeName == DeclarationIngredientType.Additive.Name;

        /// <summary>
        /// Joins the library codes of the addenda with commas, or gives an empty string when
        /// ListObjects is null.
        /// </summary>
        [JsonIgnore]
        public string AddendaDisplayValue => string.Join(", ", Addenda.ListObjects?.Select(x=>(x as ListLibrary).Code) ?? new List<string>());

        private bool _isNew;

        public bool IsNew
        {
            get => _isNew;
            set
            {
                if (_isNew == value) return;

                // A new row must always be saved, so SaveRow is notified along with IsNew.
                _isNew = value; NotifyOfPropertyChange(()=>SaveRow);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// True when any single comparison differs or the row is new. Inherited collections, Key
        /// and AllDeclarationSetParameterIds have no effect on it.
        /// </summary>
        [JsonIgnore]
        public bool SaveRow => 
            PercentageChanged 
            || DefaultCategoryChanged 
            || AddendaChanged
            || ProcessingAidChanged
            || AllergensChanged
            || OriginsChanged
            || IsNew
            || ParameterDeclarationValuesChanged;

        /// <summary>
        /// Always false for this row.
        /// </summary>
        [JsonIgnore]
        public bool IsMultiSelectReadOnly => false;

        private List<int> _allDeclarationSetParameterIds;

        /// <summary>
        /// Passed to both parameter dictionaries, which are notified when the list object is
        /// replaced.
        /// </summary>
        public List<int> AllDeclarationSetParameterIds
        {
            get => _allDeclarationSetParameterIds;
            set
            {
                if (Equals(_allDeclarationSetParameterIds, value)) return;

                _allDeclarationSetParameterIds = value;
                NotifyOfPropertyChange(()=>ParameterFieldListDisplayValuesList);
                NotifyOfPropertyChange(()=>ParameterFieldListTooltipValuesList);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Recomputed on every read by the helper from the current values, the inherited values and
        /// the set's parameter ids.
        /// </summary>
        [JsonIgnore]
        public Dictionary<int, string> ParameterFieldListDisplayValuesList =>
            ParameterDeclarationValueHelper.GetParameterDisplayValuesDictionary(ParameterDeclarationValues, InheritedParameterDeclarationValues, AllDeclarationSetParameterIds);

        /// <summary>
        /// Built the same way as the display dictionary, through the helper's tooltip variant.
        /// </summary>
        [JsonIgnore]
        public Dictionary<int, string> ParameterFieldListTooltipValuesList =>
            ParameterDeclarationValueHelper.GetParameterTooltipValuesDictionary(ParameterDeclarationValues, InheritedParameterDeclarationValues, AllDeclarationSetParameterIds);

        public ParameterDeclarationValueCollection ParameterDeclarationValues
        {
            get => _parameterDeclarationValues;
            set
            {
                // Replacing the collection changes the display dictionaries and the changed state,
                // so both groups are notified.
                if (Equals(_parameterDeclarationValues, value)) return;

                _parameterDeclarationValues = value;
                NotifyOfPropertyChange(()=>ParameterFieldListDisplayValuesList);
                NotifyOfPropertyChange(()=>ParameterFieldListTooltipValuesList);
                NotifyOfPropertyChange(()=>ParameterDeclarationValuesChanged);
                NotifyOfPropertyChange(()=> SaveRow);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The baseline that CheckForParameterDeclarationChanges compares against.
        /// </summary>
        public ParameterDeclarationValueCollection OriginalParameterDeclarationValues
        {
            get => _originalParameterDeclarationValues;
            set
            {
                if (Equals(_originalParameterDeclarationValues, value)) return;

                _originalParameterDeclarationValues = value; 
                NotifyOfPropertyChange(()=>ParameterDeclarationValuesChanged);
                NotifyOfPropertyChange(()=> SaveRow);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Feeds only the two dictionaries and never the changed state.
        /// </summary>
        public ParameterDeclarationValueCollection InheritedParameterDeclarationValues
        {
            get => _inheritedParameterDeclarationValues;
            set
            {
                if (Equals(_inheritedParameterDeclarationValues, value)) return;

                _inheritedParameterDeclarationValues = value; 
                NotifyOfPropertyChange(()=>ParameterFieldListDisplayValuesList);
                NotifyOfPropertyChange(()=>ParameterFieldListTooltipValuesList);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Not cached: each read walks both collections again.
        /// </summary>
        [JsonIgnore]
        public bool ParameterDeclarationValuesChanged => CheckForParameterDeclarationChanges();

        /// <summary>
        /// Works in three steps: a count check, a lookup of each current value in the originals,
        /// and a lookup of each original in the current values. Matching is by DomainKey, and field
        /// list codes are compared as sets. Current A:[x,y] against original A:[y,x] counts as
        /// unchanged. Current {A,B} against original {A,C} has equal counts, but B is not found, so
        /// the result is true.
        /// </summary>
        private bool CheckForParameterDeclarationChanges()
        {
            // Differing counts prove a change without any lookups.
            if (ParameterDeclarationValues.Count != OriginalParameterDeclarationValues.Count) return true;

            foreach (var parameterDeclarationValue in ParameterDeclarationValues)
            {
                var originalParameterDeclarationValue =
                    OriginalParameterDeclarationValues.GetByDomainKey(parameterDeclarationValue.DomainKey);
                if (originalParameterDeclarationValue == null) return true;

                // Order of the field list codes does not matter, only which codes are present.
                if (!parameterDeclarationValue.ParameterFieldListCodes.ToHashSet()
                        .SetEquals(originalParameterDeclarationValue.ParameterFieldListCodes)) return true;
            }

            // Catches an original that has no current counterpart even when counts match. Current
            // {A,A} against original {A,B} finds A both times in the first loop, and only this
            // loop finds that B is missing.
            foreach (var parameterOriginalDeclarationValue in OriginalParameterDeclarationValues)
            {
                if (ParameterDeclarationValues.GetByDomainKey(parameterOriginalDeclarationValue.DomainKey) == null)
                    return true;
            }

            return false;
        }
    }
}
