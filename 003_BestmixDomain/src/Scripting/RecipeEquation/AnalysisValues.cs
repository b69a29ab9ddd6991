/*
 * Gives recipe scripts one set of analysis values through four views: on dry matter, on reference
 * nutrient, on product and absolute. The constructor builds the views around this instance, and
 * the static method registers the type with PopulateIntellisense for editor completion.
 */
using Norrorel.Framework.Scripting.Helpers;
using Bestmix.Domain.Scripting.Base.Blobs;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RecipeEquation;

[CompileWithDynamicStubs]
public sealed class AnalysisValues : Base.Blobs.AnalysisValues
{
    public AnalysisValues()
    {
        // Each view gets this instance as its parent. Because all four are set here, scripts never
        // see a null view field after construction.
        OnDryMatter = new AnalysisValueOnDryMatter(this);
        OnReferenceNutrient = new AnalysisValueOnRefNutrient(this);
        OnProduct = new AnalysisValueOnProduct(this);
        Absolute = new AnalysisValueAbsolute(this);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static new void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
    {
        // The result of AddScriptObjectType is ignored, so no further types are registered from
        // here.
        runtime.AddScriptObjectType(typeof(AnalysisValues), PopulateIntellisense);
    }

    #region Properties

    public AnalysisValueOnDryMatter OnDryMatter;

    public AnalysisValueOnRefNutrient OnReferenceNutrient;

    public AnalysisValueOnProduct OnProduct;

    public AnalysisValueAbsolute Absolute;

    #endregion
}
