/*
 * Wraps a ration-project ration for scripts by extending the generic project formula over
 * ScriptRationProjectRationValue, with a deconstruction type named in the class attribute.
 * Registration adds the Ration type. Only when that add succeeds does it also register the base
 * formula, the analysis values, the composition and the RationType enum. PartialRation is read
 * through LazyGetProperty, which receives a private field by reference.
 */
using Norrorel.Framework.Dtos.Blobs.DefaultValueProperties;
using Norrorel.Framework.Scripting.Compiling;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.Scripting.Base.Dtos;
using Bestmix.Domain.Scripting.Common.Enums;
using System.ComponentModel;

namespace Bestmix.Domain.Scripting.RationProjectEquation;

[NorrorelScriptClass(Extends = typeof(FormulaProjectFormula<ScriptRationProjectRationValue>), ExtendsInitialization = true,
                  Deconstruction = typeof(RationProjectRationDeconstruction))]
[CompileWithDynamicStubs]
public sealed partial class Ration : FormulaProjectFormula<ScriptRationProjectRationValue>
{
    /// <summary>
    /// This field is passed by reference to LazyGetProperty for PartialRation, and no other code in
    /// this class writes it.
    /// </summary>
    private Ration? _partialRation;

    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public static new void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
    {
        // The base formula, analysis, composition and enum registrations run only when
        // AddScriptObjectType returns true for Ration.
        if (runtime.AddScriptObjectType(typeof(Ration), null))
        {
            FormulaProjectFormula<ScriptRationProjectRationValue>.RegisterScriptObjectClass(runtime);
            AnalysisValues.RegisterScriptObjectClass(runtime);
            Composition.RegisterScriptObjectClass(runtime);

            runtime.AddScriptEnum(typeof(RationType));
        }
    }

    #region Properties

    [NorrorelScriptProperty(Norrorel.Framework.Dtos.NorrorelValueType.ObjectCollection)]
    public Ration? PartialRation
    {
        // The getter attribute marks this accessor for the script property metadata. Because there
        // is no setter, scripts cannot assign the partial ration.
        [NorrorelScriptPropertyGetter]
        get => LazyGetProperty(ref _partialRation, Source.PartialRation);
    }

    #endregion
}
