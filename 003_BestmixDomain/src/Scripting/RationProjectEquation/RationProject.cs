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
}
