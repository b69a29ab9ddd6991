using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.Scripting.Base.Dtos
{
    /// <summary>
    /// Script-facing wrapper over a formula composition value. Every member reads through Source,
    /// so it must be set before any property is touched.
    /// </summary>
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
            // Child types are registered only when this type was newly added, so a repeated call
            // does not register them a second time.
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

        public bool Concentrate => GetProperty(Source!.Concentrate, "Concentrate");

        public int IngredientCustomer => GetProperty(Source!.IngredientCustomer, "IngredientCustomer");

        public string IngredientCode => GetProperty(Source!.IngredientCode, "IngredientCode");

        public string IngredientDescription => GetProperty(Source!.IngredientDescription, "IngredientDescription");

        public int? FormulaSite => GetProperty(Source!.FormulaSite, "FormulaSite");
        
        public int? FormulaCustomer => GetProperty(Source!.FormulaCustomer, "FormulaCustomer");

        public int? FormulaVersion => GetProperty(Source!.FormulaVersion, "FormulaVersion");

        public string FormulaCode => GetProperty(Source!.FormulaCode, "FormulaCode");

        public string FormulaDescription => GetProperty(Source!.FormulaDescription, "FormulaDescription");

        /// <summary>
        /// Reads SafePrice rather than a raw price field, so scripts see the same price value the
        /// source exposes as safe.
        /// </summary>
        public double? Price => GetProperty(Source!.SafePrice, "Price");

        public bool HasPrice => GetProperty(Source!.HasPrice, "HasPrice");

        public double? OverlayPrice => GetProperty(Source!.OverlayPrice, "OverlayPrice");

        public bool HasAmount => GetProperty(Source!.HasAmount, "HasAmount");

        public double? Absolute => GetProperty(Source!.Absolute, "Absolute");

        public double? OnDryMatter => GetProperty(Source!.OnDM, "OnDryMatter");
        
        public double? OnReferenceNutrient => GetProperty(Source!.OnRef, "OnReferenceNutrient");
        
        public double? Amount => GetProperty(Source!.Amount, "Amount");

        public double? AmountDryMatter => GetProperty(Source!.AmountDM, "AmountDryMatter");

        public double? AmountReferenceNutrient => GetProperty(Source!.AmountRef, "AmountReferenceNutrient");

        /// <summary>
        /// The wrapper is created on first access and cached in the field, so scripts keep getting
        /// the same instance.
        /// </summary>
        public Scripting.Common.Blobs.CoefficientValues Coefficients => LazyGetProperty(ref _scriptCoefficientValues, "Coefficients", Source!.CoefficientValues);

        public Scripting.Common.Blobs.ParameterValues Parameters => LazyGetProperty(ref _scriptParameterValues, "Parameters", Source!.ParameterValues);
        
        public Scripting.Common.Blobs.OriginValues Origins => LazyGetProperty(ref _scriptOriginValues, "Origins", Source!.OriginValues);

        /// <summary>
        /// Same lazy caching as the other blob wrappers; the field stays null until a script first
        /// reads Analysis.
        /// </summary>
        public Scripting.Common.Dtos.Analysis Analysis => LazyGetProperty(ref _scriptAnalysisValues, "Analysis", Source!.Analysis);

        public double? Sequence => GetProperty(Source!.DisplaySequence, "Sequence");

        #endregion
    }
}
