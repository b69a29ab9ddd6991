/*
 * Gives recipe-project scripts one set of analysis values through three views: on dry matter, on
 * reference nutrient and on product. Unlike the other analysis value types, there is no absolute
 * view. Registration passes PopulateIntellisense for completion.
 */
using Norrorel.Framework.Scripting.Helpers;
using Bestmix.Domain.Scripting.Base.Blobs;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RecipeProjectEquation;

[CompileWithDynamicStubs]
public sealed class AnalysisValues : Base.Blobs.AnalysisValues
{
    public AnalysisValues()
    {
        // Each of the three views gets this instance as its parent and is set before any script
        // can read it.
        OnDryMatter = new AnalysisValueSupplyOnDryMatter(this);
        OnReferenceNutrient = new AnalysisValueSupplyOnRefNutrient(this);
        OnProduct = new AnalysisValueSupplyOnProduct(this);
    }


    [EditorBrowsable(EditorBrowsableState.Never)]
    public static new void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
    {
        // The result of AddScriptObjectType is ignored, so nothing further is registered here.
        runtime.AddScriptObjectType(typeof(AnalysisValues), PopulateIntellisense);
    }

    #region Properties

    public AnalysisValueSupplyOnDryMatter OnDryMatter;

    public AnalysisValueSupplyOnRefNutrient OnReferenceNutrient;

    public AnalysisValueSupplyOnProduct OnProduct;

    #endregion
}
