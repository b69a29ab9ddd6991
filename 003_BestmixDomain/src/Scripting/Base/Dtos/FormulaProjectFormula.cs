/*
 * Generic script wrapper for one formula row inside a formula project, usable with any
 * ScriptFormulaProjectFormulaValue subtype. Nested objects (parameter values and four
 * nutrient-constraint sets) are built lazily on first access and kept in private fields for later
 * reads. Scalar values come straight from Source through GetProperty. Template, reference
 * nutrient, model animal group and optimization status can also be written back. The two enums are
 * stored on Source as names and converted by GetEnum and SetEnum. The static registration method
 * has to run before scripts use these nested types and enums, because it is where they are added
 * to the runtime.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Equations;
using Bestmix.Domain.Scripting.Common.Blobs;
using Bestmix.Domain.Scripting.Common.Enums;
using Bestmix.Domain.Dtos.Projects;
using Norrorel.Framework.Scripting.Wrappers;
using System;
using Norrorel.Framework.Scripting.Helpers;
using System.ComponentModel;

namespace Bestmix.Domain.Scripting.Base.Dtos
{
    /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue" />
    public abstract class FormulaProjectFormula<T> : NorrorelScriptListObject<T> where T: ScriptFormulaProjectFormulaValue
    {
        /// <inheritdoc cref="RegisterScriptObject" />
        [EditorBrowsable(EditorBrowsableState.Never)]        
        public static new void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
        {
            // Each closed type such as FormulaProjectFormula<SomeValue> is a distinct typeof, so
            // this runs once per T. The nested registrations below happen only when
            // AddScriptObjectType returns true.
            if (runtime.AddScriptObjectType(typeof(FormulaProjectFormula<T>), null))
            {
                // Registers the type returned by Parameters so scripts can work with that object.
                ParameterValues.RegisterScriptObjectClass(runtime);
                // One registration covers all four constraint properties, since they share
                // NutrientConstraintsForSameType.
                NutrientConstraintsForSameType.RegisterScriptObjectClass(runtime);

                // Registers the enum behind the OptimizationStatus property.
                runtime.AddScriptEnum(typeof(OptimizationStatus));
                // Registers the enum behind the ModelAnimalGroup property.
                runtime.AddScriptEnum(typeof(ModelAnimalGroup));
            }
        }

        /// <summary>
        /// Cache for Parameters; LazyGetProperty receives it by ref so it can store the wrapper it
        /// builds from Source.ParameterValues.
        /// </summary>
        private ParameterValues _scriptParameters;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.Formula.ParameterValues" />
        public ParameterValues Parameters =>
            LazyGetProperty(ref _scriptParameters, nameof(Parameters), Source.ParameterValues);


        /// <summary>
        /// Each of the four constraint sets has its own cache field even though they share a type,
        /// so one wrapper never stands in for another.
        /// </summary>
        private NutrientConstraintsForSameType _scriptAnalysisConstraintsAbsolute;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.Formula.AnalysisConstraintsAbsolute" />
        public NutrientConstraintsForSameType AnalysisConstraintsAbsolute =>
            LazyGetProperty(ref _scriptAnalysisConstraintsAbsolute, nameof(AnalysisConstraintsAbsolute),
                Source.AnalysisConstraintsAbsolute);

        /// <summary>
        /// Cache for the on-product constraint wrapper, built from
        /// Source.AnalysisConstraintsOnProduct.
        /// </summary>
        private NutrientConstraintsForSameType _scriptAnalysisConstraintsOnProduct;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.Formula.AnalysisConstraintsOnProduct" />
        public NutrientConstraintsForSameType AnalysisConstraintsOnProduct =>
            LazyGetProperty(ref _scriptAnalysisConstraintsOnProduct, nameof(AnalysisConstraintsOnProduct),
                Source.AnalysisConstraintsOnProduct);

        /// <summary>
        /// Cache for the dry-matter constraint wrapper, built from
        /// Source.AnalysisConstraintsOnDryMatter.
        /// </summary>
        private NutrientConstraintsForSameType _scriptAnalysisConstraintsOnDryMatter;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.Formula.AnalysisConstraintsOnDryMatter" />
        public NutrientConstraintsForSameType AnalysisConstraintsOnDryMatter =>
            LazyGetProperty(ref _scriptAnalysisConstraintsOnDryMatter, nameof(AnalysisConstraintsOnDryMatter),
                Source.AnalysisConstraintsOnDryMatter);

        /// <summary>
        /// The script name AnalysisConstraintsOnReferenceNutrient is backed by the source member
        /// AnalysisConstraintsOnRef.
        /// </summary>
        private NutrientConstraintsForSameType _scriptAnalysisConstraintsOnReferenceNutrient;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.Formula.AnalysisConstraintsOnRef" />
        public NutrientConstraintsForSameType AnalysisConstraintsOnReferenceNutrient =>
            LazyGetProperty(ref _scriptAnalysisConstraintsOnReferenceNutrient, nameof(AnalysisConstraintsOnReferenceNutrient),
                Source.AnalysisConstraintsOnRef);



        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.Code" />
        public string Code => GetProperty(Source.Code, nameof(Code));

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.SiteId" />
        public int? Site => GetProperty(Source.SiteId, nameof(Site));

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.CustomerId" />
        public int? Customer => GetProperty(Source.CustomerId, nameof(Customer));

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.Version" />
        public int Version => GetProperty(Source.Version, nameof(Version));

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.ActiveVersion" />
        public bool ActiveVersion => GetProperty(Source.ActiveVersion, nameof(ActiveVersion));

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.AnimalTypeId" />
        public int? AnimalType
        {
            // Read-only here: there is no setter, so scripts cannot change the animal type of a
            // project formula.
            get => GetProperty(Source.AnimalTypeId, nameof(AnimalType));
        }

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.TemplateId" />
        public int? Template
        {
            // Scripts see Template while the source holds TemplateId.
            get => GetProperty(Source.TemplateId, nameof(Template));
            // The assignment to TemplateId happens only inside the lambda handed to SetProperty,
            // together with the current value and the name.
            set => SetProperty((x) => Source.TemplateId = x, value, Source.TemplateId, nameof(Template));
        }

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.VisualBatchWeight" />
        public double? BatchWeight => GetProperty(Source.VisualBatchWeight, nameof(BatchWeight));

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.ReferenceNutrientId" />
        public int? ReferenceNutrient
        {
            // ReferenceNutrient is backed by Source.ReferenceNutrientId.
            get => GetProperty(Source.ReferenceNutrientId, nameof(ReferenceNutrient));
            // Write-back goes through the lambda into ReferenceNutrientId, with the old value and
            // the script name passed to SetProperty.
            set => SetProperty((x) => Source.ReferenceNutrientId  = x, value, Source.ReferenceNutrientId, nameof(ReferenceNutrient));
        }

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.VisualReferenceNutrientValue" />
        public double? ReferenceNutrientValue => GetProperty(Source.VisualReferenceNutrientValue, nameof(ReferenceNutrientValue));

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.ModelAnimalGroupName" />
        public ModelAnimalGroup? ModelAnimalGroup
        {
            // The source stores the group as a name in ModelAnimalGroupName;
            // GetEnum<ModelAnimalGroup> turns it into the nullable enum scripts see.
            get => GetEnum<ModelAnimalGroup>(Source.ModelAnimalGroupName, nameof(ModelAnimalGroup));
            // SetEnum gets the enum from the script and hands the lambda the value to store in
            // ModelAnimalGroupName.
            set => SetEnum((x) => Source.ModelAnimalGroupName = x, value, Source.ModelAnimalGroupName, nameof(ModelAnimalGroup));
        }

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.Sequence" />
        public int? Sequence => GetProperty(Source.Sequence, nameof(Sequence));

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.OptimizationStatusName" />
        public OptimizationStatus? OptimizationStatus
        {
            // The status lives on Source as OptimizationStatusName and is converted to the
            // nullable enum on each read.
            get => GetEnum<OptimizationStatus>(Source.OptimizationStatusName, nameof(OptimizationStatus));
            // Writes pass through SetEnum, which supplies the value the lambda stores in
            // OptimizationStatusName.
            set => SetEnum((x) => Source.OptimizationStatusName = x, value, Source.OptimizationStatusName, nameof(OptimizationStatus));
        }

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.TotalPrice" />
        public double? Price => GetProperty(Source.TotalPrice, nameof(Price));

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.OverlayPrice" />
        public double? OverlayPrice => GetProperty(Source.OverlayPrice, nameof(OverlayPrice));

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.ProductionCost" />
        public double? ProductionCost => GetProperty(Source.ProductionCost, nameof(ProductionCost));

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.Margin" />
        public double? Margin => GetProperty(Source.Margin, nameof(Margin));

        /// <inheritdoc cref="Bestmix.Domain.Dtos.Projects.ScriptFormulaProjectFormulaValue.AddedCost" />
        public double? AddedCost => GetProperty(Source.AddedCost, nameof(AddedCost));

        
    }
}
