/*
 * Turns rows from several recipe deviation tabs (composition, consolidated composition, analysis,
 * external constraints and declarations) into one bindable row type for a tree list. Each
 * constructor copies its source row's identity, texts, actual value and limits, then stores
 * absolute and percentage deviations from DeviationReportHelper.CalculateDeviation, so those
 * figures are snapshots that later limit edits do not refresh. The non-water and hydrated
 * deviations are instead computed on every read from their three inputs. HierarchicalKey and
 * ParentHierarchicalKey link rows into a tree; FindAllParents walks that chain upward through a
 * row collection. Setters skip unchanged values and notify both the property itself and any
 * derived properties that read it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;

namespace Bestmix.Domain.Dtos.Formulas.Deviation
{
    /// <summary>
    /// Relies on the base class for NotifyOfPropertyChange and for GetListObject, which resolves
    /// the label, declaration-set, alternative-set and layout-component ids into list objects.
    /// </summary>
    public class DeviationRecipeOverviewRow : OverwritableObjectWithListObjects, IHierarchicalTreeListViewItem, IHasCustomRowColor
    {
        /// <summary>
        /// Key of the parent row, or null for a root. SetHierarchicalKey prefixes it when present,
        /// but this setter does not rebuild HierarchicalKey, so a caller that assigns a parent key
        /// after construction must call SetHierarchicalKey again.
        /// </summary>
        private string _ParentHierarchicalKey;
        public string ParentHierarchicalKey
        {
            get { return _ParentHierarchicalKey; }
            set
            {
                if (_ParentHierarchicalKey == value)
                    return;

                _ParentHierarchicalKey = value;
                NotifyOfPropertyChange(nameof(ParentHierarchicalKey));
            }
        }

        /// <summary>
        /// Identity of the row within the tree; FindAllParents matches rows by comparing this
        /// string with another row's ParentHierarchicalKey.
        /// </summary>
        private string _HierarchicalKey;
        public string HierarchicalKey
        {
            get { return _HierarchicalKey; }
            set
            {
                if (_HierarchicalKey == value)
                    return;

                _HierarchicalKey = value;
                NotifyOfPropertyChange(nameof(HierarchicalKey));
            }
        }

        /// <summary>
        /// Joins the key parts with Constants.DOMAINKEYSEPARATOR; string.Join writes a null part as
        /// an empty segment. Example: MaterialTypeName M, Id 12, ConstraintTypeName C, NodeId 3 and
        /// SourceTabName S give M, 12, C, 3, S joined by the separator; with a parent key P the
        /// same parts follow P. Including the tab name and constraint type keeps rows for the same
        /// material from different tabs or constraints apart.
        /// </summary>
        public void SetHierarchicalKey()
        {
            // The constructors that call this never set ParentHierarchicalKey first, so at
            // construction time this root form is the one taken.
            if (ParentHierarchicalKey == null)
                HierarchicalKey = string.Join(
                    Constants.DOMAINKEYSEPARATOR,
                    MaterialTypeName,
                    Id,
                    ConstraintTypeName,
                    NodeId!,
                    SourceTabName);
            else
                HierarchicalKey = string.Join(
                    Constants.DOMAINKEYSEPARATOR,
                    ParentHierarchicalKey,
                    MaterialTypeName,
                    Id,
                    ConstraintTypeName,
                    NodeId!,
                    SourceTabName);
        }

        /// <summary>
        /// Used by Json.NET to rebuild a row. It runs none of the deviation calculations; the
        /// stored deviation properties get their values from the JSON through their setters
        /// instead.
        /// </summary>
        [JsonConstructor]
        public DeviationRecipeOverviewRow() { }

        /// <summary>
        /// Composition rows are the only ones that copy NodeId, ParentId, Site and Version, and
        /// they also carry swing limits, so all six stored deviations are filled.
        /// </summary>
        public DeviationRecipeOverviewRow(DeviationRecipeCompositionRow compositionRow)
        {
            SourceTabName = DeviationOverviewSourceTab.Composition.Name;
            NodeId = compositionRow.NodeId;
            ParentId = compositionRow.ParentId;
            // Only composition and declaration rows mark themselves hierarchical; every other
            // constructor leaves this false.
            IsHierarchical = true;

            Id = compositionRow.Id;
            MaterialTypeName = compositionRow.MaterialTypeName;
            Code = compositionRow.Code;
            Site = compositionRow.Site;
            Customer = compositionRow.Customer;
            Version = compositionRow.Version;
            Description = compositionRow.Description;
            ExtendedDescription = compositionRow.ExtendedDescription;
            VisualAmountOnType = compositionRow.VisualAmountOnType;
            ConstraintTypeName = compositionRow.ConstraintTypeName;
            TranslatedEnumKey = compositionRow.TranslatedEnumKey;

            Minimum = compositionRow?.Minimum;
            Maximum = compositionRow?.Maximum;
            LowerLimit = compositionRow?.LowerLimit;
            UpperLimit = compositionRow?.UpperLimit;
            SwingMinimum = compositionRow?.SwingMinimum;
            SwingMaximum = compositionRow?.SwingMaximum;

            // Each limit pair produces an absolute figure (last argument false) and a percentage
            // (last argument true). They are stored once here, so later changes to the limits do not
            // update them.
            AbsoluteDeviationMinMax = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, Minimum, Maximum, false);
            PercentualDeviationMinMax = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, Minimum, Maximum, true);
            AbsoluteDeviationLowerUpper = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, LowerLimit, UpperLimit, false);
            PercentualDeviationLowerUpper = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, LowerLimit, UpperLimit, true);
            AbsoluteDeviationSwing = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, SwingMinimum, SwingMaximum, false);
            PercentualDeviationSwing = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, SwingMinimum, SwingMaximum, true);

            // Must run last because the key reads MaterialTypeName, Id, ConstraintTypeName, NodeId
            // and SourceTabName, all assigned above.
            SetHierarchicalKey();
        }

        /// <summary>
        /// Consolidated rows carry no swing limits, so SwingMinimum, SwingMaximum and both swing
        /// deviations stay null and the swing Has… checks return false for them.
        /// </summary>
        public DeviationRecipeOverviewRow(DeviationRecipeConsolidatedCompositionRow compositionRow)
        {
            SourceTabName = DeviationOverviewSourceTab.ConsolidatedComposition.Name;

            Id = compositionRow.Id;
            // The material type is not taken from the source row; it is always the Ingredient
            // domain type, which also puts that name into the key.
            MaterialTypeName = BestmixDomainType.Ingredient.Name;
            Code = compositionRow.Code;
            Customer = compositionRow.Customer;
            Description = compositionRow.Description;
            ExtendedDescription = compositionRow.ExtendedDescription;
            VisualAmountOnType = compositionRow.VisualAmountOnType;
            // The constraint type arrives as an enum object here and is stored by its name, which
            // TranslatedConstraintType later resolves against the consolidated constraint type.
            ConstraintTypeName = compositionRow.ConstraintType.Name;

            Minimum = compositionRow?.Minimum;
            Maximum = compositionRow?.Maximum;
            LowerLimit = compositionRow?.LowerLimit;
            UpperLimit = compositionRow?.UpperLimit;

            AbsoluteDeviationMinMax = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, Minimum, Maximum, false);
            PercentualDeviationMinMax = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, Minimum, Maximum, true);
            AbsoluteDeviationLowerUpper = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, LowerLimit, UpperLimit, false);
            PercentualDeviationLowerUpper = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, LowerLimit, UpperLimit, true);

            // NodeId is never set on this path, so the key carries its default 0 in that segment.
            SetHierarchicalKey();
        }

        /// <summary>
        /// Analysis rows describe a nutrient: the nutrient id stands in as Id, the nutrient value
        /// is the actual value the deviations are measured against, and the value type becomes the
        /// constraint type name.
        /// </summary>
        public DeviationRecipeOverviewRow(DeviationRecipeAnalysisRow analysisRow)
        {
            // MaterialTypeName is not assigned on this path, so its key segment is empty and
            // MaterialTypedId is created with a null type name.
            SourceTabName = DeviationOverviewSourceTab.Analysis.Name;
            Id = analysisRow.NutrientId;
            Code = analysisRow.NutrientCode;
            Description = analysisRow.NutrientDescription;
            ExtendedDescription = analysisRow.NutrientExtendedDescription;
            NutrientUnitDescription = analysisRow.NutrientUnitDescription;
            ConstraintTypeName = analysisRow.NutrientValueTypeName;
            VisualAmountOnType = analysisRow.NutrientValue;

            Minimum = analysisRow?.Minimum;
            Maximum = analysisRow?.Maximum;
            LowerLimit = analysisRow?.LowerLimit;
            UpperLimit = analysisRow?.UpperLimit;
            SwingMinimum = analysisRow.SwingMinimum;
            SwingMaximum = analysisRow.SwingMaximum;

            AbsoluteDeviationMinMax = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, Minimum, Maximum, false);
            PercentualDeviationMinMax = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, Minimum, Maximum, true);
            AbsoluteDeviationLowerUpper = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, LowerLimit, UpperLimit, false);
            PercentualDeviationLowerUpper = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, LowerLimit, UpperLimit, true);
            AbsoluteDeviationSwing = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, SwingMinimum, SwingMaximum, false);
            PercentualDeviationSwing = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, SwingMinimum, SwingMaximum, true);

            SetHierarchicalKey();
        }

        /// <summary>
        /// The tab name comes from the caller rather than from a fixed enum value, so it decides
        /// both the key's last segment and which branch TranslatedConstraintType takes.
        /// </summary>
        public DeviationRecipeOverviewRow(DeviationRecipeExternalConstraintRow externalConstraintRow, string sourceTab)
        {
            SourceTabName = sourceTab;
            Id = externalConstraintRow.Id;
            Code = externalConstraintRow.Code;
            Description = externalConstraintRow.Description;
            ExtendedDescription = externalConstraintRow.ExtendedDescription;
            ConstraintTypeName = externalConstraintRow.ConstraintTypeName;
            VisualAmountOnType = externalConstraintRow.VisualAmountOnType;
            IngredientsUsed = externalConstraintRow.IngredientsUsed;
            TranslatedEnumKey = externalConstraintRow.TranslatedEnumKey;

            Minimum = externalConstraintRow.Minimum;
            Maximum = externalConstraintRow.Maximum;
            LowerLimit = externalConstraintRow.LowerLimit;
            UpperLimit = externalConstraintRow.UpperLimit;
            SwingMinimum = externalConstraintRow.SwingMinimum;
            SwingMaximum = externalConstraintRow.SwingMaximum;

            // For the ExternalCombination tab the min/max deviation measures the ingredient count
            // rather than the amount; the int? converts implicitly to double?. Example:
            // IngredientsUsed 4 with Minimum 2 and Maximum 3 is checked as the value 4 against
            // 2..3, while the lower/upper and swing deviations below still use VisualAmountOnType.
            if (sourceTab == DeviationOverviewSourceTab.ExternalCombination.Name)
            {
                AbsoluteDeviationMinMax = DeviationReportHelper.CalculateDeviation(IngredientsUsed, Minimum, Maximum, false);
                PercentualDeviationMinMax = DeviationReportHelper.CalculateDeviation(IngredientsUsed, Minimum, Maximum, true);
            }
            else
            {
                AbsoluteDeviationMinMax = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, Minimum, Maximum, false);
                PercentualDeviationMinMax = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, Minimum, Maximum, true);
            }

            // These four are computed the same way for every external tab, whichever branch ran
            // above.
            AbsoluteDeviationLowerUpper = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, LowerLimit, UpperLimit, false);
            PercentualDeviationLowerUpper = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, LowerLimit, UpperLimit, true);
            AbsoluteDeviationSwing = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, SwingMinimum, SwingMaximum, false);
            PercentualDeviationSwing = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, SwingMinimum, SwingMaximum, true);

            SetHierarchicalKey();
        }
        
        /// <summary>
        /// Declaration rows are keyed by their source row plus the label setting, so the same
        /// declaration row shown under several label definitions, declaration sets, alternative
        /// sets or layout components yields distinct rows.
        /// </summary>
        public DeviationRecipeOverviewRow(DeviationRecipeDeclarationRow declarationRow, ListIngredientsSettingsLabelDefinitionTreeViewRow listIngredientSetting)
        {
            SourceTabName = DeviationOverviewSourceTab.Declaration.Name;
            IsHierarchical = true;
            LabelDefinitionId = listIngredientSetting.LabelDefinitionId;
            DeclarationSetId = listIngredientSetting.DeclarationSetId;
            LayoutComponentId = listIngredientSetting.LayoutComponentId;
            AlternativeSetId = listIngredientSetting.AlternativeSetId;

            // Built directly rather than through SetHierarchicalKey. Example: a source key K with
            // ids 1, 2, 3 and 4 for label definition, declaration set, alternative set and layout
            // component gives K, 1, 2, 3, 4 joined by the separator, in that order (alternative
            // set before layout component).
            HierarchicalKey = string.Join(
                Constants.DOMAINKEYSEPARATOR,
                declarationRow.HierarchicalKey,
                LabelDefinitionId,
                DeclarationSetId,
                AlternativeSetId,
                LayoutComponentId);

            // Because string.Join writes null as empty, this key is never null even when the
            // source row has no parent; FindAllParents then stops at such a row only because no
            // row carries the resulting key.
            ParentHierarchicalKey = string.Join(
                Constants.DOMAINKEYSEPARATOR,
                declarationRow.ParentHierarchicalKey,
                LabelDefinitionId,
                DeclarationSetId,
                AlternativeSetId,
                LayoutComponentId);

            Id = declarationRow.MaterialId;
            MaterialTypeName = declarationRow.MaterialTypeName;
            Description = declarationRow.Description;
            VisualAmountOnType = declarationRow.VisualValue;
            FullAllergenHighlight = declarationRow.FullAllergenHighlight;

            // Under the rehydrated-weight QUID rule the limits go into the non-hydrated fields,
            // whose deviations are computed on read; Minimum, Maximum and their stored deviations
            // stay null. Any other rule fills Minimum and Maximum and stores those deviations
            // instead.
            if (listIngredientSetting.QuidRuleName == BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name)
            {
                NonWaterHydratedValue = declarationRow.NonWaterHydratedValue;
                VisualNonHydratedMinimum = declarationRow.VisualMinimum;
                VisualNonHydratedMaximum = declarationRow.VisualMaximum;
            }
            else
            {
                Minimum = declarationRow.VisualMinimum;
                Maximum = declarationRow.VisualMaximum;

                AbsoluteDeviationMinMax = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, Minimum, Maximum, false);
                PercentualDeviationMinMax = DeviationReportHelper.CalculateDeviation(VisualAmountOnType, Minimum, Maximum, true);
            }

            // The non-water figures are copied under every QUID rule, so the non-water deviations
            // are available for all declaration rows.
            NonWaterValue = declarationRow.NonWaterValue;
            VisualNonWaterMinimum = declarationRow.VisualNonWaterMinimum;
            VisualNonWaterMaximum = declarationRow.VisualNonWaterMaximum;
        }

        /// <summary>
        /// Defaults to 0 on every path except composition rows, and that 0 still appears in the
        /// key.
        /// </summary>
        private int _NodeId;
        public int NodeId
        {
            get { return _NodeId; }
            set
            {
                if (_NodeId == value)
                    return;

                _NodeId = value;
                NotifyOfPropertyChange(nameof(NodeId));
            }
        }

        /// <summary>
        /// Copied only from composition rows; it plays no part in the hierarchical key, which
        /// relies on ParentHierarchicalKey.
        /// </summary>
        private int? _ParentId;
        public int? ParentId
        {
            get { return _ParentId; }
            set
            {
                if (_ParentId == value)
                    return;

                _ParentId = value;
                NotifyOfPropertyChange(nameof(ParentId));
            }
        }

        private bool _IsHierarchical;
        public bool IsHierarchical
        {
            get { return _IsHierarchical; }
            set
            {
                if (_IsHierarchical == value)
                    return;

                _IsHierarchical = value;
                NotifyOfPropertyChange(nameof(IsHierarchical));
            }
        }


        /// <summary>
        /// First of the domain-key fields. MaterialTypedId is derived from it, so both are
        /// notified.
        /// </summary>
        private int _Id;
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get { return _Id; }
            set
            {
                if (_Id == value)
                    return;

                _Id = value;

                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }


        /// <summary>
        /// Second domain-key field. MaterialType and MaterialTypedId are derived from this name and
        /// are notified with it.
        /// </summary>
        private string _MaterialTypeName;
        [DomainKeyField(2)]
        [ProtectedField]
        [RequiredField]
        public string MaterialTypeName
        {
            get { return _MaterialTypeName; }
            set
            {
                // string.Equals is an ordinal, null-safe comparison, so setting null over null or
                // an identical string raises nothing.
                if (string.Equals(_MaterialTypeName, value))
                    return;

                _MaterialTypeName = value;

                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }


        /// <summary>
        /// Third domain-key field. SourceTab, LayoutComponentToken and TranslatedConstraintType all
        /// branch on this name, so each is notified when it changes.
        /// </summary>
        private string _SourceTabName;
        [DomainKeyField(3)]
        [ProtectedField]
        [RequiredField]
        public string SourceTabName
        {
            get { return _SourceTabName; }
            set
            {
                if (string.Equals(_SourceTabName, value))
                    return;

                _SourceTabName = value;

                NotifyOfPropertyChange(nameof(SourceTab));
                NotifyOfPropertyChange(nameof(LayoutComponentToken));
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(SourceTabName));
            }
        }

        /// <summary>
        /// Resolved from the name on every read and excluded from JSON, so only the name is
        /// persisted.
        /// </summary>
        [JsonIgnore]
        public DeviationOverviewSourceTab SourceTab
        {
            get { return NorrorelEnum.GetByName<DeviationOverviewSourceTab>(SourceTabName); }
        }

        /// <summary>
        /// Resolved by name on each read; it relies on MaterialTypeName having been set.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType
        {
            get { return NorrorelDomainType.GetByName(MaterialTypeName!); }
        }

        /// <summary>
        /// Pairs the material type name with Id on each read; it is rebuilt whenever either part
        /// changes.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId
        {
            get { return NorrorelTypedId.Create(MaterialTypeName, Id); }
        }

        private string _Code;
        public string Code
        {
            get { return _Code; }
            set
            {
                if (string.Equals(_Code, value))
                    return;

                _Code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        private string _Description;
        public string Description
        {
            get { return _Description; }
            set
            {
                if (string.Equals(_Description, value))
                    return;

                _Description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        private string _ExtendedDescription;
        public string ExtendedDescription
        {
            get { return _ExtendedDescription; }
            set
            {
                if (string.Equals(_ExtendedDescription, value))
                    return;

                _ExtendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        private string _Site;
        public string Site
        {
            get { return _Site; }
            set
            {
                if (string.Equals(_Site, value))
                    return;

                _Site = value;
                NotifyOfPropertyChange(nameof(Site));
            }
        }

        private string _Customer;
        public string Customer
        {
            get { return _Customer; }
            set
            {
                if (string.Equals(_Customer, value))
                    return;

                _Customer = value;
                NotifyOfPropertyChange(nameof(Customer));
            }
        }

        private int? _Version;
        public int? Version
        {
            get { return _Version; }
            set
            {
                if (_Version == value)
                    return;

                _Version = value;
                NotifyOfPropertyChange(nameof(Version));
            }
        }

        /// <summary>
        /// The backing field name differs from the property name; notifications use the property
        /// name, which is what bindings observe.
        /// </summary>
        private string _AnalysisNutrientUnitDescription;
        public string NutrientUnitDescription
        {
            get { return _AnalysisNutrientUnitDescription; }
            set
            {
                if (string.Equals(_AnalysisNutrientUnitDescription, value))
                    return;

                _AnalysisNutrientUnitDescription = value;
                NotifyOfPropertyChange(nameof(NutrientUnitDescription));
            }
        }

        /// <summary>
        /// Filled only by the external-constraint constructor, and used as the actual value for
        /// ExternalCombination min/max deviations.
        /// </summary>
        private int? _ExternalIngredientsUsed;
        public int? IngredientsUsed
        {
            get { return _ExternalIngredientsUsed; }
            set
            {
                if (_ExternalIngredientsUsed == value)
                    return;

                _ExternalIngredientsUsed = value;
                NotifyOfPropertyChange(nameof(IngredientsUsed));
            }
        }

        /// <summary>
        /// Returns null for every tab except Declaration, so bindings on other rows receive no
        /// token.
        /// </summary>
        public NorrorelTranslateToken LayoutComponentToken
        {
            get
            {
                // Only declaration rows produce a token. For them, LabelDefinition, DeclarationSet
                // and LayoutComponent are read, and any of them may be null.
                if (SourceTab != DeviationOverviewSourceTab.Declaration)
                    return null;

                // Passes six parameters in a fixed order: label definition code and description,
                // declaration set description, layout component code and description, and an empty
                // string in the sixth slot. A null lookup passes null for its parameters.
                return BestmixToken.UILabel_RecipeDeviationOverviewLayoutComponentLabel.WithParams(
                    LabelDefinition?.Code,
                    LabelDefinition?.DescriptionOrNoDescription,
                    DeclarationSet?.DescriptionOrNoDescription,
                    LayoutComponent?.Code,
                    LayoutComponent?.DescriptionOrNoDescription,
                    string.Empty);
            }
        }


        /// <summary>
        /// The actual value that most deviations are measured against. Changing it later does not
        /// recompute the stored deviations, which were fixed at construction.
        /// </summary>
        private double? _VisualAmountOnType;
        public double? VisualAmountOnType
        {
            get { return _VisualAmountOnType; }
            set
            {
                if (_VisualAmountOnType == value)
                    return;

                _VisualAmountOnType = value;
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
            }
        }


        /// <summary>
        /// Serialized under the short name CTName, so JSON written or read elsewhere must use that
        /// name.
        /// </summary>
        private string _ConstraintTypeName;
        [EnumNameField("ConstraintType")]
        [JsonProperty("CTName")]
        public string ConstraintTypeName
        {
            get { return _ConstraintTypeName; }
            set
            {
                if (string.Equals(_ConstraintTypeName, value))
                    return;

                _ConstraintTypeName = value;

                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }


        /// <summary>
        /// Always resolves against the formula material constraint type, whatever the tab;
        /// TranslatedConstraintType picks a per-tab enum instead.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType
        {
            get { return BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName); }
        }

        /// <summary>
        /// Display text for the constraint type, chosen by tab. The case labels are compared with
        /// SourceTabName, so they must match the tab names the constructors assign; any other name,
        /// declaration rows included, yields null.
        /// </summary>
        public string TranslatedConstraintType
        {
            get
            {
                switch (SourceTabName)
                {
                    // Composition and the two external tabs go through the translated enum tracker
                    // with TranslatedEnumKey, so the same constraint type name can produce
                    // different text depending on that key.
                    case "Composition":
                        BestmixFormulaMaterialConstraintType formulaMaterialConstraintType =
                            FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, ConstraintTypeName);
                        return formulaMaterialConstraintType?.DisplayValue;

                    // Consolidated and analysis rows resolve the name directly with GetByName; a
                    // name with no match returns null through the null-conditional access.
                    case "ConsolidatedComposition":
                        BestmixFormulaConsolidatedMaterialConstraintType consolidatedMaterialConstraintType = BestmixFormulaConsolidatedMaterialConstraintType.GetByName(ConstraintTypeName);
                        return consolidatedMaterialConstraintType?.DisplayValue;

                    case "Analysis":
                        BestmixFormulaNutrientValueType nutrientValueType = BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);
                        return nutrientValueType?.DisplayValue;

                    // ExternalSum and ExternalRatio share one lookup; ExternalCombination has no
                    // case and falls through to null.
                    case "ExternalSum":
                    case "ExternalRatio":
                        BestmixFormulaExtraMaterialConstraintType extraMaterialConstraintType = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedExternalMaterialConstraintType(
                            TranslatedEnumKey,
                            ConstraintTypeName);
                        return extraMaterialConstraintType?.DisplayValue;
                }

                return null;
            }
        }

        /// <summary>
        /// Feeds the tracker lookups above, so a change notifies TranslatedConstraintType as well
        /// as itself.
        /// </summary>
        private string _TranslatedEnumKey;
        public string TranslatedEnumKey
        {
            get { return _TranslatedEnumKey; }
            set
            {
                if (string.Equals(_TranslatedEnumKey, value))
                    return;

                _TranslatedEnumKey = value;

                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedEnumKey));
            }
        }

        /// <summary>
        /// The limit setters notify only themselves; the stored deviations that were built from
        /// them are not recalculated.
        /// </summary>
        private double? _Minimum;
        public double? Minimum
        {
            get { return _Minimum; }
            set
            {
                if (_Minimum == value)
                    return;

                _Minimum = value;
                NotifyOfPropertyChange(nameof(Minimum));
            }
        }

        private double? _Maximum;
        public double? Maximum
        {
            get { return _Maximum; }
            set
            {
                if (_Maximum == value)
                    return;

                _Maximum = value;
                NotifyOfPropertyChange(nameof(Maximum));
            }
        }

        private double? _LowerLimit;
        public double? LowerLimit
        {
            get { return _LowerLimit; }
            set
            {
                if (_LowerLimit == value)
                    return;

                _LowerLimit = value;
                NotifyOfPropertyChange(nameof(LowerLimit));
            }
        }

        private double? _UpperLimit;
        public double? UpperLimit
        {
            get { return _UpperLimit; }
            set
            {
                if (_UpperLimit == value)
                    return;

                _UpperLimit = value;
                NotifyOfPropertyChange(nameof(UpperLimit));
            }
        }

        private double? _SwingMinimum;
        public double? SwingMinimum
        {
            get { return _SwingMinimum; }
            set
            {
                if (_SwingMinimum == value)
                    return;

                _SwingMinimum = value;
                NotifyOfPropertyChange(nameof(SwingMinimum));
            }
        }

        private double? _SwingMaximum;
        public double? SwingMaximum
        {
            get { return _SwingMaximum; }
            set
            {
                if (_SwingMaximum == value)
                    return;

                _SwingMaximum = value;
                NotifyOfPropertyChange(nameof(SwingMaximum));
            }
        }

        /// <summary>
        /// A settable snapshot rather than a computed property, so JSON can restore it and callers
        /// can overwrite it; it is null for rows whose constructor never assigns it.
        /// </summary>
        private double? _AbsoluteDeviationMinMax;
        public double? AbsoluteDeviationMinMax
        {
            get { return _AbsoluteDeviationMinMax; }
            set
            {
                if (_AbsoluteDeviationMinMax == value)
                    return;

                _AbsoluteDeviationMinMax = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationMinMax));
            }
        }
        
        private double? _PercentualDeviationMinMax;
        public double? PercentualDeviationMinMax
        {
            get { return _PercentualDeviationMinMax; }
            set
            {
                if (_PercentualDeviationMinMax == value)
                    return;

                _PercentualDeviationMinMax = value;
                NotifyOfPropertyChange(nameof(PercentualDeviationMinMax));
            }
        }

        private double? _AbsoluteDeviationLowerUpper;
        public double? AbsoluteDeviationLowerUpper
        {
            get { return _AbsoluteDeviationLowerUpper; }
            set
            {
                if (_AbsoluteDeviationLowerUpper == value)
                    return;

                _AbsoluteDeviationLowerUpper = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationLowerUpper));
            }
        }

        private double? _PercentualDeviationLowerUpper;
        public double? PercentualDeviationLowerUpper
        {
            get { return _PercentualDeviationLowerUpper; }
            set
            {
                if (_PercentualDeviationLowerUpper == value)
                    return;

                _PercentualDeviationLowerUpper = value;
                NotifyOfPropertyChange(nameof(PercentualDeviationLowerUpper));
            }
        }

        private double? _AbsoluteDeviationSwing;
        public double? AbsoluteDeviationSwing
        {
            get { return _AbsoluteDeviationSwing; }
            set
            {
                if (_AbsoluteDeviationSwing == value)
                    return;

                _AbsoluteDeviationSwing = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationSwing));
            }
        }

        private double? _PercentualDeviationSwing;
        public double? PercentualDeviationSwing
        {
            get { return _PercentualDeviationSwing; }
            set
            {
                if (_PercentualDeviationSwing == value)
                    return;

                _PercentualDeviationSwing = value;
                NotifyOfPropertyChange(nameof(PercentualDeviationSwing));
            }
        }
        /// <summary>
        /// Only stored and notified here; nothing shown in this type sets or reads it.
        /// </summary>
        private bool _IsDeviationParentShown;
        public bool IsDeviationParentShown
        {
            get { return _IsDeviationParentShown; }
            set
            {
                if (_IsDeviationParentShown == value)
                    return;

                _IsDeviationParentShown = value;
                NotifyOfPropertyChange(nameof(IsDeviationParentShown));
            }
        }

        /// <summary>
        /// Like IsDeviationParentShown, it is only stored and notified in this type.
        /// </summary>
        private bool _IsConstraintParentShown;
        public bool IsConstraintParentShown
        {
            get { return _IsConstraintParentShown; }
            set
            {
                if (_IsConstraintParentShown == value)
                    return;

                _IsConstraintParentShown = value;
                NotifyOfPropertyChange(nameof(IsConstraintParentShown));
            }
        }

        /// <summary>
        /// Uses the static object.Equals, which is null-safe and defers to the color type's own
        /// equality when both sides are set.
        /// </summary>
        private NorrorelColor _RowColor;
        public NorrorelColor RowColor
        {
            get { return _RowColor; }
            set
            {
                if (Equals(_RowColor, value))
                    return;

                _RowColor = value;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        private NorrorelColor _AlternateRowColor;
        public NorrorelColor AlternateRowColor
        {
            get { return _AlternateRowColor; }
            set
            {
                if (Equals(_AlternateRowColor, value))
                    return;

                _AlternateRowColor = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        /// <summary>
        /// Set only by the declaration constructor; every other row keeps false.
        /// </summary>
        private bool _FullAllergenHighlight;
        public bool FullAllergenHighlight
        {
            get { return _FullAllergenHighlight; }
            set
            {
                if (_FullAllergenHighlight == value)
                    return;

                _FullAllergenHighlight = value;
                NotifyOfPropertyChange(nameof(FullAllergenHighlight));
            }
        }

        /// <summary>
        /// LabelDefinition and LayoutComponentToken both read this id, so both are notified with
        /// it.
        /// </summary>
        private int? _LabelDefinitionId;
        public int? LabelDefinitionId
        {
            get { return _LabelDefinitionId; }
            set
            {
                if (_LabelDefinitionId == value)
                    return;

                _LabelDefinitionId = value;
                NotifyOfPropertyChange(nameof(LabelDefinition));
                NotifyOfPropertyChange(nameof(LayoutComponentToken));
                NotifyOfPropertyChange(nameof(LabelDefinitionId));
            }
        }

        /// <summary>
        /// Excluded from JSON; it is looked up from the id through the base class on each read.
        /// </summary>
        [JsonIgnore]
        public ListLabelDefinition LabelDefinition
        {
            get { return GetListObject<ListLabelDefinition>(LabelDefinitionId); }
        }

        private int? _DeclarationSetId;
        public int? DeclarationSetId
        {
            get { return _DeclarationSetId; }
            set
            {
                if (_DeclarationSetId == value)
                    return;

                _DeclarationSetId = value;
                NotifyOfPropertyChange(nameof(DeclarationSet));
                NotifyOfPropertyChange(nameof(LayoutComponentToken));
                NotifyOfPropertyChange(nameof(DeclarationSetId));
            }
        }

        [JsonIgnore]
        public ListDeclarationSet DeclarationSet
        {
            get { return GetListObject<ListDeclarationSet>(DeclarationSetId); }
        }

        /// <summary>
        /// Unlike the other label ids this one does not notify LayoutComponentToken, because the
        /// token does not read AlternativeSet.
        /// </summary>
        private int? _AlternativeSetId;
        public int? AlternativeSetId
        {
            get { return _AlternativeSetId; }
            set
            {
                if (_AlternativeSetId == value)
                    return;

                _AlternativeSetId = value;
                NotifyOfPropertyChange(nameof(AlternativeSet));
                NotifyOfPropertyChange(nameof(AlternativeSetId));
            }
        }

        [JsonIgnore]
        public ListAlternativeSet AlternativeSet
        {
            get { return GetListObject<ListAlternativeSet>(AlternativeSetId); }
        }

        private int? _LayoutComponentId;
        public int? LayoutComponentId
        {
            get { return _LayoutComponentId; }
            set
            {
                if (_LayoutComponentId == value)
                    return;

                _LayoutComponentId = value;
                NotifyOfPropertyChange(nameof(LayoutComponent));
                NotifyOfPropertyChange(nameof(LayoutComponentToken));
                NotifyOfPropertyChange(nameof(LayoutComponentId));
            }
        }

        [JsonIgnore]
        public ListLayoutComponent LayoutComponent
        {
            get { return GetListObject<ListLayoutComponent>(LayoutComponentId); }
        }

        /// <summary>
        /// Input to the two computed non-water deviations, which are notified so bindings re-read
        /// them.
        /// </summary>
        private double? _NonWaterValue;
        public double? NonWaterValue
        {
            get { return _NonWaterValue; }
            set
            {
                if (_NonWaterValue == value)
                    return;

                _NonWaterValue = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationNonWaterMinMax));
                NotifyOfPropertyChange(nameof(PercentualDeviationNonWaterMinMax));
                NotifyOfPropertyChange(nameof(NonWaterValue));
            }
        }

        private double? _VisualNonWaterMinimum;
        public double? VisualNonWaterMinimum
        {
            get { return _VisualNonWaterMinimum; }
            set
            {
                if (_VisualNonWaterMinimum == value)
                    return;

                _VisualNonWaterMinimum = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationNonWaterMinMax));
                NotifyOfPropertyChange(nameof(PercentualDeviationNonWaterMinMax));
                NotifyOfPropertyChange(nameof(VisualNonWaterMinimum));
            }
        }

        private double? _VisualNonWaterMaximum;
        public double? VisualNonWaterMaximum
        {
            get { return _VisualNonWaterMaximum; }
            set
            {
                if (_VisualNonWaterMaximum == value)
                    return;

                _VisualNonWaterMaximum = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationNonWaterMinMax));
                NotifyOfPropertyChange(nameof(PercentualDeviationNonWaterMinMax));
                NotifyOfPropertyChange(nameof(VisualNonWaterMaximum));
            }
        }

        /// <summary>
        /// Computed on every read from the current non-water value and limits, so unlike the stored
        /// deviations it follows later edits; the explicit false asks for the absolute figure.
        /// </summary>
        public double? AbsoluteDeviationNonWaterMinMax =>
            DeviationReportHelper.CalculateDeviation(
                NonWaterValue,
                VisualNonWaterMinimum,
                VisualNonWaterMaximum,
                false);

        /// <summary>
        /// Omits the fourth argument, so the helper's default for it applies, whereas the absolute
        /// counterpart passes false explicitly.
        /// </summary>
        public double? PercentualDeviationNonWaterMinMax =>
            DeviationReportHelper.CalculateDeviation(
                NonWaterValue,
                VisualNonWaterMinimum,
                VisualNonWaterMaximum);

        /// <summary>
        /// The backing field name differs from the property name; this value is set only for
        /// declaration rows under the rehydrated-weight QUID rule.
        /// </summary>
        private double? _NonWaterRehydratedValue;
        public double? NonWaterHydratedValue
        {
            get { return _NonWaterRehydratedValue; }
            set
            {
                if (_NonWaterRehydratedValue == value)
                    return;

                _NonWaterRehydratedValue = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationNonWaterHydratedMinMax));
                NotifyOfPropertyChange(nameof(PercentualDeviationNonWaterHydratedMinMax));
                NotifyOfPropertyChange(nameof(NonWaterHydratedValue));
            }
        }

        private double? _VisualNonHydratedMinimum;
        public double? VisualNonHydratedMinimum
        {
            get { return _VisualNonHydratedMinimum; }
            set
            {
                if (_VisualNonHydratedMinimum == value)
                    return;

                _VisualNonHydratedMinimum = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationNonWaterHydratedMinMax));
                NotifyOfPropertyChange(nameof(PercentualDeviationNonWaterHydratedMinMax));
                NotifyOfPropertyChange(nameof(VisualNonHydratedMinimum));
            }
        }

        private double? _VisualNonHydratedMaximum;
        public double? VisualNonHydratedMaximum
        {
            get { return _VisualNonHydratedMaximum; }
            set
            {
                if (_VisualNonHydratedMaximum == value)
                    return;

                _VisualNonHydratedMaximum = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationNonWaterHydratedMinMax));
                NotifyOfPropertyChange(nameof(PercentualDeviationNonWaterHydratedMinMax));
                NotifyOfPropertyChange(nameof(VisualNonHydratedMaximum));
            }
        }

        /// <summary>
        /// Computed on read like the non-water deviations; it stays null-driven by whatever
        /// CalculateDeviation returns for null inputs on rows outside that QUID rule.
        /// </summary>
        public double? AbsoluteDeviationNonWaterHydratedMinMax =>
            DeviationReportHelper.CalculateDeviation(
                NonWaterHydratedValue,
                VisualNonHydratedMinimum,
                VisualNonHydratedMaximum,
                false);

        /// <summary>
        /// Also relies on the helper's default fourth argument.
        /// </summary>
        public double? PercentualDeviationNonWaterHydratedMinMax =>
            DeviationReportHelper.CalculateDeviation(
                NonWaterHydratedValue,
                VisualNonHydratedMinimum,
                VisualNonHydratedMaximum);

        /// <summary>
        /// True only when isVisible is true and at least one of the three absolute min/max
        /// deviations exists. Example: a declaration row under the rehydrated-weight rule has a
        /// null stored AbsoluteDeviationMinMax but can still return true through the hydrated or
        /// non-water figure.
        /// </summary>
        public bool HasMinMaxDeviation(bool isVisible) =>
            isVisible
            && (AbsoluteDeviationMinMax != null
                || AbsoluteDeviationNonWaterHydratedMinMax != null
                || AbsoluteDeviationNonWaterMinMax != null);

        /// <summary>
        /// Needs both a stored deviation and at least one limit. Example:
        /// AbsoluteDeviationLowerUpper 0.5 with LowerLimit null and UpperLimit 10 returns true, but
        /// the same deviation with both limits null returns false.
        /// </summary>
        public bool HasLowerUpperLimitDeviation(bool isVisible) =>
            isVisible
            && (AbsoluteDeviationLowerUpper != null
                && (LowerLimit != null
                    || UpperLimit != null));

        /// <summary>
        /// Same rule as the lower/upper check, applied to the swing deviation and swing limits.
        /// </summary>
        public bool HasSwingMinMaxDeviation(bool isVisible) =>
            isVisible
            && (AbsoluteDeviationSwing != null
                && (SwingMaximum != null
                    || SwingMinimum != null));

        /// <summary>
        /// Counts a row as constrained if any of the plain, non-water or non-hydrated limits is
        /// present, matching the three sources checked by HasMinMaxDeviation.
        /// </summary>
        public bool HasMinMaxConstraint(bool isVisible) =>
            isVisible
            && (Minimum != null
                || Maximum != null
                || VisualNonWaterMinimum != null
                || VisualNonWaterMaximum != null
                || VisualNonHydratedMinimum != null
                || VisualNonHydratedMaximum != null);

        /// <summary>
        /// Checks only the limits, not the deviation, so it can be true where
        /// HasLowerUpperLimitDeviation is false.
        /// </summary>
        public bool HasLowerUpperLimitConstraint(bool isVisible) =>
            isVisible
            && (LowerLimit != null
                || UpperLimit != null);

        /// <summary>
        /// Checks only the swing limits; consolidated rows never set them, so this is false for
        /// them.
        /// </summary>
        public bool HasSwingMinMaxConstraint(bool isVisible) =>
            isVisible
            && (SwingMaximum != null
                || SwingMinimum != null);
         
        /// <summary>
        /// Returns the ancestors of this row, nearest first, by following ParentHierarchicalKey
        /// through rows; a root or a row not found in rows yields an empty list.
        /// </summary>
        public List<DeviationRecipeOverviewRow> FindAllParents(DeviationRecipeOverviewRowCollection rows )
        {
            List<DeviationRecipeOverviewRow> parentRows = new();
            // Starts from the first row in rows whose key equals this row's key, which may be a
            // different instance if keys repeat.
            DeviationRecipeOverviewRow currentNode= rows.FirstOrDefault(row => row.HierarchicalKey == this.HierarchicalKey);
            // Ends at a row with no parent key; declaration rows always carry one, so for them the
            // loop ends through the lookup below instead.
            while (currentNode != null && currentNode.ParentHierarchicalKey != null)
            {
                // A linear search per level, so the walk costs about one pass over rows for each
                // ancestor.
                var parentNode = rows.FirstOrDefault( row => row.HierarchicalKey == currentNode.ParentHierarchicalKey);
                // A parent key that matches no row ends the walk, returning the ancestors found so
                // far.
                if(parentNode == null)
                    break;      
                
                // Appending while moving upward puts the direct parent at index 0 and the root, if
                // found, last.
                parentRows.Add(parentNode);
                currentNode = parentNode;
            }

            return parentRows;
        }
    }
}
