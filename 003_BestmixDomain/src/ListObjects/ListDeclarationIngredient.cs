/*
 * Holds a declaration ingredient as a list entry, keeping its state in private fields behind
 * setters. Each setter skips an equal value and otherwise notifies the property and the computed
 * properties that read it. Code forms the domain key, and FolderId with DeclarationSetId forms the
 * security key. The ingredient links to categories, allergens and origins through id collections,
 * and each collection is turned into a comma-separated list of descriptions for display. The
 * constructor assigns Allergens and Origins a collection for their domain type, while Categories
 * and ParameterDeclarationValues start unassigned.
 */
using System;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListDeclarationIngredient : ListObject<DomainObjects.DeclarationIngredient>, IHasCode, IHasFolder, IHasDescription
    {
        /// <summary>
        /// Both ids feed this key, so the FolderId and DeclarationSetId setters each raise a
        /// SecurityKey change along with their own.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, DeclarationSetId);

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        private string code;
        public string Code
        {
            get => code;
            set
            {
                // Ordinal comparison means a change in letter case alone counts as a new code and
                // updates the domain key and display text.
                if (string.Equals(code, value, StringComparison.Ordinal)) return;
                code = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                NotifyOfPropertyChange();
            }
        }

        private MultiLanguageTextDto description;
        public MultiLanguageTextDto Description
        {
            get => description;
            set
            {
                if (Equals(description, value)) return;
                description = value;
                NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(DescriptionOrNoDescriptionWithoutTags));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));

                NotifyOfPropertyChange(nameof(DescriptionText));
                // Matches the name of the explicit IHasDescription.Description implementation
                // below, so bindings made through the interface also refresh.
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDescription.Description");
                NotifyOfPropertyChange();
            }
        }

        private int folderId;
        public int FolderId
        {
            get => folderId;
            set
            {
                if (folderId == value) return;
                folderId = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(Folder));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Resolved from FolderId on each read and excluded from JSON, so only the id is persisted.
        /// </summary>
        [JsonIgnore]
        public ListFolder Folder => GetListObject<ListFolder>(FolderId, true);

        private int declarationSetId;
        public int DeclarationSetId
        {
            get => declarationSetId;
            set
            {
                if (declarationSetId == value) return;
                declarationSetId = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(DeclarationSet));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListDeclarationSet DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId, true);

        private string enumber;
        public string Enumber
        {
            get => enumber;
            set
            {
                if (string.Equals(enumber, value, StringComparison.Ordinal)) return;
                enumber = value;
                NotifyOfPropertyChange();
            }
        }

        private string typeName;
        public string TypeName
        {
            get => typeName;
            set
            {
                // No property is derived from this name, so the setter raises only its own change.
                if (string.Equals(typeName, value, StringComparison.Ordinal)) return;
                typeName = value;
                NotifyOfPropertyChange();
            }
        }

        private bool remove;
        public bool Remove
        {
            get => remove;
            set
            {
                if (remove == value) return;
                remove = value;
                NotifyOfPropertyChange();
            }
        }

        private bool printPercentage;
        public bool PrintPercentage
        {
            get => printPercentage;
            set
            {
                if (printPercentage == value) return;
                printPercentage = value;
                NotifyOfPropertyChange();
            }
        }

        private bool water;
        public bool Water
        {
            get => water;
            set
            {
                if (water == value) return;
                water = value;
                NotifyOfPropertyChange();
            }
        }

        private double? threshold;
        public double? Threshold
        {
            get => threshold;
            set
            {
                // Two nulls compare equal, but null and 0 do not, so moving between them notifies.
                if (threshold == value) return;
                threshold = value;
                NotifyOfPropertyChange();
            }
        }

        private string actionForThresholdName;
        public string ActionForThresholdName
        {
            get => actionForThresholdName;
            set
            {
                if (string.Equals(actionForThresholdName, value, StringComparison.Ordinal)) return;
                actionForThresholdName = value;
                NotifyOfPropertyChange(nameof(ActionForThreshold));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The only stored state is the name. The getter resolves it on each read, and setting null
        /// stores a null name.
        /// </summary>
        [JsonIgnore]
        public DeclarationIngredientActionForThreshold ActionForThreshold
        {
            get => NorrorelEnum.GetByName<DeclarationIngredientActionForThreshold>(ActionForThresholdName);
            set
            {
                if (Equals(ActionForThreshold, value)) return;
                ActionForThresholdName = value?.Name;
                NotifyOfPropertyChange(nameof(ActionForThreshold));
            }
        }

        /// <summary>
        /// The parentheses stop the null-conditional chain, so the extension still runs with null
        /// when Description is null.
        /// </summary>
        [JsonIgnore]
        public string DescriptionOrNoDescription => (Description?.GetCurrentDataLanguageText()).DescriptionOrNoDescription();

        /// <summary>
        /// Same text as DescriptionOrNoDescription, with custom format tags removed for plain
        /// display.
        /// </summary>
        [JsonIgnore]
        public string DescriptionOrNoDescriptionWithoutTags => RichTextParser.WithoutCustomFormatTags(DescriptionOrNoDescription);

        /// <summary>
        /// Like DescriptionOrNoDescription, a null Description is allowed here and gives no
        /// text.
        /// </summary>
        [JsonIgnore]
        public string DescriptionText => !FullAllergenHighlight ? Description?.GetCurrentDataLanguageText() : RichTextParser.WithFullHighlight(Description?.GetCurrentDataLanguageText());

        /// <summary>
        /// For example, code "I7" and a tagged description "Sugar" give "I7 - Sugar" with the tags
        /// stripped.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => $"{Code} - {RichTextParser.WithoutCustomFormatTags(DescriptionOrNoDescription)}";

        /// <summary>
        /// DisplayValue is virtual, so the base cast still calls the override above and returns the
        /// same text.
        /// </summary>
        [JsonIgnore]
        public override string ListViewDisplayValue => ((ListObject)this).DisplayValue;

        [JsonIgnore]
        IMultiLanguageTextRead IHasDescription.Description => Description;

        /// <summary>
        /// Only replacing the whole collection goes through this setter. Adding or removing ids
        /// inside an existing collection raises no CategoriesDisplayValue change from here.
        /// </summary>
        private EntityIdBlobCollection categories;
        public EntityIdBlobCollection Categories
        {
            get => categories;
            set
            {
                if (Equals(categories, value)) return;
                categories = value;
                NotifyOfPropertyChange(nameof(CategoriesDisplayValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Categories has no default from the constructor, so this is empty until a collection is
        /// assigned.
        /// </summary>
        [JsonIgnore]
        public string CategoriesDisplayValue => string.Join(", ", Categories?.ListObjects.Select(x => (x as ListDeclarationCategory).DescriptionOrNoDescription) ?? Enumerable.Empty<string>());

        private EntityIdBlobCollection allergens;
        public EntityIdBlobCollection Allergens
        {
            get => allergens;
            set
            {
                if (Equals(allergens, value)) return;
                allergens = value;
                NotifyOfPropertyChange(nameof(AllergensDisplayValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Joins each linked allergen's description with ", ", for example "Milk, Egg". It reads
        /// the collection the constructor assigns.
        /// </summary>
        [JsonIgnore]
        public string AllergensDisplayValue => string.Join(", ", Allergens.ListObjects.Select(x => (x as ListAllergen).DescriptionOrNoDescription));

        private bool fullAllergenHighlight;
        public bool FullAllergenHighlight
        {
            get => fullAllergenHighlight;
            set
            {
                if (fullAllergenHighlight == value) return;
                fullAllergenHighlight = value;
                NotifyOfPropertyChange(nameof(DescriptionText));
                NotifyOfPropertyChange();
            }
        }

        private EntityIdBlobCollection origins;
        public EntityIdBlobCollection Origins
        {
            get => origins;
            set
            {
                if (Equals(origins, value)) return;
                origins = value;
                NotifyOfPropertyChange(nameof(OriginsDisplayValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Built the same way as the allergen list, but from the linked origins' descriptions.
        /// </summary>
        [JsonIgnore]
        public string OriginsDisplayValue => string.Join(", ", Origins.ListObjects.Select(x => (x as ListOrigin).DescriptionOrNoDescription));

        /// <summary>
        /// The assignments go through the setters, so they also raise the display-value
        /// notifications. Each collection is created for its matching domain type.
        /// </summary>
        public ListDeclarationIngredient()
        {
            Allergens = new EntityIdBlobCollection(BestmixDomainType.Allergen);
            Origins = new EntityIdBlobCollection(BestmixDomainType.Origin);
        }

        /// <summary>
        /// A plain stored collection; no computed property reads it, so only its own change is
        /// raised.
        /// </summary>
        private ParameterDeclarationValueCollection parameterDeclarationValues;
        public ParameterDeclarationValueCollection ParameterDeclarationValues
        {
            get => parameterDeclarationValues;
            set
            {
                if (Equals(parameterDeclarationValues, value)) return;
                parameterDeclarationValues = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Finds the user whose domain key is built from ModifiedBy. If none is found, the raw
        /// ModifiedBy value is returned.
        /// </summary>
        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
    }
}
