/*
 * Two shared functions set a formula's composition state from an enum name in the argument; both
 * require the name. SetCompositionState stores the state through SetEnum and returns its response.
 * SetCompositionStateInc, meant for an included recipe, writes the resolved state's name directly
 * to CompositionStateIncName.
 */
namespace Bestmix.Business.SharedFunctionExecutors.HasSetCompositionState
{
	using global::Bestmix.Domain.NorrorelEnums;
	using global::Bestmix.Domain.DomainObjectInterfaces;
	using Norrorel.Framework.Attributes;
	using Norrorel.Framework.Core;
	using Norrorel.Framework.Exceptions;
	using System.Threading.Tasks;

	[ExecutesSharedFunction("SetCompositionState", false)]
	public class SetCompositionState : BestmixSharedFunctionExecutor<IHasSetCompositionState>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			this.RequireCondition(args.EnumName != null, "Recipe composition argument must be provided");

			var compositionState = BestmixFormulaCompositionState.GetByName(args.EnumName);

			// Awaits a completed task, so the method never actually waits.
			await Task.FromResult(true);

			return this.SetEnum(rt => rt.CompositionStateName, compositionState);
		}
	}

	[ExecutesSharedFunction("SetCompositionStateInc", false)]
	public class SetCompositionStateInc : BestmixSharedFunctionExecutor<IHasSetCompositionState>
	{
		/// <summary>
		/// Not async; it returns a ready-made task from OkTask.
		/// </summary>
		public override Task<FunctionResponse> Execute(FunctionArgument args)
		{
			this.RequireCondition(args.EnumName != null, "When used as included recipe argument must be provided");

			var compositionState = BestmixFormulaCompositionState.GetByName(args.EnumName);

			this.Entity.CompositionStateIncName = compositionState.Name;

			return FunctionResponse.OkTask();
		}
	}
}
