/*
 * Wraps a recipe-project recipe for scripts on the generic project formula over
 * ScriptRecipeProjectRecipeValue. It adds a read-write recipe type and lazily built analysis and
 * composition wrappers. The type lives on the source as its DomainSubTypeName string and is
 * converted by GetEnum and SetEnum. Accessor attributes mark the getters and the setter for the
 * script property metadata.
 */
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.Scripting.Base.Dtos;
using Bestmix.Domain.Scripting.Common.Enums;
using Norrorel.Framework.Dtos.Blobs.DefaultValueProperties;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RecipeProjectEquation;

[NorrorelScriptClass(Extends = typeof(FormulaProjectFormula<ScriptRecipeProjectRecipeValue>), ExtendsInitialization = true,
                  Deconstruction = typeof(RecipeProjectRecipeDeconstruction))]
[CompileWithDynamicStubs]
public sealed class Recipe : FormulaProjectFormula<ScriptRecipeProjectRecipeValue>
{
    /// <summary>
    /// These fields are only written through LazyGetProperty, and this class has no code that
    /// clears them.
    /// </summary>
    private AnalysisValues? _scriptAnalysisValue;
    private Composition? _scriptComposition;

    #region Properties

    /// <summary>
    /// Both attributes describe the type as a Subtype value with the DefaultValue.String default,
    /// and the second one also links it to the RecipeType enum.
    /// </summary>
    [NorrorelScriptProperty(Norrorel.Framework.Dtos.NorrorelValueType.Subtype, nameof(DefaultValue.String))]
    [NorrorelScriptEnumProperty(Norrorel.Framework.Dtos.NorrorelValueType.Subtype, nameof(DefaultValue.String), typeof(RecipeType))]
    public RecipeType? Type
    {
        [NorrorelScriptPropertyGetter]
        get => GetEnum<RecipeType>(Source.DomainSubTypeName);

        [NorrorelScriptPropertySetter]
        set => SetEnum(x => Source.DomainSubTypeName = x, value, Source.DomainSubTypeName);
    }

    [NorrorelScriptProperty(Norrorel.Framework.Dtos.NorrorelValueType.BlobObject)]
    public AnalysisValues Analysis
    {
        [NorrorelScriptPropertyGetter]
        get => LazyGetProperty(ref _scriptAnalysisValue, Source.Analysis);
    }

    [NorrorelScriptProperty(Norrorel.Framework.Dtos.NorrorelValueType.ObjectCollection)]
    public Composition Composition
    {
        [NorrorelScriptPropertyGetter]
        get => LazyGetProperty(ref _scriptComposition, Source.ScriptComposition);
    }

    #endregion
}
