/*
 * Wraps a script formula composition value as a script list object, so scripts can read formula
 * and ingredient codes, prices, amounts and related blob collections. Scalar properties read the
 * current Source value through GetProperty on each access. The four collection properties create a
 * script wrapper through LazyGetProperty and keep it in a field. RegisterScriptObjectClass adds
 * Material to the runtime, and registers the four wrapper classes only when that addition returns
 * true.
 */
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.Scripting.Base.Dtos
{
    public abstract class Material : NorrorelScriptListObject<ScriptFormulaCompositionValue>
    {
        #region Fields

        private Scripting.Common.Blobs.CoefficientValues? _scriptCoefficientValues;
        private Scripting.Common.Blobs.ParameterValues? _scriptParameterValues;
        private Scripting.Common.Blobs.OriginValues? _scriptOriginValues;
        private Scripting.Common.Dtos.Analysis? _scriptAnalysisValues;

        #endregion

        #region Public

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static void RegisterScriptObjectClass(Norrorel.Framework.Scripting.Helpers.NorrorelScriptRuntime runtime)
        {
            // The wrapper classes are registered only inside this branch, so their registration
            // depends on Material's.
            if (runtime.AddScriptObjectType(typeof(Material)))
            {
                Scripting.Common.Blobs.CoefficientValues.RegisterScriptObjectClass(runtime);
                Scripting.Common.Blobs.ParameterValues.RegisterScriptObjectClass(runtime);
                Scripting.Common.Blobs.OriginValues.RegisterScriptObjectClass(runtime);
                Scripting.Common.Dtos.Analysis.RegisterScriptObjectClass(runtime);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Source! requires a source to be attached before any property is read; the operator only
        /// silences the compiler warning and does not prevent a null dereference at run time.
        /// </summary>
        public bool Concentrate => GetProperty(Source!.Concentrate);

        public int IngredientCustomer => GetProperty(Source!.IngredientCustomer);

        public string IngredientCode => GetProperty(Source!.IngredientCode);

        public string IngredientDescription => GetProperty(Source!.IngredientDescription);

        public int? FormulaSite => GetProperty(Source!.FormulaSite);
        
        public int? FormulaCustomer => GetProperty(Source!.FormulaCustomer);

        public int? FormulaVersion => GetProperty(Source!.FormulaVersion);

        public string FormulaCode => GetProperty(Source!.FormulaCode);

        public string FormulaDescription => GetProperty(Source!.FormulaDescription);

        /// <summary>
        /// Reads SafePrice from the source, not a raw price member.
        /// </summary>
        public double? Price => GetProperty(Source!.SafePrice);

        public bool HasPrice => GetProperty(Source!.HasPrice);

        public double? OverlayPrice => GetProperty(Source!.OverlayPrice);

        public bool HasAmount => GetProperty(Source!.HasAmount);

        public double? Absolute => GetProperty(Source!.Absolute);

        public double? OnDryMatter => GetProperty(Source!.OnDM);
        
        public double? OnReferenceNutrient => GetProperty(Source!.OnRef);
        
        public double? Amount => GetProperty(Source!.Amount);

        public double? AmountDryMatter => GetProperty(Source!.AmountDM);

        public double? AmountReferenceNutrient => GetProperty(Source!.AmountRef);

        public Scripting.Common.Blobs.CoefficientValues Coefficients => LazyGetProperty(ref _scriptCoefficientValues, Source!.CoefficientValues);

        public Scripting.Common.Blobs.ParameterValues Parameters => LazyGetProperty(ref _scriptParameterValues, Source!.ParameterValues);
        
        public Scripting.Common.Blobs.OriginValues Origins => LazyGetProperty(ref _scriptOriginValues, Source!.OriginValues);

        public Scripting.Common.Dtos.Analysis Analysis => LazyGetProperty(ref _scriptAnalysisValues, Source!.Analysis);

        public double? Sequence => GetProperty(Source!.DisplaySequence);

        #endregion
    }
}
