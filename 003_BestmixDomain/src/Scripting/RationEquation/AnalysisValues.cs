/*
 * Gives scripts one analysis-values object with five view objects: on dry matter, on reference
 * nutrient, on product, absolute and in concentrate. Registering the type reuses the base class's
 * intellisense population.
 */
using Norrorel.Framework.Scripting.Helpers;
using Bestmix.Domain.Scripting.Base.Blobs;
using System.ComponentModel;
using Norrorel.Framework.Demystification;

namespace Bestmix.Domain.Scripting.RationEquation
{
    [Demystify]
    public sealed class AnalysisValues : Base.Blobs.AnalysisValues
    {
        public AnalysisValueOnDryMatter OnDryMatter;
        public AnalysisValueOnRefNutrient OnReferenceNutrient;
        public AnalysisValueOnProduct OnProduct;
        public AnalysisValueAbsolute Absolute;
        public AnalysisValueInConcentrate InConcentrate;

        public AnalysisValues()
        {

            // Every view is handed this same instance as its owner, so all five fields are set
            // once construction ends.
            OnDryMatter = new AnalysisValueOnDryMatter(this);
            OnReferenceNutrient = new AnalysisValueOnRefNutrient(this);
            OnProduct = new AnalysisValueOnProduct(this);
            Absolute = new AnalysisValueAbsolute(this);
            InConcentrate = new AnalysisValueInConcentrate(this);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
        {
            runtime.AddScriptObjectType(typeof(AnalysisValues), Base.Blobs.AnalysisValues.PopulateIntellisense);
        }
    }
}
