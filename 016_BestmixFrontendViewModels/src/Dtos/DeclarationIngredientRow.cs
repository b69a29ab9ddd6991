/*
 * Wraps one DeclarationIngredient as an editable grid row. Almost every property reads from or
 * writes to the wrapped entity. Each setter returns early when the value is unchanged; otherwise
 * it writes the entity and raises change notifications for itself and for any property derived
 * from it. Assigning Entity raises notifications for every exposed property, and only the
 * constructor that takes an ingredient assigns it. The categories text joins each category's
 * description and wraps a description in bold tags when that category has FullAllergenHighlight
 * set. Parameter display values also depend on AllDeclarationSetParameterIds, which callers set
 * separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos
{
    public class DeclarationIngredientRow : OverwritableObject, IHasFormattedTextValue, IHasExtraFormattedTextValue
    {
        /// <summary>
        /// The wrapped domain object that holds all state except the parameter id list. With the
        /// parameterless constructor it stays null, and the forwarding getters dereference it.
        /// </summary>
        private DeclarationIngredient _entity;

        /// <summary>
        /// Holds the parameter ids supplied from outside the entity. It is null until assigned and
        /// is passed as is to the entity when parameter display values are built.
        /// </summary>
        private List<int> _allDeclarationSetParameterIds;

        public DeclarationIngredient Entity
        {
            get => _entity;
            // Replacing the entity changes every value the row exposes, so each dependent property
            // is re-announced. Entity itself is announced last.
            private set
            {
                // Static Equals also handles a null current or new entity without throwing.
                if (Equals(_entity, value)) return;
                _entity = value;

                NotifyOfPropertyChange(() => AlternativeSetOverlays);
                NotifyOfPropertyChange(() => IsThresholdNull);
                NotifyOfPropertyChange(() => IsTypeAdditive);
                NotifyOfPropertyChange(() => IsNotTypeAdditive);
                NotifyOfPropertyChange(() => IsTypeComposite);
                NotifyOfPropertyChange(() => Id);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => DescriptionOrNoDescription);
                NotifyOfPropertyChange(() => UnformattedTextValue);
                NotifyOfPropertyChange(() => Folder);
                NotifyOfPropertyChange(() => Type);
                NotifyOfPropertyChange(() => Categories);
                NotifyOfPropertyChange(() => CategoriesDisplayValue);
                NotifyOfPropertyChange(() => ExtraUnformattedTextValue);
                NotifyOfPropertyChange(() => Allergens);
                NotifyOfPropertyChange(() => AllergensDisplayValue);
                NotifyOfPropertyChange(() => Origins);
                NotifyOfPropertyChange(() => OriginsDisplayValue);
                NotifyOfPropertyChange(() => Enumber);
                NotifyOfPropertyChange(() => PrintPercentage);
                NotifyOfPropertyChange(() => IsWater);
                NotifyOfPropertyChange(() => IsRemove);
                NotifyOfPropertyChange(() => Threshold);
                NotifyOfPropertyChange(() => ActionForThresholdName);
                NotifyOfPropertyChange(() => ActionForThreshold);
                NotifyOfPropertyChange(() => FullAllergenHighlight);
                NotifyOfPropertyChange(() => NutrientId);
                NotifyOfPropertyChange(() => Nutrient);
                NotifyOfPropertyChange(() => ParameterFieldListDisplayValuesList);
                NotifyOfPropertyChange(() => Entity);
            }
        }

        public AlternativeSetOverlaysCollection AlternativeSetOverlays => Entity.AlternativeSetOverlays;

        public DeclarationIngredientRow()
        {
        }

        public DeclarationIngredientRow(DeclarationIngredient declarationIngredient)
        {
            Entity = declarationIngredient;
        }

        /// <summary>
        /// True when the entity has no threshold. The Threshold setter re-announces this flag.
        /// </summary>
        public bool IsThresholdNull => !Entity.Threshold.HasValue;

        /// <summary>
        /// Compares the entity's type name string with the Name of the Additive type, so the type
        /// is matched by name and not by object.
        /// </summary>
        public bool IsTypeAdditive => Entity.TypeName == DeclarationIngredientType.Additive.Name;

        public bool IsNotTypeAdditive => !IsTypeAdditive;

        public bool IsTypeComposite => Entity.TypeName == DeclarationIngredientType.Composite.Name;

        public int Id => Entity.Id;

        public string Code => Entity.Code;

        public MultiLanguageText Description
        {
            get => Entity.Description;
            set
            {
                // Returns before writing when the description is unchanged, so nothing is
                // announced.
                if (Description == value) return;
                Entity.Description = value;
                // Both properties are computed from Description, so they must be refreshed when it
                // changes.
                NotifyOfPropertyChange(() => DescriptionOrNoDescription);
                NotifyOfPropertyChange(() => UnformattedTextValue);
                NotifyOfPropertyChange(() => Description);
            }
        }

        [JsonIgnore]
        public string DescriptionOrNoDescription => Description?.Text.DescriptionOrNoDescription();

        [JsonIgnore]
        public string UnformattedTextValue => RichTextParser.WithoutCustomFormatTags(DescriptionOrNoDescription);

        public string Folder => Entity.Folder?.DisplayValue;

        public string Type => Entity.TypeName;

        public EntityIdBlobCollection Categories => Entity.Categories;

        /// <summary>
        /// For example, a highlighted category "Milk" and a plain category "Salt" give
        /// "&lt;b&gt;Milk&lt;/b&gt;, Salt". With no categories the result is an empty string.
        /// </summary>
        public string CategoriesDisplayValue => string.Join(", ", GetCategoriesDescriptions());

        [JsonIgnore]
        public string ExtraUnformattedTextValue => RichTextParser.WithoutCustomFormatTags(CategoriesDisplayValue);

        public EntityIdBlobCollection Allergens => Entity.Allergens;

        public string AllergensDisplayValue => Entity.AllergensDisplayValue;

        public EntityIdBlobCollection Origins => Entity.Origins;

        public string OriginsDisplayValue => Entity.OriginsDisplayValue;

        public string Enumber
        {
            get => Entity.Enumber;
            set
            {
                // Uses an ordinal comparison, so a change in letter case alone still counts as a
                // change.
                if (string.Equals(Enumber, value, StringComparison.Ordinal)) return;
                Entity.Enumber = value;
                NotifyOfPropertyChange(() => Enumber);
            }
        }

        public bool PrintPercentage
        {
            get => Entity.PrintPercentage;
            set
            {
                if (PrintPercentage == value) return;
                Entity.PrintPercentage = value;
                NotifyOfPropertyChange(() => PrintPercentage);
            }
        }

        public bool IsWater
        {
            get => Entity.Water;
            set
            {
                if (IsWater == value) return;
                Entity.Water = value;
                NotifyOfPropertyChange(() => IsWater);
            }
        }

        public bool IsRemove
        {
            get => Entity.Remove;
            set
            {
                if (IsRemove == value) return;
                Entity.Remove = value;
                NotifyOfPropertyChange(() => IsRemove);
            }
        }

        public double? Threshold
        {
            get => Entity.Threshold;
            set
            {
                // Static Equals on nullable doubles treats null and null as equal, so clearing an
                // already empty threshold raises nothing.
                if (Equals(Threshold, value)) return;
                Entity.Threshold = value;
                // IsThresholdNull is derived from Threshold and is refreshed before Threshold
                // itself.
                NotifyOfPropertyChange(() => IsThresholdNull);
                NotifyOfPropertyChange(() => Threshold);
            }
        }

        public string ActionForThresholdName
        {
            get => Entity.ActionForThresholdName;
            set
            {
                if (string.Equals(ActionForThresholdName, value, StringComparison.Ordinal)) return;
                Entity.ActionForThresholdName = value;
                NotifyOfPropertyChange(() => ActionForThresholdName);
            }
        }

        public DeclarationIngredientActionForThreshold ActionForThreshold
        {
            get => Entity.ActionForThreshold;
            set
            {
                if (Equals(ActionForThreshold, value)) return;
                Entity.ActionForThreshold = value;
                NotifyOfPropertyChange(() => ActionForThreshold);
            }
        }

        public bool FullAllergenHighlight
        {
            get => Entity.FullAllergenHighlight;
            set
            {
                if (FullAllergenHighlight == value) return;
                Entity.FullAllergenHighlight = value;
                NotifyOfPropertyChange(() => FullAllergenHighlight);
            }
        }

        public int? NutrientId
        {
            get => Entity.NutrientId;
            set
            {
                if (Equals(NutrientId, value)) return;
                Entity.NutrientId = value;
                NotifyOfPropertyChange(() => NutrientId);
            }
        }
        
        public ListNutrient Nutrient => Entity.Nutrient;
        
        public List<int> AllDeclarationSetParameterIds
        {
            get => _allDeclarationSetParameterIds;
            set
            {
                // List equality here is by reference, so changing the same list in place raises no
                // notification. Only assigning a different list does.
                if (Equals(_allDeclarationSetParameterIds, value)) return;
                _allDeclarationSetParameterIds = value;
                NotifyOfPropertyChange(() => ParameterFieldListDisplayValuesList);
                NotifyOfPropertyChange(() => AllDeclarationSetParameterIds);

            }
        }

        [JsonIgnore]
        public Dictionary<int, string> ParameterFieldListDisplayValuesList =>
            Entity.GetParameterFieldListGridDisplayValue(AllDeclarationSetParameterIds);

        /// <summary>
        /// Cast throws InvalidCastException if any category list object is not a
        /// ListDeclarationCategory.
        /// </summary>
        private IEnumerable<string> GetCategoriesDescriptions()
        {
            return Categories.ListObjects
                .Cast<ListDeclarationCategory>()
                .Select(x => x.FullAllergenHighlight
                    ? GetHighlightDescription(x)
                    : x.DescriptionOrNoDescription);
        }

        /// <summary>
        /// Builds "&lt;b&gt;" + description without tags + "&lt;/b&gt;" by joining the three parts
        /// with an empty separator. The tag-free description keeps existing markup from nesting
        /// inside the bold tags.
        /// </summary>
        private string GetHighlightDescription(ListDeclarationCategory declarationCategory)
        {
            const string noTestGiven = "";
            return string.Join(noTestGiven, ["<b>", declarationCategory.DescriptionOrNoDescriptionWithoutTags, "</b>"]);
        }
     }
} 
