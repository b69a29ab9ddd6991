/*
 * Executes CNCPS against one Ration using the given NorrorelScriptRuntime; the method returns
 * nothing.
 */
using Norrorel.Framework.Scripting.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Scripting.RationEquation.CNCPS
{
	public interface ICNCPSExecutor
	{
		void Execute(NorrorelScriptRuntime runtime, Bestmix.Domain.DomainObjects.Formulas.Ration ration);
	}
}
