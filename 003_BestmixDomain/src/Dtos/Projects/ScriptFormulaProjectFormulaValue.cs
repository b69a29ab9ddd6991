/*
 * Formula value exposed to scripts, whose status, prices, composition, parameters, analysis and
 * constraints load lazily from a working copy. Most data getters first call
 * SetDataFromWorkingCopyIfNeeded. While no composition factory is stored, it invokes
 * GetDataFromWorkingCopy and copies the formula's visual prices and status, the factory,
 * parameters, analysis and four constraint views. Storing the factory marks the load as done, so
 * GetDataFromWorkingCopy must be assigned before the first read for working-copy values to appear.
 * The composition itself is built only when ScriptComposition is first read, and it is then
 * cached.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Exceptions;
using Newtonsoft.Json;
using ScriptFormulaComposition = Bestmix.Domain.Dtos.Formulas.ScriptFormulaComposition;

namespace Bestmix.Domain.Dtos.Projects
{
    public abstract class ScriptFormulaProjectFormulaValue : IMetaModelObject, IScriptFormulaProjectFormulaValue
    {
        /// <summary>
        /// Once the working-copy load runs, it overwrites these backing fields, so a value set
        /// through a public setter before the first load does not survive it.
        /// </summary>
        private string _optimizationStatusName;
        private double? _totalPrice;
        private double? _overlayPrice;
        private double? _productionCost;
        private double? _margin;
        private double? _addedCost;
        private double? _addedCostConcentrate;
        /// <summary>
        /// Composition factory taken from the working copy. When it is non-null, the working-copy
        /// load has already happened.
        /// </summary>
        private Func<ScriptFormulaProjectFormulaValue, ScriptFormulaComposition> _getScriptComposition;
        /// <summary>
        /// Cached composition; it stays null until ScriptComposition is read with a factory
        /// available.
        /// </summary>
        private ScriptFormulaComposition _scriptComposition;
        private ParameterValueCollection _parameterValues;
        private AnalysisValueCollection _analysis;
        private NutrientConstraintForSameTypeCollection _analysisConstraintsAbsolute;
        private NutrientConstraintForSameTypeCollection _analysisConstraintsOnProduct;
        private NutrientConstraintForSameTypeCollection _analysisConstraintsOnDryMatter;
        private NutrientConstraintForSameTypeCollection _analysisConstraintsOnRef;

        /// <summary>
        /// Each subclass supplies its own storage for the subtype name.
        /// </summary>
        public abstract string DomainSubTypeName { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Excluded from JSON, so the code is not carried through serialisation.
        /// </summary>
        [JsonIgnore]
        public string Code { get; set; }

        public int? SiteId { get; set; }
        public int? CustomerId { get; set; }
        public int Version { get; set; }
        public bool ActiveVersion { get; set; }
        public int? AnimalTypeId { get; set; }
        public int? TemplateId { get; set; }
        public double? VisualBatchWeight { get; set; }
        public double? TotalWeight { get; set; }
        public double? VisualTotalWeight { get; set; }
        public int? ReferenceNutrientId { get; set; }
        public double? VisualReferenceNutrientValue { get; set; }

        [EnumNameField("ModelAnimalGroup")]
        public string ModelAnimalGroupName { get; set; }

        /// <summary>
        /// Looked up from ModelAnimalGroupName on every read and not serialised, because the name
        /// property carries the value.
        /// </summary>
        [JsonIgnore]
        public BestmixModelAnimalGroup ModelAnimalGroup => BestmixModelAnimalGroup.GetByName(ModelAnimalGroupName);
        public int? Sequence { get; set; }

        [EnumNameField("OptimizationStatus")]
        public string OptimizationStatusName
        {
            get
            {
                // Reading the status can trigger the working-copy load, which replaces the stored
                // name with the formula's.
                SetDataFromWorkingCopyIfNeeded();
                return _optimizationStatusName;
            }
            set { _optimizationStatusName = value; }
        }

        [JsonIgnore]
        public BestmixFormulaOptimizationStatus OptimizationStatus
        {
            get => BestmixFormulaOptimizationStatus.GetByName(OptimizationStatusName);
            // Writing through OptimizationStatusName keeps the enum and its stored name in step.
            private set => OptimizationStatusName = value.Name;
        }

        [JsonIgnore]
        public double? TotalPrice
        {
            get
            {
                SetDataFromWorkingCopyIfNeeded();
                return _totalPrice;
            }
            // The price and cost setters are private and these properties are not serialised, so
            // only the working-copy load assigns them.
            private set { _totalPrice = value; }
        }

        [JsonIgnore]
        public double? OverlayPrice
        {
            get
            {
                SetDataFromWorkingCopyIfNeeded();
                return _overlayPrice;
            }
            private set { _overlayPrice = value; }
        }

        [JsonIgnore]
        public double? ProductionCost
        {
            get
            {
                SetDataFromWorkingCopyIfNeeded();
                return _productionCost;
            }
            private set { _productionCost = value; }
        }

        [JsonIgnore]
        public double? Margin
        {
            get
            {
                SetDataFromWorkingCopyIfNeeded();
                return _margin;
            }
            private set { _margin = value; }
        }

        [JsonIgnore]
        public double? AddedCost
        {
            get
            {
                SetDataFromWorkingCopyIfNeeded();
                return _addedCost;
            }
            private set { _addedCost = value; }
        }

        [JsonIgnore]
        public double? AddedCostConcentrate
        {
            get
            {
                SetDataFromWorkingCopyIfNeeded();
                return _addedCostConcentrate;
            }
            private set { _addedCostConcentrate = value; }
        }

        [JsonIgnore]
        public ScriptFormulaComposition ScriptComposition
        {
            get
            {
                SetDataFromWorkingCopyIfNeeded();
                // The factory runs on the first read after loading and its result is cached. While
                // the factory or its result is null, this property returns null and a later read
                // tries again.
                if (_scriptComposition == null)
                {
                    _scriptComposition = _getScriptComposition?.Invoke(this);
                }

                return _scriptComposition;
            }
            private set { _scriptComposition = value; }
        }

        /// <summary>
        /// Unlike the prices, parameters and analysis have public setters and are serialised, but
        /// the working-copy load still overwrites them.
        /// </summary>
        public ParameterValueCollection ParameterValues
        {
            get
            {
                SetDataFromWorkingCopyIfNeeded();
                return _parameterValues;
            }
            set { _parameterValues = value; }
        }

        public AnalysisValueCollection Analysis
        {
            get
            {
                SetDataFromWorkingCopyIfNeeded();
                return _analysis;
            }
            set { _analysis = value; }
        }

        /// <summary>
        /// None of the four constraint views is serialised; all come from one constraint collection
        /// split by nutrient value type.
        /// </summary>
        [JsonIgnore]
        public NutrientConstraintForSameTypeCollection AnalysisConstraintsAbsolute
        {
            get
            {
                SetDataFromWorkingCopyIfNeeded();
                return _analysisConstraintsAbsolute;
            }
            set { _analysisConstraintsAbsolute = value; }
        }

        [JsonIgnore]
        public NutrientConstraintForSameTypeCollection AnalysisConstraintsOnProduct
        {
            get
            {
                SetDataFromWorkingCopyIfNeeded();
                return _analysisConstraintsOnProduct;
            }
            set { _analysisConstraintsOnProduct = value; }
        }

        [JsonIgnore]
        public NutrientConstraintForSameTypeCollection AnalysisConstraintsOnDryMatter
        {
            get
            {
                SetDataFromWorkingCopyIfNeeded();
                return _analysisConstraintsOnDryMatter;
            }
            set { _analysisConstraintsOnDryMatter = value; }
        }

        [JsonIgnore]
        public NutrientConstraintForSameTypeCollection AnalysisConstraintsOnRef
        {
            get
            {
                SetDataFromWorkingCopyIfNeeded();
                return _analysisConstraintsOnRef;
            }
            set { _analysisConstraintsOnRef = value; }
        }

        private void SetDataFromWorkingCopyIfNeeded()
        {
            // The stored factory serves as the loaded flag; once it is set, reads skip the
            // provider call.
            if (_getScriptComposition == null)
            {
                // The provider may be unset or may return null. Either way nothing changes, and
                // the next getter call tries again.
                var workingCopyData = GetDataFromWorkingCopy?.Invoke(this);
                if (workingCopyData != null)
                {
                    var formula = workingCopyData.Item1;
                    // Assignments go through this instance's setters, which write fields directly
                    // and do not re-enter the lazy getters.
                    OptimizationStatusName = formula.OptimizationStatusName;
                    TotalPrice = formula.VisualTotalPrice;
                    AddedCost = formula.VisualAddedCost;
                    AddedCostConcentrate = formula.VisualAddedCostConcentrate;
                    ProductionCost = formula.VisualProductionCost;
                    Margin = formula.VisualMargin;
                    OverlayPrice = formula.VisualOverlayPrice;
                    // Assigning the factory ends loading. If Item2 is null, the whole copy runs
                    // again on the next read.
                    _getScriptComposition = workingCopyData.Item2;
                    ParameterValues = workingCopyData.Item3;
                    Analysis = workingCopyData.Item4;
                    // The constraint collection is split into four views, one each for Absolute,
                    // OnProduct, OnDM and OnRef values.
                    var analysisConstraint = workingCopyData.Item5;
                    AnalysisConstraintsAbsolute = analysisConstraint.GetAllConstraintsForType(BestmixFormulaNutrientValueType.Absolute);
                    AnalysisConstraintsOnProduct = analysisConstraint.GetAllConstraintsForType(BestmixFormulaNutrientValueType.OnProduct);
                    AnalysisConstraintsOnDryMatter = analysisConstraint.GetAllConstraintsForType(BestmixFormulaNutrientValueType.OnDM);
                    AnalysisConstraintsOnRef = analysisConstraint.GetAllConstraintsForType(BestmixFormulaNutrientValueType.OnRef);
                }
            }
        }

        /// <summary>
        /// Provider of working-copy data as a five-part tuple: formula, composition factory,
        /// parameter values, analysis values and all nutrient constraints. It is not serialised.
        /// </summary>
        [JsonIgnore]
        public Func<ScriptFormulaProjectFormulaValue, Tuple<DomainObjects.Formulas.Formula, Func<ScriptFormulaProjectFormulaValue, ScriptFormulaComposition>, ParameterValueCollection, AnalysisValueCollection, NutrientConstraintCollection>> GetDataFromWorkingCopy { get; set; }
    }
}
