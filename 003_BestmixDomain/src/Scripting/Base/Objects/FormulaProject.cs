/*
 * Script wrapper for a formula project. Scripts get lazily built parameter and table-parameter
 * wrappers, plus customer and animal type, both writable, and a read-only batch weight.
 * Registration adds only the two nested wrapper types to the runtime.
 */
using Bestmix.Domain.Equations;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Scripting.Common.Blobs;
using Bestmix.Domain.Scripting.Common.Enums;
using Norrorel.Framework.Scripting.Wrappers;
using Norrorel.Framework.Scripting.Helpers;
using System.ComponentModel;

namespace Bestmix.Domain.Scripting.Base.Objects
{
    /// <inheritdoc cref="Bestmix.Domain.ListObjects.FormulaProject" />
    public abstract class FormulaProject : DomainObjectWithCodeDescFolder
    {
        /// <summary>
        /// Cache for Parameters, filled by LazyGetProperty on first read.
        /// </summary>
        private ParameterValues _scriptParameters;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaProject.ParameterValues" />
        public ParameterValues Parameters =>
            LazyGetProperty(ref _scriptParameters, nameof(Parameters), Source.ParameterValues);

        /// <summary>
        /// Uses the same Source.ParameterValues as Parameters but keeps its own cached wrapper.
        /// </summary>
        private TableParameters _scriptTableParameters;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaProject.TableParameterValues" />
        public TableParameters TableParameters =>
            LazyGetProperty(ref _scriptTableParameters, nameof(TableParameters), Source.ParameterValues);

        /// <inheritdoc cref="RegisterScriptObject" />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
        {
            //Register all script classes that are in properties for this object 
            ParameterValues.RegisterScriptObjectClass(runtime);
            // No enums are registered here, since no property on this wrapper exposes one.
            TableParameters.RegisterScriptObjectClass(runtime);

        }

        /// <summary>
        /// Casts to the project domain object on each read; a different type throws
        /// InvalidCastException.
        /// </summary>
        private Bestmix.Domain.DomainObjects.Formulas.FormulaProject Source => ((Bestmix.Domain.DomainObjects.Formulas.FormulaProject)SourceObject);

        //Properties
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaProject.CustomerId" />
        public int Customer
        {
            // Customer is a non-nullable int here, read from Source.CustomerId.
            get => GetProperty(Source.CustomerId, nameof(Customer));
            // Unlike on Formula, the customer can be changed by scripts; the lambda assigns
            // Source.CustomerId.
            set => SetProperty((x) => Source.CustomerId = x, value, Source.CustomerId, nameof(Customer));
        }

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaProject.AnimalTypeId" />
        public int? AnimalType
        {
            // Nullable animal type, read from Source.AnimalTypeId.
            get => GetProperty(Source.AnimalTypeId, nameof(AnimalType));
            // The lambda writes AnimalTypeId, with the old value and the name passed to
            // SetProperty.
            set => SetProperty((x) => Source.AnimalTypeId = x, value, Source.AnimalTypeId, nameof(AnimalType));
        }

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.FormulaProject.BatchWeight" />
        public double? BatchWeight => GetProperty(Source.VisualBatchWeight, nameof(BatchWeight));
    }
}
