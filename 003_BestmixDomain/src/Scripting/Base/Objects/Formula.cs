/*
 * Script wrapper for a stored formula, built on the code and folder wrapper. Nested objects
 * (parameter values, table parameters and four nutrient-constraint sets) are created lazily into
 * private cache fields. ResetState clears all of these fields so the next read rebuilds each
 * wrapper from Source. RegisterScriptObject adds the nested classes and the two enums to the
 * runtime. Most scalar values are read-only through GetProperty; reference nutrient and
 * optimization status are also writable. Site, Customer and AnimalType are non-nullable ints here,
 * unlike the nullable ones on the project formula row.
 */
using Bestmix.Domain.Equations;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Scripting.Common.Blobs;
using Bestmix.Domain.Scripting.Common.Enums;
using Norrorel.Framework.Scripting.Wrappers;
using System;
using Norrorel.Framework.Scripting.Helpers;
using System.ComponentModel;

namespace Bestmix.Domain.Scripting.Base.Objects
{
    /// <inheritdoc cref="Bestmix.Domain.ListObjects.Formula" />
    public abstract class Formula : DomainObjectWithCodeDescFolder
    {
        /// <summary>
        /// Cache for Parameters; cleared by ResetState.
        /// </summary>
        private ParameterValues _scriptParameters;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.Formula.ParameterValues" />
        public ParameterValues Parameters =>
            LazyGetProperty(ref _scriptParameters, nameof(Parameters), Source.ParameterValues);

        /// <summary>
        /// Built from the same Source.ParameterValues as Parameters, so scripts get two different
        /// wrappers over one parameter source, each cached separately.
        /// </summary>
        private TableParameters _scriptTableParameters;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.Formula.TableParameterValues" />
        public TableParameters TableParameters =>
            LazyGetProperty(ref _scriptTableParameters, nameof(TableParameters), Source.ParameterValues);

        /// <summary>
        /// Cache for the absolute constraint wrapper, filled from
        /// Source.AnalysisConstraintsAbsolute.
        /// </summary>
        private NutrientConstraintsForSameType _scriptAnalysisAbsolute;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.Formula.AnalysisConstraintsAbsolute" />
        public NutrientConstraintsForSameType AnalysisConstraintsAbsolute =>
            LazyGetProperty(ref _scriptAnalysisAbsolute, nameof(AnalysisConstraintsAbsolute),
                Source.AnalysisConstraintsAbsolute);

        /// <summary>
        /// Cache for the on-product constraint wrapper.
        /// </summary>
        private NutrientConstraintsForSameType _scriptAnalysisOnProduct;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.Formula.AnalysisConstraintsOnProduct" />
        public NutrientConstraintsForSameType AnalysisConstraintsOnProduct =>
            LazyGetProperty(ref _scriptAnalysisOnProduct, nameof(AnalysisConstraintsOnProduct),
                Source.AnalysisConstraintsOnProduct);

        /// <summary>
        /// Cache for the dry-matter constraint wrapper.
        /// </summary>
        private NutrientConstraintsForSameType _scriptAnalysisOnDryMatter;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.Formula.AnalysisConstraintsOnDryMatter" />
        public NutrientConstraintsForSameType AnalysisConstraintsOnDryMatter =>
            LazyGetProperty(ref _scriptAnalysisOnDryMatter, nameof(AnalysisConstraintsOnDryMatter),
                Source.AnalysisConstraintsOnDryMatter);

        /// <summary>
        /// Cache for the reference-nutrient constraint wrapper; the source member is named
        /// AnalysisConstraintsOnRef.
        /// </summary>
        private NutrientConstraintsForSameType _scriptAnalysisOnReferenceNutrient;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.Formula.AnalysisConstraintsOnRef" />
        public NutrientConstraintsForSameType AnalysisConstraintsOnReferenceNutrient =>
            LazyGetProperty(ref _scriptAnalysisOnReferenceNutrient, nameof(AnalysisConstraintsOnReferenceNutrient),
                Source.AnalysisConstraintsOnRef);

        /// <inheritdoc cref="RegisterScriptObject" />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
        {
            // Registers the one type shared by all four constraint properties.
            NutrientConstraintsForSameType.RegisterScriptObjectClass(runtime);
            // Registers the type behind Parameters.
            ParameterValues.RegisterScriptObjectClass(runtime);
            // Registers TableParameters, which attaches its intellisense callback for table and
            // parameter codes.
            TableParameters.RegisterScriptObjectClass(runtime);

            // Registers the enum behind OptimizationStatus.
            runtime.AddScriptEnum(typeof(OptimizationStatus));
            // Registers the enum behind ModelAnimalGroup; the property is read-only here, but
            // scripts still need the enum type.
            runtime.AddScriptEnum(typeof(ModelAnimalGroup));
        }

        /// <summary>
        /// The cast runs on every property read, so a SourceObject that is not a Formulas.Formula
        /// throws InvalidCastException.
        /// </summary>
        private Bestmix.Domain.DomainObjects.Formulas.Formula Source => ((Bestmix.Domain.DomainObjects.Formulas.Formula)SourceObject);

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.SiteId" />
        public int Site => GetProperty(Source.SiteId, nameof(Site));

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.CustomerId" />
        public int Customer => GetProperty(Source.CustomerId, nameof(Customer));

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.Version" />
        public int Version => GetProperty(Source.Version, nameof(Version));

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.ActiveVersion" />
        public bool ActiveVersion => GetProperty(Source.ActiveVersion, nameof(ActiveVersion));

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.AnimalTypeId" />
        public int AnimalType => GetProperty(Source.AnimalTypeId, nameof(AnimalType));

        /// <inheritdoc cref="ResetState" />
        protected virtual void ResetState()
        {
            // Nulling a cache makes the next read reach LazyGetProperty with an empty field again.
            // A field left out here would keep handing out its old wrapper.
            _scriptParameters = null;
            // Clears the table-parameter wrapper along with the one from the same ParameterValues
            // source above.
            _scriptTableParameters = null;
            // Clears the absolute constraint wrapper.
            _scriptAnalysisAbsolute = null;
            // Clears the on-product constraint wrapper.
            _scriptAnalysisOnProduct = null;
            // Clears the dry-matter constraint wrapper.
            _scriptAnalysisOnDryMatter = null;
            // Last of the six caches; RecipeBase clears its own two caches after calling this.
            _scriptAnalysisOnReferenceNutrient = null;
        }

        #region "Properties"
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.BatchWeight" />
        public double? BatchWeight => GetProperty(Source.VisualBatchWeight, nameof(BatchWeight));

        #region "Pre-Calculated Values"
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.ReferenceNutrientId" />
        public int? ReferenceNutrient
        {
            // ReferenceNutrient is backed by Source.ReferenceNutrientId.
            get => GetProperty(Source.ReferenceNutrientId, nameof(ReferenceNutrient));
            // The source is changed only inside the lambda, with the current value and the name
            // passed to SetProperty.
            set => SetProperty((x) => Source.ReferenceNutrientId = x, value, Source.ReferenceNutrientId, nameof(ReferenceNutrient));
        }

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.VisualReferenceNutrientValue" />
        public double? ReferenceNutrientValue => GetProperty(Source.VisualReferenceNutrientValue, nameof(ReferenceNutrientValue));

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.OptimizationStatusName" />
        public OptimizationStatus? OptimizationStatus
        {
            // Converts the stored OptimizationStatusName into the nullable enum.
            get => GetEnum<OptimizationStatus>(Source.OptimizationStatusName, nameof(OptimizationStatus));
            // SetEnum supplies the value the lambda stores in OptimizationStatusName.
            set => SetEnum((x) => Source.OptimizationStatusName = x, value, Source.OptimizationStatusName, nameof(OptimizationStatus));
        }

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.TotalPriceEq" />
        public double? Price => GetProperty(Source.TotalPriceEq, nameof(Price));

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.VisualTotalPricePerReferenceNutrientEq" />
        public double? PricePerRefNutr => GetProperty(Source.VisualTotalPricePerReferenceNutrientEq, nameof(PricePerRefNutr));

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.TotalPriceOnProductEq" />
        public double? PriceOnProduct => GetProperty(Source.TotalPriceOnProductEq, nameof(PriceOnProduct));

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.ModelAnimalGroupName" />
        public ModelAnimalGroup? ModelAnimalGroup => GetEnum<ModelAnimalGroup>(Source.ModelAnimalGroupName, nameof(ModelAnimalGroup));

        #endregion

        #region "Overlay Pre-Calculated Values"

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.VisualOverlayPriceEq" />
        public double? OverlayPrice => GetProperty(Source.VisualOverlayPriceEq, nameof(OverlayPrice));


        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.VisualProductionCostEq" />
        public double? ProductionCost => GetProperty(Source.VisualProductionCostEq, nameof(ProductionCost));

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.VisualMarginEq" />
        public double? Margin => GetProperty(Source.VisualMarginEq, nameof(Margin));

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaBase.VisualAddedCostEq" />
        public double? AddedCost => GetProperty(Source.VisualAddedCostEq, nameof(AddedCost));
        #endregion
        #endregion
    }
}
