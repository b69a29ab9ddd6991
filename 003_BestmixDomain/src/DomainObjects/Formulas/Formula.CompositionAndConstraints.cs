/*
 * Holds the composition, constraint, analysis, parameter, pricelist and weight state of a formula
 * as change-notifying properties. Every setter here compares the incoming value with its backing
 * field and returns early when they are equal. Otherwise it stores the value and raises change
 * notifications for itself and for any derived read-only properties that compute from that field,
 * so bound views of those derived values refresh too. Several derived values are recomputed on
 * every read rather than stored, such as the effective pricelist id and the effective parameter
 * values. MaterialsUsedByMaterialInfos merges the formula's own material constraints with those of
 * a concentrate sub-formula.
 */
using Bestmix.Domain.DomainConstants;
namespace Bestmix.Domain.DomainObjects.Formulas
{
    using Norrorel.Framework;
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.DomainObjects.Common;
    using Norrorel.Framework.DomainObjects.Domainkeys;
    using Norrorel.Framework.ListObjects;
    using Norrorel.Framework.Security;
    using Norrorel.Framework.Utilities;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.Dtos.Formulas;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.ListObjects;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public abstract partial class Formula : DomainObjectWithCodeDescFolder, IHasParameterValues
    {
        #region Public fields

        /// <summary>
        /// Resolved from AnimalTypeId through GetListObject on every read, and excluded from JSON,
        /// so only the id is carried when serialized.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_AnimalType")]
        [OverviewField(14d, new[] { "DescriptionOrNoDescription" })]
        [LookupEditField(13d, new[] { "DescriptionOrNoDescription" })]
        public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId, true);

        [DatabaseField, FieldToken("Field_Memo")]
        public string Memo
        {
            get { return _memo; }
            set
            {
                // string.Equals treats two nulls as equal and compares ordinally, so re-assigning
                // the same text or null raises no notification.
                if (string.Equals(_memo, value))
                {
                    return;
                }

                _memo = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Persisted pricelist of the formula; the setter also notifies IngredientPricelistId,
        /// IngredientPricelist and their report variants because those compute from this value
        /// through the override rules below.
        /// </summary>
        [DatabaseField, FieldToken("Field_Pricelist"), AlwaysAvailableField]
        public virtual int? FormulaIngredientPricelistId
        {
            get { return _formulaIngredientPricelistId; }
            set
            {
                if (Nullable.Equals(_formulaIngredientPricelistId, value))
                {
                    return;
                }

                _formulaIngredientPricelistId = value;
                NotifyOfPropertyChange(nameof(IngredientPricelistId));
                NotifyOfPropertyChange(nameof(IngredientPricelist));
                NotifyOfPropertyChange(nameof(ReportIngredientPricelistId));
                NotifyOfPropertyChange(nameof(ReportIngredientPricelist));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Resolution order: if the current permission set hides prices the result is null
        /// regardless of stored values; otherwise an override of 0 yields null, any other non-null
        /// override wins, and a null override falls back to FormulaIngredientPricelistId. Example
        /// with prices shown and the formula pricelist 7: override null gives 7, override 3 gives
        /// 3, override 0 gives null. PermissionSet.Current is read at call time and no notification
        /// is raised when it changes.
        /// </summary>
        [JsonIgnore]
        public int? IngredientPricelistId =>
            !PermissionSet.Current.ShowPrices ? null : IngredientPricelistIdOverride == 0
                ? null
                : IngredientPricelistIdOverride ?? FormulaIngredientPricelistId;


        /// <summary>
        /// Not persisted; per the getter above, null means use the formula pricelist and 0 means
        /// use none.
        /// </summary>
        public int? IngredientPricelistIdOverride
        {
            get { return _ingredientPricelistIdOverride; }
            set
            {
                if (Nullable.Equals(_ingredientPricelistIdOverride, value))
                {
                    return;
                }

                _ingredientPricelistIdOverride = value;
                NotifyOfPropertyChange(nameof(IngredientPricelistId));
                NotifyOfPropertyChange(nameof(IngredientPricelist));
                NotifyOfPropertyChange(nameof(ReportIngredientPricelistId));
                NotifyOfPropertyChange(nameof(ReportIngredientPricelist));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Raises only its own notification; nothing in this part reads it.
        /// </summary>
        public double? BatchWeightOverride
        {
            get { return _batchWeightOverride; }
            set
            {
                if (Nullable.Equals(_batchWeightOverride, value))
                {
                    return;
                }

                _batchWeightOverride = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Besides notifying, a real change of this value resets IngredientsCache to null;
        /// assigning an equal value leaves the cache untouched.
        /// </summary>
        public int? AnalysisSiteIdOverride
        {
            get { return _analysisSiteIdOverride; }
            set
            {
                if (Nullable.Equals(_analysisSiteIdOverride, value))
                {
                    return;
                }

                if (_analysisSiteIdOverride != value)
                {
                    _analysisSiteIdOverride = value;
                    NotifyOfPropertyChange();
                    // Cleared after the new value is stored and announced, so the cache is reset
                    // only on an actual change of site override.
                    this.IngredientsCache = null;
                }
            }
        }

        /// <summary>
        /// Follows IngredientPricelistId, so it also yields no pricelist object when prices are
        /// hidden or the override is 0.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Pricelist")] 
        public ListIngredientPricelist IngredientPricelist => GetListObject<ListIngredientPricelist>(IngredientPricelistId, true);

        #endregion Public fields

        #region Public properties for get/set

        /// <summary>
        /// Persisted parameter values; the setter notifies every view derived from them, including
        /// the report subsets and the explicit interface property.
        /// </summary>
        [DatabaseField, FieldToken("Field_InputResultParameters"), RefMapId(RefMappingIdentifier.formula_parameter_values)]
        public ParameterValueCollection FormulaParameterValues
        {
            get { return _formulaParameterValues; }
            set
            {
                if (Equals(_formulaParameterValues, value))
                {
                    return;
                }

                _formulaParameterValues = value;
                NotifyOfPropertyChange(nameof(ParameterValues));
                NotifyOfPropertyChange(nameof(TableParameters));
                // The explicit IHasParameterValues implementation is exposed under its fully
                // qualified name, so the notification must use that string; it has to match the
                // interface's namespace if that is renamed.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasParameterValues.ParameterValues");
                NotifyOfPropertyChange(nameof(ReportParameterValues));
                NotifyOfPropertyChange(nameof(ReportInputParameterValues));
                NotifyOfPropertyChange(nameof(ReportResultParameterValues));
                NotifyOfPropertyChange(nameof(ReportParameterOnTopValues));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// When UseDimensionParameters is true and FormulaDimension and its ParameterValues are
        /// non-null, the dimension's values are returned; in every other case, including a missing
        /// dimension, the formula's own values are used.
        /// </summary>
        [JsonIgnore]
        public ParameterValueCollection ParameterValues =>
            (UseDimensionParameters ? this.FormulaDimension?.ParameterValues : null) ?? FormulaParameterValues;

        /// <summary>
        /// Constant true, so the unit field is shown for formulas in every case.
        /// </summary>
        [JsonIgnore]
        public bool ShowParameterUnitField => true;
        /// <summary>
        /// Alias of ParameterValues, so it follows the same dimension fallback.
        /// </summary>
        [JsonIgnore]
        public ParameterValueCollection TableParameters => ParameterValues;

        /// <summary>
        /// Routes the interface member to the same dimension-aware value.
        /// </summary>
        [JsonIgnore]
        ParameterValueCollection IHasParameterValues.ParameterValues => ParameterValues;

        /// <summary>
        /// Fixed: formula analysis values are always expressed on product.
        /// </summary>
        [JsonIgnore]
        public BestmixAnalysisBase AnalysisBase => BestmixAnalysisBase.OnProduct;

        /// <summary>
        /// Persisted analysis values; the setter notifies Analysis and all reference-nutrient
        /// values computed from them, absolute, on product, on dry matter and on volume.
        /// </summary>
        [DatabaseField, RefMapId(RefMappingIdentifier.formula_analysis)]
        public AnalysisValueCollection FormulaAnalysis
        {
            get { return _formulaAnalysis; }
            set
            {
                // Static object.Equals is null-safe and uses the type's own equality; replacing
                // the collection with another instance raises notifications, but changing items
                // inside the current collection does not pass through this setter.
                if (Equals(_formulaAnalysis, value))
                {
                    return;
                }

                _formulaAnalysis = value;
                NotifyOfPropertyChange(nameof(Analysis));
                NotifyOfPropertyChange(nameof(ReferenceNutrientAnalysisValue));
                NotifyOfPropertyChange(nameof(ReferenceNutrientAbsoluteValue));
                NotifyOfPropertyChange(nameof(ReportReferenceNutrientAbsoluteValue));
                NotifyOfPropertyChange(nameof(ReferenceNutrientOnDryMatterValue));
                NotifyOfPropertyChange(nameof(ReportReferenceNutrientOnDryMatterValue));
                NotifyOfPropertyChange(nameof(ReferenceNutrientOnVolumeValue));
                NotifyOfPropertyChange(nameof(ReferenceNutrientOnProductValue));
                NotifyOfPropertyChange(nameof(ReportReferenceNutrientOnProductValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Besides itself, notifies Composition and AnalysisBaseValue, which depend on the stored
        /// composition.
        /// </summary>
        [DatabaseField, RefMapId(RefMappingIdentifier.formula_composition)]
        public CompositionValueCollection FormulaComposition
        {
            get { return _formulaComposition; }
            set
            {
                if (Equals(_formulaComposition, value))
                {
                    return;
                }

                _formulaComposition = value;
                NotifyOfPropertyChange(nameof(Composition));
                NotifyOfPropertyChange(nameof(AnalysisBaseValue));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Persisted material constraints; MaterialConstraints is notified as the derived view of
        /// this field.
        /// </summary>
        [DatabaseField, RefMapId(RefMappingIdentifier.formula_material_constraints)]
        public MaterialConstraintCollection FormulaMaterialConstraints
        {
            get { return _formulaMaterialConstraints; }
            set
            {
                if (Equals(_formulaMaterialConstraints, value))
                {
                    return;
                }

                _formulaMaterialConstraints = value;
                NotifyOfPropertyChange(nameof(MaterialConstraints));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Persisted main material constraints, with MainMaterialConstraints notified as the
        /// derived view.
        /// </summary>
        [DatabaseField, RefMapId(RefMappingIdentifier.formula_main_material_constraints)]
        public MainMaterialConstraintCollection FormulaMainMaterialConstraints
        {
            get { return _formulaMainMaterialConstraints; }
            set
            {
                if (Equals(_formulaMainMaterialConstraints, value))
                {
                    return;
                }

                _formulaMainMaterialConstraints = value;
                NotifyOfPropertyChange(nameof(MainMaterialConstraints));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Persisted nutrient constraints, with NutrientConstraints notified as the derived view.
        /// </summary>
        [DatabaseField, RefMapId(RefMappingIdentifier.formula_nutrient_constraints)]
        public NutrientConstraintCollection FormulaNutrientConstraints
        {
            get { return _formulaNutrientConstraints; }
            set
            {
                if (Equals(_formulaNutrientConstraints, value))
                {
                    return;
                }

                _formulaNutrientConstraints = value;
                NotifyOfPropertyChange(nameof(NutrientConstraints));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Persisted external material constraints, with ExternalMaterialConstraints notified as
        /// the derived view.
        /// </summary>
        [DatabaseField, RefMapId(RefMappingIdentifier.formula_external_material_constraints)]
        public ExternalMaterialConstraintCollection FormulaExternalMaterialConstraints
        {
            get { return _formulaExternalMaterialConstraints; }
            set
            {
                if (Equals(_formulaExternalMaterialConstraints, value))
                {
                    return;
                }

                _formulaExternalMaterialConstraints = value;
                NotifyOfPropertyChange(nameof(ExternalMaterialConstraints));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Persisted external material values, with ExternalMaterialValues notified as the derived
        /// view.
        /// </summary>
        [DatabaseField, RefMapId(RefMappingIdentifier.formula_external_material_values)]
        public ExternalMaterialValueCollection FormulaExternalMaterialValues
        {
            get { return _formulaExternalMaterialValues; }
            set
            {
                if (Equals(_formulaExternalMaterialValues, value))
                {
                    return;
                }

                _formulaExternalMaterialValues = value;
                NotifyOfPropertyChange(nameof(ExternalMaterialValues));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Persisted internal material constraints, with InternalMaterialConstraints notified as
        /// the derived view.
        /// </summary>
        [DatabaseField, RefMapId(RefMappingIdentifier.formula_internal_material_constraints)]
        public InternalMaterialConstraintCollection FormulaInternalMaterialConstraints
        {
            get { return _formulaInternalMaterialConstraints; }
            set
            {
                if (Equals(_formulaInternalMaterialConstraints, value))
                {
                    return;
                }

                _formulaInternalMaterialConstraints = value;
                NotifyOfPropertyChange(nameof(InternalMaterialConstraints));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Persisted material infos; MaterialInfos below reads this field directly.
        /// </summary>
        [DatabaseField, RefMapId(RefMappingIdentifier.formula_material_infos)]
        public MaterialInfoCollection FormulaMaterialInfos
        {
            get { return _formulaMaterialInfos; }
            set
            {
                if (Equals(_formulaMaterialInfos, value))
                {
                    return;
                }

                _formulaMaterialInfos = value;
                NotifyOfPropertyChange(nameof(MaterialInfos));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Direct alias, so it changes whenever FormulaMaterialInfos is replaced.
        /// </summary>
        [JsonIgnore]
        public MaterialInfoCollection MaterialInfos => FormulaMaterialInfos;


        /// <summary>
        /// Not persisted by attribute and raises only its own notification.
        /// </summary>
        public virtual MaterialScrapValueCollection MaterialScrapValues
        {
            get { return _materialScrapValues; }
            set
            {
                if (Equals(_materialScrapValues, value))
                {
                    return;
                }

                _materialScrapValues = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// A formula material is dropped only when it is a concentrate, alwaysAddConcentrate is
        /// false, FormulateAsConcentrate is true and ConcentrateRecipeId is null; the kept rows are
        /// ordered by Sequence. Where and OrderBy are deferred, so they read the flags and
        /// constraints when the result is enumerated.
        /// </summary>
        public IEnumerable<MaterialConstraint> MaterialsUsedByMaterialInfos(bool alwaysAddConcentrate)
        {
            var formMaterials =
                MaterialConstraints.Where(x => (!x.IsConcentrate || alwaysAddConcentrate) || !FormulateAsConcentrate || ConcentrateRecipeId != null).OrderBy(x => x.Sequence);
            // Concentrate materials come from the first included sub-formula flagged
            // IsConcentrate, only when formulating as concentrate and either no recipe id is set
            // or alwaysAddConcentrate is true; no such sub-formula gives an empty collection.
            // Example: FormulateAsConcentrate true, recipe id null, flag false swaps the formula's
            // concentrate rows for the sub-formula's materials; recipe id 5 with flag false keeps
            // all formula rows and adds nothing.
            var concMaterials = (FormulateAsConcentrate && (ConcentrateRecipeId == null || alwaysAddConcentrate)
                ? IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate)?.MaterialConstraints
                : null) ?? new MaterialConstraintCollection();
            // Sub-formula materials become new MaterialConstraint objects built from
            // MaterialTypedId and true, and are appended after the sorted formula materials
            // without being re-sorted.
            return formMaterials.Concat(concMaterials.Select(x => new MaterialConstraint(x.MaterialTypedId, true)));
        }


        /// <summary>
        /// Not persisted and excluded from JSON; the setter raises only its own notification.
        /// </summary>
        [JsonIgnore]
        public NutrientConstraintForSameTypeCollection AnalysisConstraintsAbsolute
        {
            get { return _analysisConstraintsAbsolute; }
            set
            {
                if (Equals(_analysisConstraintsAbsolute, value))
                {
                    return;
                }

                _analysisConstraintsAbsolute = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Not persisted and excluded from JSON; the setter raises only its own notification.
        /// </summary>
        [JsonIgnore]
        public NutrientConstraintForSameTypeCollection AnalysisConstraintsOnProduct
        {
            get { return _analysisConstraintsOnProduct; }
            set
            {
                if (Equals(_analysisConstraintsOnProduct, value))
                {
                    return;
                }

                _analysisConstraintsOnProduct = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Not persisted and excluded from JSON; the setter raises only its own notification.
        /// </summary>
        [JsonIgnore]
        public NutrientConstraintForSameTypeCollection AnalysisConstraintsOnDryMatter
        {
            get { return _analysisConstraintsOnDryMatter; }
            set
            {
                if (Equals(_analysisConstraintsOnDryMatter, value))
                {
                    return;
                }

                _analysisConstraintsOnDryMatter = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Not persisted and excluded from JSON; the setter raises only its own notification.
        /// </summary>
        [JsonIgnore]
        public NutrientConstraintForSameTypeCollection AnalysisConstraintsOnRef
        {
            get { return _analysisConstraintsOnRef; }
            set
            {
                if (Equals(_analysisConstraintsOnRef, value))
                {
                    return;
                }

                _analysisConstraintsOnRef = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Not persisted and excluded from JSON; the setter raises only its own notification.
        /// </summary>
        [JsonIgnore]
        public NutrientConstraintForSameTypeCollection AnalysisConstraintsInConcentrate
        {
            get { return _analysisConstraintsInConcentrate; }
            set
            {
                if (Equals(_analysisConstraintsInConcentrate, value))
                {
                    return;
                }

                _analysisConstraintsInConcentrate = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Delegate that supplies the script composition; replacing it notifies ScriptComposition,
        /// whose value comes from invoking it.
        /// </summary>
        [JsonIgnore]
        public Func<ScriptFormulaComposition> GetScriptComposition
        {
            get { return _getScriptComposition; }
            set
            {
                // Delegate equality compares target and method, so assigning a delegate to the
                // same method on the same target is ignored.
                if (Equals(_getScriptComposition, value))
                {
                    return;
                }

                _getScriptComposition = value;
                NotifyOfPropertyChange(nameof(ScriptComposition));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Invokes the delegate on every read without caching, and returns null when no delegate is
        /// set.
        /// </summary>
        [JsonIgnore]
        public ScriptFormulaComposition ScriptComposition => this.GetScriptComposition?.Invoke();

        /// <summary>
        /// Persisted consolidated constraints, with ConsolidatedMaterialConstraints notified as the
        /// derived view.
        /// </summary>
        [DatabaseField, RefMapId(RefMappingIdentifier.formula_consolidated_material_constraints)]
        public ConsolidatedMaterialConstraintCollection FormulaConsolidatedMaterialConstraints
        {
            get { return _formulaConsolidatedMaterialConstraints; }
            set
            {
                if (Equals(_formulaConsolidatedMaterialConstraints, value))
                {
                    return;
                }

                _formulaConsolidatedMaterialConstraints = value;
                NotifyOfPropertyChange(nameof(ConsolidatedMaterialConstraints));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Overlay set backing IngredientOverlays, which is notified on replacement.
        /// </summary>
        public virtual EntityIngredientOverlaysCollection FormulaIngredientOverlays
        {
            get { return _formulaIngredientOverlays; }
            set
            {
                if (Equals(_formulaIngredientOverlays, value))
                {
                    return;
                }

                _formulaIngredientOverlays = value;
                NotifyOfPropertyChange(nameof(IngredientOverlays));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Replacing the reference values notifies ReferenceValuesOnTop and the report totals for
        /// amount, batch and weight that read them.
        /// </summary>
        public virtual FormulaReferenceValuesOnTop FormulaReferenceValuesOnTop
        {
            get { return _formulaReferenceValuesOnTop; }
            set
            {
                if (Equals(_formulaReferenceValuesOnTop, value))
                {
                    return;
                }

                _formulaReferenceValuesOnTop = value;
                NotifyOfPropertyChange(nameof(ReferenceValuesOnTop));
                NotifyOfPropertyChange(nameof(ReportReferenceVisualTotalAmount));
                NotifyOfPropertyChange(nameof(ReportReferenceVisualTotalBatch));
                NotifyOfPropertyChange(nameof(ReportReferenceVisualTotalWeight));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Replacing the reference prices notifies both report price totals that depend on them.
        /// </summary>
        public virtual FormulaReferencePricesOnTop ReferencePricesOnTop
        {
            get { return _referencePricesOnTop; }
            set
            {
                if (Equals(_referencePricesOnTop, value))
                {
                    return;
                }

                _referencePricesOnTop = value;
                NotifyOfPropertyChange(nameof(ReportReferenceVisualTotalPriceOnProduct));
                NotifyOfPropertyChange(nameof(ReportReferenceVisualTotalPrice));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Not marked as a database field, unlike BatchWeight.
        /// </summary>
        [FieldToken("Field_ValueOnDryMatter")]
        public double? DryMatterValue
        {
            get { return _dryMatterValue; }
            set
            {
                if (Nullable.Equals(_dryMatterValue, value))
                {
                    return;
                }

                _dryMatterValue = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Persisted batch weight, marked always available.
        /// </summary>
        [DatabaseField, AlwaysAvailableField, FieldToken("Field_BatchWeight")]
        public double? BatchWeight
        {
            get { return _batchWeight; }
            set
            {
                if (Nullable.Equals(_batchWeight, value))
                {
                    return;
                }

                _batchWeight = value;
                NotifyOfPropertyChange();
            }
        }


        /// <summary>
        /// Shares the batch-weight field token but has separate, non-persisted storage, so it can
        /// differ from BatchWeight.
        /// </summary>
        [FieldToken("Field_BatchWeight")]
        public double? VisualBatchWeight
        {
            get { return _visualBatchWeight; }
            set
            {
                if (Nullable.Equals(_visualBatchWeight, value))
                {
                    return;
                }

                _visualBatchWeight = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Changing the total weight notifies HasAbsoluteComposition, PerBaseForAnalysisUnit and
        /// AnalysisBaseValue, which compute from it.
        /// </summary>
        public virtual double? TotalWeight
        {
            get { return _totalWeight; }
            set
            {
                if (Nullable.Equals(_totalWeight, value))
                {
                    return;
                }

                _totalWeight = value;
                NotifyOfPropertyChange(nameof(HasAbsoluteComposition));
                NotifyOfPropertyChange(nameof(PerBaseForAnalysisUnit));
                NotifyOfPropertyChange(nameof(AnalysisBaseValue));
                NotifyOfPropertyChange();
            }
        }

        #endregion Public properties for get/set
    }
}
