// The members of the attribute form of the ration-project wrapper (the first commit's RationProject.cs), moved here
// unchanged: each competes with the member of the same name in RationProject.ScriptProperties.cs, which logs its property names itself
// and is the one the class builds with. The script class attributes build in RationProject.cs. Left out of the build
// (Bestmix.Domain.csproj).
using Norrorel.Framework.Dtos.Blobs.DefaultValueProperties;
using Norrorel.Framework.Scripting.Compiling;
using Norrorel.Framework.Scripting.Helpers;
using Bestmix.Domain.Scripting.Base.Objects;
using System.ComponentModel;

namespace Bestmix.Domain.Scripting.RationProjectEquation;

[NorrorelScriptClass(Extends = typeof(FormulaProject), ExtendsInitialization = true)]
[CompileWithDynamicStubs]
public sealed partial class RationProject : FormulaProject
{
    private DomainObjects.Formulas.RationProject Source => (DomainObjects.Formulas.RationProject)SourceObject!;

    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
    {
        // Guarded so that base and rations registration run only once per runtime.
        if (runtime.AddScriptObjectType(GetType(), null))
        {
            base.RegisterScriptObject(runtime);
            Rations.RegisterScriptObjectClass(runtime);
        }
    }

    #region Properties

    [NorrorelScriptProperty(Norrorel.Framework.Dtos.NorrorelValueType.Int32)]
    public int Template
    {
        [NorrorelScriptPropertyGetter]
        get => GetProperty(Source.ProjectTemplateId);

        [NorrorelScriptPropertySetter]
        set => SetProperty(x => Source.ProjectTemplateId = x, value, Source.ProjectTemplateId);
    }

    [NorrorelScriptPropertyAttribute(Norrorel.Framework.Dtos.NorrorelValueType.ObjectCollection)]
    public Rations Rations
    {
        [NorrorelScriptPropertyGetter]
        get => LazyGetProperty(ref _scriptRations, Source.ScriptRations);
    }

    #endregion
}
