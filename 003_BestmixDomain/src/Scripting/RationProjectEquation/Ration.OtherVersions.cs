// Type, Analysis and Composition of the attribute form of the ration-project Ration wrapper (the first commit's
// Ration.cs), moved here unchanged: they compete with the members of the same names in Ration.ScriptProperties.cs, which log their
// property names themselves and are the ones the class builds with. What Ration.cs adds besides (the script class
// attributes, RegisterScriptObjectClass, PartialRation) builds in Ration.cs. Left out of the build (Bestmix.Domain.csproj).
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
    [NorrorelScriptProperty(Norrorel.Framework.Dtos.NorrorelValueType.Subtype, nameof(DefaultValue.String))]
    [NorrorelScriptEnumProperty(Norrorel.Framework.Dtos.NorrorelValueType.Subtype, nameof(DefaultValue.String), typeof(RationType))]
    public RationType? Type
    {
        [NorrorelScriptPropertyGetter]
        get => GetEnum<RationType>(Source.DomainSubTypeName);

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

}
