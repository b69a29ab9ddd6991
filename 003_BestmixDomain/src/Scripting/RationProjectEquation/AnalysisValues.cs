/*
 * Gives scripts one set of analysis values through four views: on dry matter, on reference
 * nutrient, on product and absolute. The constructor builds every view around this instance, and
 * the static method registers the type with a script runtime, passing PopulateIntellisense as the
 * editor completion callback.
 */
using Norrorel.Framework.Scripting.Helpers;
using Bestmix.Domain.Scripting.Base.Blobs;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RationProjectEquation;

[CompileWithDynamicStubs]
public sealed class AnalysisValues : Base.Blobs.AnalysisValues
{
    public AnalysisValues()
    {
        // Every view is given this instance as its parent. All four fields are assigned here, so
        // none is null once construction ends.
        OnDryMatter = new AnalysisValueSupplyOnDryMatter(this);
        OnReferenceNutrient = new AnalysisValueSupplyOnRefNutrient(this);
        OnProduct = new AnalysisValueSupplyOnProduct(this);
        Absolute = new AnalysisValueSupplyAbsolute(this);
    }


    [EditorBrowsable(EditorBrowsableState.Never)]
    public static new void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
    {
        // The bool that AddScriptObjectType returns is discarded here, so this registration has no
        // follow-up steps.
        runtime.AddScriptObjectType(typeof(AnalysisValues), PopulateIntellisense);
    }

    #region Properties

    public AnalysisValueSupplyOnDryMatter OnDryMatter;

    public AnalysisValueSupplyOnRefNutrient OnReferenceNutrient;

    public AnalysisValueSupplyOnProduct OnProduct;

    public AnalysisValueSupplyAbsolute Absolute;

    #endregion
}
