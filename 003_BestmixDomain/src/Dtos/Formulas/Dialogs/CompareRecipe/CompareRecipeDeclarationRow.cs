/*
 * Holds one row of a side-by-side comparison of two ingredient declaration lists, built from an
 * optional source row and an optional target row for the same material. The constructor copies
 * identity and labelling fields from whichever input row exists and copies and scales the numeric
 * columns of each side. It then seeds per-priority cells for both sides, computes every
 * source-versus-target difference pair, and builds the row's hierarchical key. Property setters
 * skip unchanged values and raise change notifications, including for derived properties such as
 * DomainKey and Description. Reading Description resolves the matching declaration ingredient or
 * category as a side effect, and FindAllParents walks a row collection upward through parent keys.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using System.Linq;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using static Bestmix.Domain.Helpers.CompareDifferenceHelper;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    /// <summary>
    /// Rows nest as a tree by string keys: HierarchicalKey identifies this row and
    /// ParentHierarchicalKey names the key of the row above it.
    /// </summary>
    public class CompareRecipeDeclarationRow : Norrorel.Framework.Core.OverwritableObjectWithListObjects, Norrorel.Framework.DomainObjectInterfaces.IHierarchicalTreeListViewItem
    {
        /// <summary>
        /// Either input may be null when the material exists on only one side, but at least one
        /// must be non-null, because the identity fields are read through the null-forgiving
        /// operator and a null would throw. priorityIds must hold every priority id that either row
        /// carries. listIngredientSetting supplies the label definition, declaration set,
        /// alternative set, layout component and QUID rule shared by both sides.
        /// </summary>
        public CompareRecipeDeclarationRow(LabelingListOfIngredientDetailRow? sourceLabelingListOfIngredientDetailRow, LabelingListOfIngredientDetailRow? targetLabelingListOfIngredientDetailRow,
            HashSet<int> priorityIds, ListIngredientsSettingsLabelDefinitionTreeViewRow listIngredientSetting)
        {
            // Source wins when both rows exist, so identity, parent, alternative set description
            // and the initial allergen highlight reflect the source side in that case.
            var sourceTargetLabelingListOfIngredientDetailRow = sourceLabelingListOfIngredientDetailRow ?? targetLabelingListOfIngredientDetailRow;
            MaterialId = sourceTargetLabelingListOfIngredientDetailRow!.MaterialId;
            MaterialTypeName = sourceTargetLabelingListOfIngredientDetailRow.MaterialTypeName;
            // The parent's LogicalHierarchicalId becomes ParentHierarchicalKey, which
            // FindAllParents later matches against other rows' HierarchicalKey, so the two key
            // schemes must agree for parent lookup to succeed. Without a Parent the key stays null
            // and IsChildRow is false.
            ParentHierarchicalKey = sourceTargetLabelingListOfIngredientDetailRow.Parent?.LogicalHierarchicalId;
            Parent = sourceTargetLabelingListOfIngredientDetailRow.Parent;
            VisualMaterialId = sourceTargetLabelingListOfIngredientDetailRow.VisualMaterialId;
            AlternativeSetDescription = sourceTargetLabelingListOfIngredientDetailRow.AlternativeSetDescription;
            // This starting value can be overwritten whenever Description is read, since
            // GetDescription recomputes the highlight from the resolved declaration object.
            FullAllergenHighlight = sourceTargetLabelingListOfIngredientDetailRow!.FullAllergenHighlight;


            // Value columns are copied per side without conversion; a missing row leaves its side
            // null, and those nulls flow into CalculateDifferences and the Has* checks.
            SourceValue = sourceLabelingListOfIngredientDetailRow?.Value;
            TargetValue = targetLabelingListOfIngredientDetailRow?.Value;
            SourceTarget = sourceLabelingListOfIngredientDetailRow?.TargetValue;
            TargetTarget = targetLabelingListOfIngredientDetailRow?.TargetValue;
            // Minimum and maximum are multiplied by 100, so a stored 0.25 becomes 25; a null row
            // or a null bound stays null because lifted arithmetic on double? yields null.
            SourceMinimum = sourceLabelingListOfIngredientDetailRow?.Minimum * 100;
            TargetMinimum = targetLabelingListOfIngredientDetailRow?.Minimum * 100;
            SourceMaximum = sourceLabelingListOfIngredientDetailRow?.Maximum * 100;
            TargetMaximum = targetLabelingListOfIngredientDetailRow?.Maximum * 100;
            SourceRehydratedValue = sourceLabelingListOfIngredientDetailRow?.NonHydratedValue;
            TargetRehydratedValue = targetLabelingListOfIngredientDetailRow?.NonHydratedValue;
            SourceNonWaterValue = sourceLabelingListOfIngredientDetailRow?.NonWaterValue;
            TargetNonWaterValue = targetLabelingListOfIngredientDetailRow?.NonWaterValue;
            SourceNonWaterValueMinimum = sourceLabelingListOfIngredientDetailRow?.NonWaterMinimum * 100;
            TargetNonWaterValueMinimum = targetLabelingListOfIngredientDetailRow?.NonWaterMinimum * 100;
            SourceNonWaterValueMaximum = sourceLabelingListOfIngredientDetailRow?.NonWaterMaximum * 100;
            TargetNonWaterValueMaximum = targetLabelingListOfIngredientDetailRow?.NonWaterMaximum * 100;
            SourceNonWater = sourceLabelingListOfIngredientDetailRow?.NonWaterHydratedValue;
            TargetNonWater = targetLabelingListOfIngredientDetailRow?.NonWaterHydratedValue;
            // The rehydrated minimum and maximum are filled from the same Minimum and Maximum
            // inputs, with the same factor of 100, as SourceMinimum and TargetMinimum above.
            SourceRehydratedMinimum = sourceLabelingListOfIngredientDetailRow?.Minimum * 100;
            TargetRehydratedMinimum = targetLabelingListOfIngredientDetailRow?.Minimum * 100;
            SourceRehydratedMaximum = sourceLabelingListOfIngredientDetailRow?.Maximum * 100;
            TargetRehydratedMaximum = targetLabelingListOfIngredientDetailRow?.Maximum * 100;

            // These ids come from the settings row, not from either compared row, so both sides
            // share one labelling context; the matching list objects are resolved on read by the
            // JsonIgnore properties.
            LabelDefinitionId = listIngredientSetting.LabelDefinitionId;
            DeclarationSetId = listIngredientSetting.DeclarationSetId;
            AlternativeSetId = listIngredientSetting.AlternativeSetId;
            LayoutComponentId = listIngredientSetting.LayoutComponentId;
            QuidRuleName = listIngredientSetting.QuidRuleName;

            // Every priority id first gets an empty editable integer cell on both sides, so both
            // dictionaries expose the same keys even when a side lacks a priority. Because
            // priorityIds is a HashSet, no id repeats, and Add cannot fail on a duplicate key in
            // the freshly created dictionaries.
            foreach (var priorityId in priorityIds)
            {
                SourcePriorities.Add(priorityId, new PriorityData { DataType = NorrorelDataType.NumericInt, NumberOfDecimals = 0, IsReadOnly = false});
                TargetPriorities.Add(priorityId, new PriorityData { DataType = NorrorelDataType.NumericInt, NumberOfDecimals = 0, IsReadOnly = false});
            }

            // Fills only the cells a row actually carries. The indexer throws KeyNotFoundException
            // for a priority id missing from priorityIds; a null row contributes nothing because
            // the empty fallback list is iterated instead.
            foreach (var priority in sourceLabelingListOfIngredientDetailRow?.Priorities ?? new List<LabelingListOfIngredientDetailPriorityRow>())
                SourcePriorities[priority.Id].Value = priority.Priority;
            foreach (var priority in targetLabelingListOfIngredientDetailRow?.Priorities ?? new List<LabelingListOfIngredientDetailPriorityRow>())
                TargetPriorities[priority.Id].Value = priority.Priority;

            // Differences must be computed after all Source* and Target* values above are
            // assigned. Each pair is read once here and is not recomputed later when a value
            // setter runs.
            SetDifferences();
            // The key depends on ParentHierarchicalKey, MaterialTypeName, MaterialId and
            // VisualMaterialId, which are all assigned earlier in this constructor, so this call
            // has to stay last.
            SetHierarchicalKey();
        }

        #region properties
        /// <summary>
        /// Computed on every read. The parent key is included only for child rows, so the same
        /// material under two different parents gets two different domain keys. The setters of
        /// MaterialId, MaterialTypeName and ParentHierarchicalKey announce it.
        /// </summary>
        public string? DomainKey => ParentHierarchicalKey != null ? CreateDomainKey(ParentHierarchicalKey, MaterialTypeName, MaterialId) : CreateDomainKey(MaterialTypeName, MaterialId);

        private int materialId;
        public int MaterialId
        {
            get => materialId;
            set
            {
                // The equality guard keeps an unchanged assignment from raising notifications; on
                // a real change DomainKey and Description are announced too because both are
                // derived from the id.
                if (materialId == value)
                    return;

                materialId = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(MaterialId));
            }
        }

        private string materialTypeName;
        public string MaterialTypeName
        {
            get => materialTypeName;
            set
            {
                // Ordinal comparison makes a change in letter case count as a new value, matching
                // the case-sensitive switch in SetMaterial.
                if (string.Equals(materialTypeName, value, StringComparison.Ordinal)) 
                    return;

                materialTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        private string? parentHierarchicalKey;
        public string? ParentHierarchicalKey
        {
            get => parentHierarchicalKey;
            set
            {
                if (string.Equals(parentHierarchicalKey, value, StringComparison.Ordinal))
                    return;
                parentHierarchicalKey = value;
                // IsChildRow is announced because it is only a null test on this key.
                // HierarchicalKey is not rebuilt here, because SetHierarchicalKey runs only from
                // the constructor.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(IsChildRow));
                NotifyOfPropertyChange(nameof(ParentHierarchicalKey));
            }
        }

        /// <summary>
        /// The row's full path in the tree, built once by SetHierarchicalKey; FindAllParents
        /// searches the collection for rows by this key.
        /// </summary>
        private string hierarchicalKey;
        public string HierarchicalKey
        {
            get => hierarchicalKey;
            set
            {
                if (string.Equals(hierarchicalKey, value, StringComparison.Ordinal))
                    return;

                hierarchicalKey = value;
                NotifyOfPropertyChange(nameof(HierarchicalKey));
            }
        }

        /// <summary>
        /// Joins the identity parts with Constants.DOMAINKEYSEPARATOR, prefixing the parent key for
        /// child rows and appending VisualMaterialId only when it has a value. For example, parent
        /// key P, type Recipe, id 12 and visual id 40 yield P, Recipe, 12 and 40 joined by the
        /// separator in that order; without a parent the result starts at Recipe.
        /// </summary>
        private void SetHierarchicalKey()
        {
            if (ParentHierarchicalKey == null)
            {
                // Adding the visual id gives two rows for the same material and type different
                // keys when their visual ids differ.
                HierarchicalKey = VisualMaterialId.HasValue
                    ? string.Join(Constants.DOMAINKEYSEPARATOR, MaterialTypeName, MaterialId, VisualMaterialId)
                    : string.Join(Constants.DOMAINKEYSEPARATOR, MaterialTypeName, MaterialId);
                return;
            }

            HierarchicalKey = VisualMaterialId.HasValue
                ? string.Join(Constants.DOMAINKEYSEPARATOR, ParentHierarchicalKey, MaterialTypeName, MaterialId, VisualMaterialId)
                : string.Join(Constants.DOMAINKEYSEPARATOR, ParentHierarchicalKey, MaterialTypeName, MaterialId);
        }

        /// <summary>
        /// Parent is stored for reference only; changing it does not update ParentHierarchicalKey
        /// or HierarchicalKey, so those keys have to be changed separately.
        /// </summary>
        private HierarchicalCompositionItem? parent;
        public HierarchicalCompositionItem? Parent
        {
            get => parent;
            set
            {
                if (Equals(value, parent))
                {
                    return;
                }
                parent = value;
                NotifyOfPropertyChange(nameof(Parent));
            }
        }

        private int? visualMaterialId;
        public int? VisualMaterialId
        {
            get => visualMaterialId;
            set
            {
                if (visualMaterialId == value)
                    return;
                visualMaterialId = value;
                // Description is announced because SetMaterial looks up the ingredient by this id
                // for product, product master, recipe and ingredient rows.
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(VisualMaterialId));
            }
        }

        /// <summary>
        /// Not cached: each read runs GetDescription, which re-resolves the declaration object and
        /// may rewrite FullAllergenHighlight.
        /// </summary>
        public string Description => GetDescription();

        private bool isDifferenceParentShown;
        public bool IsDifferenceParentShown
        {
            get => isDifferenceParentShown;
            set
            {
                if (isDifferenceParentShown == value)
                    return;
                isDifferenceParentShown = value;
                NotifyOfPropertyChange(nameof(IsDifferenceParentShown));
            }
        }

        private bool isValuesParentShown;
        public bool IsValuesParentShown
        {
            get => isValuesParentShown;
            set
            {
                if (isValuesParentShown == value)
                    return;
                isValuesParentShown = value;
                NotifyOfPropertyChange(nameof(IsValuesParentShown));
            }
        }

        #endregion

        #region Description

        /// <summary>
        /// Returns the alternative set description if present, otherwise the resolved category's or
        /// ingredient's description. In the alternative set case FullAllergenHighlight keeps its
        /// previous value. In the other cases it becomes true only when the resolved object exists
        /// and its own flag is true, so an unresolved object clears it.
        /// </summary>
        private string? GetDescription()
        {
            // SetMaterial must run first so that DeclarationCategory or DeclarationIngredient
            // matches the current MaterialTypeName and ids before they are read below.
            SetMaterial();

            if (AlternativeSetDescription != null)
                return AlternativeSetDescription;

            // Any other type name falls through to DeclarationIngredient, including names
            // SetMaterial does not handle. In that case the ingredient resolved by an earlier
            // call, or null, is used.
            if (MaterialTypeName == BestmixDomainType.DeclarationCategory.Name)
            {
                FullAllergenHighlight = DeclarationCategory?.FullAllergenHighlight == true;
                return DeclarationCategory?.DescriptionOrNoDescription;
            }
            FullAllergenHighlight = DeclarationIngredient?.FullAllergenHighlight == true;

            return DeclarationIngredient?.DescriptionOrNoDescription;
        }

        /// <summary>
        /// Resolves the declaration object for the row's type. Declaration ingredient and category
        /// rows use MaterialId. Product, product master, recipe and ingredient rows use
        /// VisualMaterialId, so their text comes from the visual material rather than from the
        /// row's own id. Other type names leave both properties unchanged.
        /// </summary>
        private void SetMaterial()
        {
            switch (MaterialTypeName)
            {
                case nameof(DeclarationIngredient):
                    DeclarationIngredient = GetListObject<ListDeclarationIngredient>(MaterialId);
                    break;
                case nameof(DeclarationCategory):
                    DeclarationCategory = GetListObject<ListDeclarationCategory>(MaterialId);
                    break;
                case "Product":
                case "ProductMaster":
                case "Recipe":
                case "Ingredient":
                    DeclarationIngredient = GetListObject<ListDeclarationIngredient>(VisualMaterialId);
                    break;
            }
        }

        private ListDeclarationIngredient? declarationIngredient;
        public ListDeclarationIngredient? DeclarationIngredient
        {
            get => declarationIngredient;
            set
            {
                // Assigning the same or an equal object raises nothing, which keeps repeated
                // Description reads quiet when the lookup result has not changed.
                if (Equals(value, declarationIngredient))
                {
                    return;
                }
                declarationIngredient = value;
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(DeclarationIngredient));
            }
        }

        private ListDeclarationCategory? declarationCategory;
        /// <summary>
        /// Filled by SetMaterial for category rows only; GetDescription reads its description text
        /// and its FullAllergenHighlight flag.
        /// </summary>
        public ListDeclarationCategory? DeclarationCategory
        {
            get => declarationCategory;
            set
            {
                if (Equals(value, declarationCategory))
                {
                    return;
                }
                declarationCategory = value;
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(DeclarationCategory));
            }
        }

        #endregion

        #region declarationInfo

        private int? labelDefinitionId;
        /// <summary>
        /// Only the id is stored and serialized; setting it announces LabelDefinition so bound
        /// views run the lookup again.
        /// </summary>
        public int? LabelDefinitionId
        {
            get => labelDefinitionId;
            set
            {
                if (labelDefinitionId == value)
                    return;
                labelDefinitionId = value;
                NotifyOfPropertyChange(nameof(LabelDefinition));
                NotifyOfPropertyChange(nameof(LabelDefinitionId));
            }
        }

        /// <summary>
        /// JsonIgnore keeps the resolved object out of serialized output; it is looked up from
        /// LabelDefinitionId on every read.
        /// </summary>
        [JsonIgnore]
        public ListLabelDefinition? LabelDefinition => GetListObject<ListLabelDefinition>(LabelDefinitionId);

        private int? declarationSetId;
        public int? DeclarationSetId
        {
            get => declarationSetId;
            set
            {
                if (declarationSetId == value)
                    return;
                declarationSetId = value;
                NotifyOfPropertyChange(nameof(DeclarationSet));
                NotifyOfPropertyChange(nameof(DeclarationSetId));
            }
        }

        /// <summary>
        /// Resolved on each read from DeclarationSetId and left out of JSON, in the same way as
        /// LabelDefinition.
        /// </summary>
        [JsonIgnore]
        public ListDeclarationSet? DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId);

        private int? alternativeSetId;
        public int? AlternativeSetId
        {
            get => alternativeSetId;
            set
            {
                if (alternativeSetId == value)
                    return;
                alternativeSetId = value;
                NotifyOfPropertyChange(nameof(AlternativeSet));
                NotifyOfPropertyChange(nameof(AlternativeSetId));
            }
        }

        /// <summary>
        /// Resolved on each read from AlternativeSetId; its setter announces this property.
        /// </summary>
        [JsonIgnore]
        public ListAlternativeSet? AlternativeSet => GetListObject<ListAlternativeSet>(AlternativeSetId);

        private int? layoutComponentId;
        public int? LayoutComponentId
        {
            get => layoutComponentId;
            set
            {
                if (layoutComponentId == value)
                    return;
                layoutComponentId = value;
                NotifyOfPropertyChange(nameof(LayoutComponent));
                NotifyOfPropertyChange(nameof(LayoutComponentId));
            }
        }

        /// <summary>
        /// Resolved on each read from LayoutComponentId and excluded from serialization.
        /// </summary>
        [JsonIgnore]
        public ListLayoutComponent? LayoutComponent => GetListObject<ListLayoutComponent>(LayoutComponentId);

        private string? quidRuleName;
        /// <summary>
        /// Kept as a plain name, with no lookup object derived from it.
        /// </summary>
        public string? QuidRuleName
        {
            get => quidRuleName;
            set
            {
                if (string.Equals(quidRuleName, value, StringComparison.Ordinal))
                    return;
                quidRuleName = value;
                NotifyOfPropertyChange(nameof(QuidRuleName));
            }
        }
        #endregion

        #region Has values

        /// <summary>
        /// Each Has* method decides whether a column has data for this row. It is false whenever
        /// the column is hidden; otherwise it is true if either side holds a value, so a value
        /// present on only one side still counts.
        /// </summary>
        public bool HasValue(bool isVisible)
        {
            return isVisible && (SourceValue.HasValue || TargetValue.HasValue);
        }

        public bool HasTargetValue(bool isVisible)
        {
            return isVisible && (SourceTarget.HasValue || TargetTarget.HasValue);
        }
        
        public bool HasMinimumValue(bool isVisible)
        {
            return isVisible && (SourceMinimum.HasValue || TargetMinimum.HasValue);
        }

        public bool HasMaximumValue(bool isVisible)
        {
            return isVisible && (SourceMaximum.HasValue || TargetMaximum.HasValue);
        }

        public bool HasRehydratedValue(bool isVisible)
        {
            return isVisible && (SourceRehydratedValue.HasValue || TargetRehydratedValue.HasValue);
        }

        /// <summary>
        /// Checks the NonWaterValue pair, while HasNonWaterValue below checks the NonWater pair,
        /// which is filled from NonWaterHydratedValue.
        /// </summary>
        public bool HasWaterValue(bool isVisible)
        {
            return isVisible && (SourceNonWaterValue.HasValue || TargetNonWaterValue.HasValue);
        }

        public bool HasNonWaterValue(bool isVisible)
        {
            return isVisible && (SourceNonWater.HasValue || TargetNonWater.HasValue);
        }

        public bool HasRehydratedMinimumValue(bool isVisible)
        {
            return isVisible && (SourceRehydratedMinimum.HasValue || TargetRehydratedMinimum.HasValue);
        }

        public bool HasRehydratedMaximumValue(bool isVisible)
        {
            return isVisible && (SourceRehydratedMaximum.HasValue || TargetRehydratedMaximum.HasValue);
        }

        /// <summary>
        /// Looks at the non-water bounds, which were scaled by 100 in the constructor; scaling
        /// never turns a value into null, so it does not change the result.
        /// </summary>
        public bool HasNonWaterValueMinimumValue(bool isVisible)
        {
            return isVisible && (SourceNonWaterValueMinimum.HasValue || TargetNonWaterValueMinimum.HasValue);
        }

        public bool HasNonWaterValueMaximumValue(bool isVisible)
        {
            return isVisible && (SourceNonWaterValueMaximum.HasValue || TargetNonWaterValueMaximum.HasValue);
        }

        /// <summary>
        /// Stops at the first visible column that has a difference, in the order value, target,
        /// minimum, maximum. Only these four difference pairs are checked; the rehydrated and
        /// non-water differences are not considered. HasDifferenceValue receives each visibility
        /// flag, the stored difference and compositionDecimals.
        /// </summary>
        public bool HasAnyDifference(bool isDifferenceVisible, bool isTargetVisible, bool isMinimumVisible, bool isMaximumVisible, int compositionDecimals)
        {
            return HasDifferenceValue(isDifferenceVisible, ValueDifference, compositionDecimals) ||

                   HasDifferenceValue(isTargetVisible, TargetDifference, compositionDecimals) ||

                   HasDifferenceValue(isMinimumVisible, MinimumDifference, compositionDecimals) ||

                   HasDifferenceValue(isMaximumVisible, MaximumDifference, compositionDecimals);
        }

        #endregion

        #region differences

        /// <summary>
        /// Runs once from the constructor. Each step reads only its own source and target pair, so
        /// the call order does not change any result. The stored differences are a snapshot: later
        /// assignments to a Source* or Target* property do not refresh them.
        /// </summary>
        private void SetDifferences()
        {
            SetDifferencesValue();
            SetDifferencesTarget();
            SetDifferencesMinimum();
            SetDifferencesMaximum();
            
            SetDifferencesRehydratedValue();
            SetDifferencesRehydratedMinimum();
            SetDifferencesNonWaterRehydratedMaximum();

            SetDifferencesNonWaterValue();
            SetDifferencesNonWaterValueMinimum();
            SetDifferencesNonWaterValueMaximum();

            SetDifferencesNonWater();
        }

        /// <summary>
        /// Raw value column of the source side; null means the source row was absent or carried no
        /// value.
        /// </summary>
        private double? sourceValue;
        public double? SourceValue
        {
            get => sourceValue;
            set
            {
                // Lifted == on double? treats two nulls as equal, so clearing an already null
                // value raises nothing, while NaN never equals itself, so assigning NaN always
                // notifies.
                if (sourceValue == value)
                    return;
                sourceValue = value;
                NotifyOfPropertyChange(nameof(SourceValue));
            }
        }

        private double? targetValue;
        public double? TargetValue
        {
            get => targetValue;
            set
            {
                if (targetValue == value)
                    return;
                targetValue = value;
                NotifyOfPropertyChange(nameof(TargetValue));
            }
        }

        /// <summary>
        /// Holds the first item returned by CalculateDifferences for the value pair;
        /// ValueDifferencePerc holds the second.
        /// </summary>
        private double? valueDifference;
        public double? ValueDifference
        {
            get => valueDifference;
            set
            {
                if (valueDifference == value)
                    return;
                valueDifference = value;
                NotifyOfPropertyChange(nameof(ValueDifference));
            }
        }

        private double? valueDifferencePerc;
        public double? ValueDifferencePerc
        {
            get => valueDifferencePerc;
            set
            {
                if (valueDifferencePerc == value)
                    return;
                valueDifferencePerc = value;
                NotifyOfPropertyChange(nameof(ValueDifferencePerc));
            }
        }

        /// <summary>
        /// CalculateDifferences returns a pair: the first item is stored as the difference and the
        /// second as the percentage difference. Its handling of a null side determines what a row
        /// present on only one side shows.
        /// </summary>
        private void SetDifferencesValue()
        {
            var difference = CalculateDifferences(SourceValue, TargetValue);
            ValueDifference = difference.Item1;
            ValueDifferencePerc = difference.Item2;
        }

        private double? sourceTarget;
        public double? SourceTarget
        {
            get => sourceTarget;
            set
            {
                if (sourceTarget == value)
                    return;
                sourceTarget = value;
                NotifyOfPropertyChange(nameof(SourceTarget));
            }
        }

        private double? targetTarget;
        public double? TargetTarget
        {
            get => targetTarget;
            set
            {
                if (targetTarget == value)
                    return;
                targetTarget = value;
                NotifyOfPropertyChange(nameof(TargetTarget));
            }
        }

        private double? targetDifference;
        public double? TargetDifference
        {
            get => targetDifference;
            set
            {
                if (targetDifference == value)
                    return;
                targetDifference = value;
                NotifyOfPropertyChange(nameof(TargetDifference));
            }
        }

        private double? targetDifferencePerc;
        public double? TargetDifferencePerc
        {
            get => targetDifferencePerc;
            set
            {
                if (targetDifferencePerc == value)
                    return;
                targetDifferencePerc = value;
                NotifyOfPropertyChange(nameof(TargetDifferencePerc));
            }
        }

        /// <summary>
        /// Compares the target columns of both sides in the same way as the value pair.
        /// </summary>
        private void SetDifferencesTarget()
        {
            var difference = CalculateDifferences(SourceTarget, TargetTarget);
            TargetDifference = difference.Item1;
            TargetDifferencePerc = difference.Item2;
        }

        private double? sourceMinimum;
        public double? SourceMinimum
        {
            get => sourceMinimum;
            set
            {
                if (sourceMinimum == value)
                    return;
                sourceMinimum = value;
                NotifyOfPropertyChange(nameof(SourceMinimum));
            }
        }

        private double? targetMinimum;
        public double? TargetMinimum
        {
            get => targetMinimum;
            set
            {
                if (targetMinimum == value)
                    return;
                targetMinimum = value;
                NotifyOfPropertyChange(nameof(TargetMinimum));
            }
        }

        private double? minimumDifference;
        public double? MinimumDifference
        {
            get => minimumDifference;
            set
            {
                if (minimumDifference == value)
                    return;
                minimumDifference = value;
                NotifyOfPropertyChange(nameof(MinimumDifference));
            }
        }

        private double? minimumDifferencePerc;
        public double? MinimumDifferencePerc
        {
            get => minimumDifferencePerc;
            set
            {
                if (minimumDifferencePerc == value)
                    return;
                minimumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(MinimumDifferencePerc));
            }
        }

        /// <summary>
        /// Works on the already scaled minimums, so source and target inputs of 0.25 and 0.30
        /// arrive here as 25 and 30.
        /// </summary>
        private void SetDifferencesMinimum()
        {
            var difference = CalculateDifferences(SourceMinimum, TargetMinimum);
            MinimumDifference = difference.Item1;
            MinimumDifferencePerc = difference.Item2;
        }

        private double? sourceMaximum;
        public double? SourceMaximum
        {
            get => sourceMaximum;
            set
            {
                if (sourceMaximum == value)
                    return;
                sourceMaximum = value;
                NotifyOfPropertyChange(nameof(SourceMaximum));
            }
        }

        private double? targetMaximum;
        public double? TargetMaximum
        {
            get => targetMaximum;
            set
            {
                if (targetMaximum == value)
                    return;
                targetMaximum = value;
                NotifyOfPropertyChange(nameof(TargetMaximum));
            }
        }

        private double? maximumDifference;
        public double? MaximumDifference
        {
            get => maximumDifference;
            set
            {
                if (maximumDifference == value)
                    return;
                maximumDifference = value;
                NotifyOfPropertyChange(nameof(MaximumDifference));
            }
        }

        private double? maximumDifferencePerc;
        public double? MaximumDifferencePerc
        {
            get => maximumDifferencePerc;
            set
            {
                if (maximumDifferencePerc == value)
                    return;
                maximumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(MaximumDifferencePerc));
            }
        }

        /// <summary>
        /// Maximums are compared after the same scaling by 100.
        /// </summary>
        private void SetDifferencesMaximum()
        {
            var difference = CalculateDifferences(SourceMaximum, TargetMaximum);
            MaximumDifference = difference.Item1;
            MaximumDifferencePerc = difference.Item2;
        }

        /// <summary>
        /// Copied from each row's NonWaterHydratedValue without scaling.
        /// </summary>
        private double? sourceNonWater;
        public double? SourceNonWater
        {
            get => sourceNonWater;
            set
            {
                if (sourceNonWater == value)
                    return;
                sourceNonWater = value;
                NotifyOfPropertyChange(nameof(SourceNonWater));
            }
        }

        private double? targetNonWater;
        public double? TargetNonWater
        {
            get => targetNonWater;
            set
            {
                if (targetNonWater == value)
                    return;
                targetNonWater = value;
                NotifyOfPropertyChange(nameof(TargetNonWater));
            }
        }

        private double? nonWaterDifference;
        public double? NonWaterDifference
        {
            get => nonWaterDifference;
            set
            {
                if (nonWaterDifference == value)
                    return;
                nonWaterDifference = value;
                NotifyOfPropertyChange(nameof(NonWaterDifference));
            }
        }

        private double? nonWaterDifferencePerc;
        public double? NonWaterDifferencePerc
        {
            get => nonWaterDifferencePerc;
            set
            {
                if (nonWaterDifferencePerc == value)
                    return;
                nonWaterDifferencePerc = value;
                NotifyOfPropertyChange(nameof(NonWaterDifferencePerc));
            }
        }

        /// <summary>
        /// Called last in SetDifferences; fills the non-water difference pair from SourceNonWater
        /// and TargetNonWater.
        /// </summary>
        private void SetDifferencesNonWater()
        {
            var difference = CalculateDifferences(SourceNonWater, TargetNonWater);
            NonWaterDifference = difference.Item1;
            NonWaterDifferencePerc = difference.Item2;
        }

        /// <summary>
        /// Copied from each row's NonHydratedValue without scaling.
        /// </summary>
        private double? sourceRehydratedValue;
        public double? SourceRehydratedValue
        {
            get => sourceRehydratedValue;
            set
            {
                if (sourceRehydratedValue == value)
                    return;
                sourceRehydratedValue = value;
                NotifyOfPropertyChange(nameof(SourceRehydratedValue));
            }
        }

        private double? targetRehydratedValue;
        public double? TargetRehydratedValue
        {
            get => targetRehydratedValue;
            set
            {
                if (targetRehydratedValue == value)
                    return;
                targetRehydratedValue = value;
                NotifyOfPropertyChange(nameof(TargetRehydratedValue));
            }
        }

        private double? rehydratedValueDifference;
        public double? RehydratedValueDifference
        {
            get => rehydratedValueDifference;
            set
            {
                if (rehydratedValueDifference == value)
                    return;
                rehydratedValueDifference = value;
                NotifyOfPropertyChange(nameof(RehydratedValueDifference));
            }
        }

        private double? rehydratedValueDifferencePerc;
        public double? RehydratedValueDifferencePerc
        {
            get => rehydratedValueDifferencePerc;
            set
            {
                if (rehydratedValueDifferencePerc == value)
                    return;
                rehydratedValueDifferencePerc = value;
                NotifyOfPropertyChange(nameof(RehydratedValueDifferencePerc));
            }
        }

        /// <summary>
        /// Compares the rehydrated value pair as copied, with no scaling applied.
        /// </summary>
        private void SetDifferencesRehydratedValue()
        {
            var difference = CalculateDifferences(SourceRehydratedValue, TargetRehydratedValue);
            RehydratedValueDifference = difference.Item1;
            RehydratedValueDifferencePerc = difference.Item2;
        }

        private double? sourceRehydratedMinimum;
        public double? SourceRehydratedMinimum
        {
            get => sourceRehydratedMinimum;
            set
            {
                if (sourceRehydratedMinimum == value)
                    return;
                sourceRehydratedMinimum = value;
                NotifyOfPropertyChange(nameof(SourceRehydratedMinimum));
            }
        }

        private double? targetRehydratedMinimum;
        public double? TargetRehydratedMinimum
        {
            get => targetRehydratedMinimum;
            set
            {
                if (targetRehydratedMinimum == value)
                    return;
                targetRehydratedMinimum = value;
                NotifyOfPropertyChange(nameof(TargetRehydratedMinimum));
            }
        }

        private double? rehydratedMinimumDifference;
        public double? RehydratedMinimumDifference
        {
            get => rehydratedMinimumDifference;
            set
            {
                if (rehydratedMinimumDifference == value)
                    return;
                rehydratedMinimumDifference = value;
                NotifyOfPropertyChange(nameof(RehydratedMinimumDifference));
            }
        }

        private double? rehydratedMinimumDifferencePerc;
        public double? RehydratedMinimumDifferencePerc
        {
            get => rehydratedMinimumDifferencePerc;
            set
            {
                if (rehydratedMinimumDifferencePerc == value)
                    return;
                rehydratedMinimumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(RehydratedMinimumDifferencePerc));
            }
        }

        /// <summary>
        /// Compares the rehydrated minimum pair, whose inputs were multiplied by 100 in the
        /// constructor.
        /// </summary>
        private void SetDifferencesRehydratedMinimum()
        {
            var difference = CalculateDifferences(SourceRehydratedMinimum, TargetRehydratedMinimum);
            RehydratedMinimumDifference = difference.Item1;
            RehydratedMinimumDifferencePerc = difference.Item2;
        }

        private double? sourceRehydratedMaximum;
        public double? SourceRehydratedMaximum
        {
            get => sourceRehydratedMaximum;
            set
            {
                if (sourceRehydratedMaximum == value)
                    return;
                sourceRehydratedMaximum = value;
                NotifyOfPropertyChange(nameof(SourceRehydratedMaximum));
            }
        }

        private double? targetRehydratedMaximum;
        public double? TargetRehydratedMaximum
        {
            get => targetRehydratedMaximum;
            set
            {
                if (targetRehydratedMaximum == value)
                    return;
                targetRehydratedMaximum = value;
                NotifyOfPropertyChange(nameof(TargetRehydratedMaximum));
            }
        }

        private double? rehydratedMaximumDifference;
        public double? RehydratedMaximumDifference
        {
            get => rehydratedMaximumDifference;
            set
            {
                if (rehydratedMaximumDifference == value)
                    return;
                rehydratedMaximumDifference = value;
                NotifyOfPropertyChange(nameof(RehydratedMaximumDifference));
            }
        }

        private double? rehydratedMaximumDifferencePerc;
        public double? RehydratedMaximumDifferencePerc
        {
            get => rehydratedMaximumDifferencePerc;
            set
            {
                if (rehydratedMaximumDifferencePerc == value)
                    return;
                rehydratedMaximumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(RehydratedMaximumDifferencePerc));
            }
        }
        
        /// <summary>
        /// Compares SourceRehydratedMaximum with TargetRehydratedMaximum and stores the rehydrated
        /// maximum difference and its percentage.
        /// </summary>
        private void SetDifferencesNonWaterRehydratedMaximum()
        {
            var difference = CalculateDifferences(SourceRehydratedMaximum, TargetRehydratedMaximum);
            RehydratedMaximumDifference = difference.Item1;
            RehydratedMaximumDifferencePerc = difference.Item2;
        }

        /// <summary>
        /// Copied from each row's NonWaterValue; the matching bounds below come from
        /// NonWaterMinimum and NonWaterMaximum times 100.
        /// </summary>
        private double? sourceNonWaterValue;
        public double? SourceNonWaterValue
        {
            get => sourceNonWaterValue;
            set
            {
                if (sourceNonWaterValue == value)
                    return;
                sourceNonWaterValue = value;
                NotifyOfPropertyChange(nameof(SourceNonWaterValue));
            }
        }

        private double? targetNonWaterValue;
        public double? TargetNonWaterValue
        {
            get => targetNonWaterValue;
            set
            {
                if (targetNonWaterValue == value)
                    return;
                targetNonWaterValue = value;
                NotifyOfPropertyChange(nameof(TargetNonWaterValue));
            }
        }

        private double? nonWaterValueDifference;
        public double? NonWaterValueDifference
        {
            get => nonWaterValueDifference;
            set
            {
                if (nonWaterValueDifference == value)
                    return;
                nonWaterValueDifference = value;
                NotifyOfPropertyChange(nameof(NonWaterValueDifference));
            }
        }

        private double? nonWaterValueDifferencePerc;
        public double? NonWaterValueDifferencePerc
        {
            get => nonWaterValueDifferencePerc;
            set
            {
                if (nonWaterValueDifferencePerc == value)
                    return;
                nonWaterValueDifferencePerc = value;
                NotifyOfPropertyChange(nameof(NonWaterValueDifferencePerc));
            }
        }

        /// <summary>
        /// Fills the NonWaterValue difference pair from the unscaled source and target values.
        /// </summary>
        private void SetDifferencesNonWaterValue()
        {
            var difference = CalculateDifferences(SourceNonWaterValue, TargetNonWaterValue);
            NonWaterValueDifference = difference.Item1;
            NonWaterValueDifferencePerc = difference.Item2;
        }
        
        private double? sourceNonWaterValueMinimum;
        public double? SourceNonWaterValueMinimum
        {
            get => sourceNonWaterValueMinimum;
            set
            {
                if (sourceNonWaterValueMinimum == value)
                    return;
                sourceNonWaterValueMinimum = value;
                NotifyOfPropertyChange(nameof(SourceNonWaterValueMinimum));
            }
        }

        private double? targetNonWaterValueMinimum;
        public double? TargetNonWaterValueMinimum
        {
            get => targetNonWaterValueMinimum;
            set
            {
                if (targetNonWaterValueMinimum == value)
                    return;
                targetNonWaterValueMinimum = value;
                NotifyOfPropertyChange(nameof(TargetNonWaterValueMinimum));
            }
        }

        private double? nonWaterValueMinimumDifference;
        public double? NonWaterValueMinimumDifference
        {
            get => nonWaterValueMinimumDifference;
            set
            {
                if (nonWaterValueMinimumDifference == value)
                    return;
                nonWaterValueMinimumDifference = value;
                NotifyOfPropertyChange(nameof(NonWaterValueMinimumDifference));
            }
        }

        private double? nonWaterValueMinimumDifferencePerc;
        public double? NonWaterValueMinimumDifferencePerc
        {
            get => nonWaterValueMinimumDifferencePerc;
            set
            {
                if (nonWaterValueMinimumDifferencePerc == value)
                    return;
                nonWaterValueMinimumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(NonWaterValueMinimumDifferencePerc));
            }
        }

        /// <summary>
        /// Compares the scaled non-water minimums, so inputs of 0.1 and 0.2 are compared as 10 and
        /// 20.
        /// </summary>
        private void SetDifferencesNonWaterValueMinimum()
        {
            var difference = CalculateDifferences(SourceNonWaterValueMinimum, TargetNonWaterValueMinimum);
            NonWaterValueMinimumDifference = difference.Item1;
            NonWaterValueMinimumDifferencePerc = difference.Item2;
        }

        private double? sourceNonWaterValueMaximum;
        public double? SourceNonWaterValueMaximum
        {
            get => sourceNonWaterValueMaximum;
            set
            {
                if (sourceNonWaterValueMaximum == value)
                    return;
                sourceNonWaterValueMaximum = value;
                NotifyOfPropertyChange(nameof(SourceNonWaterValueMaximum));
            }
        }

        private double? targetNonWaterValueMaximum;
        public double? TargetNonWaterValueMaximum
        {
            get => targetNonWaterValueMaximum;
            set
            {
                if (targetNonWaterValueMaximum == value)
                    return;
                targetNonWaterValueMaximum = value;
                NotifyOfPropertyChange(nameof(TargetNonWaterValueMaximum));
            }
        }

        private double? nonWaterValueMaximumDifference;
        public double? NonWaterValueMaximumDifference
        {
            get => nonWaterValueMaximumDifference;
            set
            {
                if (nonWaterValueMaximumDifference == value)
                    return;
                nonWaterValueMaximumDifference = value;
                NotifyOfPropertyChange(nameof(NonWaterValueMaximumDifference));
            }
        }

        private double? nonWaterValueMaximumDifferencePerc;
        public double? NonWaterValueMaximumDifferencePerc
        {
            get => nonWaterValueMaximumDifferencePerc;
            set
            {
                if (nonWaterValueMaximumDifferencePerc == value)
                    return;
                nonWaterValueMaximumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(NonWaterValueMaximumDifferencePerc));
            }
        }

        /// <summary>
        /// Compares the scaled non-water maximums and stores the absolute and percentage results.
        /// </summary>
        private void SetDifferencesNonWaterValueMaximum()
        {
            var difference = CalculateDifferences(SourceNonWaterValueMaximum, TargetNonWaterValueMaximum);
            NonWaterValueMaximumDifference = difference.Item1;
            NonWaterValueMaximumDifferencePerc = difference.Item2;
        }


        #endregion

        /// <summary>
        /// Set from the constructor's chosen row. When non-null it takes precedence over the
        /// looked-up description in GetDescription, so its setter announces Description.
        /// </summary>
        private string? alternativeSetDescription;
        public string? AlternativeSetDescription
        {
            get => alternativeSetDescription;
            set
            {
                if (string.Equals(alternativeSetDescription, value, StringComparison.Ordinal))
                    return;
                alternativeSetDescription = value;
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(AlternativeSetDescription));
            }
        }

        /// <summary>
        /// Written by the constructor and again on every Description read that does not return the
        /// alternative set description.
        /// </summary>
        private bool fullAllergenHighlight;
        public bool FullAllergenHighlight
        {
            get => fullAllergenHighlight;
            set
            {
                if (fullAllergenHighlight == value)
                    return;
                fullAllergenHighlight = value;
                NotifyOfPropertyChange(nameof(FullAllergenHighlight));
            }
        }

        /// <summary>
        /// Keyed by priority id. The setter compares dictionary instances by reference, so editing
        /// a PriorityData entry or adding a key in place raises no notification for this property.
        /// </summary>
        private Dictionary<int, PriorityData> sourcePriorities = new();
        public Dictionary<int, PriorityData> SourcePriorities
        {
            get => sourcePriorities;
            set
            {
                if (Equals(sourcePriorities, value))
                {
                    return;
                }
                sourcePriorities = value;
                NotifyOfPropertyChange(nameof(SourcePriorities));
            }
        }

        /// <summary>
        /// Same layout as SourcePriorities but filled from the target row; both dictionaries hold
        /// the same key set after construction.
        /// </summary>
        private Dictionary<int, PriorityData> targetPriorities = new();
        public Dictionary<int, PriorityData> TargetPriorities
        {
            get => targetPriorities;
            set
            {
                if (Equals(targetPriorities, value))
                {
                    return;
                }
                targetPriorities = value;
                NotifyOfPropertyChange(nameof(TargetPriorities));
            }
        }

        /// <summary>
        /// Derived from the key rather than from Parent, so a row whose Parent has a null
        /// LogicalHierarchicalId is treated as top level.
        /// </summary>
        public bool IsChildRow => ParentHierarchicalKey != null;

        /// <summary>
        /// Walks up the hierarchy to get all parent nodes of the current node.
        /// </summary>
        public List<CompareRecipeDeclarationRow> FindAllParents(CompareRecipeDeclarationRowCollection rows)
        {
            // The nearest parent is added first and the top-level ancestor last. With rows keyed
            // K1 at the top, K2 under K1 and K3 under K2, calling this on the K3 row returns the
            // K2 row and then the K1 row.
            var rowList = new List<CompareRecipeDeclarationRow>();
            // The walk starts from the collection's first row with this key rather than from this
            // instance, so the result is empty if this row is absent from rows, and the first of
            // several rows sharing a key decides the path.
            var currentNode = rows.FirstOrDefault(row => row.HierarchicalKey == HierarchicalKey);
            
            // Ends at a top-level row, whose IsChildRow is false, or when the current node is
            // null.
            while (currentNode is { IsChildRow: true })
            {
                // Each step is a linear scan of rows, so the walk costs roughly the row count
                // times the depth.
                var parentNode = rows.FirstOrDefault(row => row.HierarchicalKey == currentNode.ParentHierarchicalKey);

                // A parent key with no matching row ends the walk early and returns only the
                // parents found so far.
                if (parentNode == null)
                    break;

                rowList.Add(parentNode);
                // Set a new node to check parents for.
                currentNode = parentNode;
            }
            // Empty for a top-level row or for a row whose parent key matches nothing.
            return rowList;
        }
    }
}
