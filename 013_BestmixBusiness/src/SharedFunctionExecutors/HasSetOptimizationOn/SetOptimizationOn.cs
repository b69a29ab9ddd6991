/*
 * Sets a formula's optimization-on setting by resolving the argument's enum name and storing it
 * through SetEnum. No condition checks that a name was given.
 */
namespace Bestmix.Business.SharedFunctionExecutors.HasSetOptimizationOn
{
	using global::Bestmix.Domain.NorrorelEnums;
	using global::Bestmix.Domain.DomainObjectInterfaces;
	using Norrorel.Framework.Attributes;
	using Norrorel.Framework.Core;
	using System.Threading.Tasks;

	[ExecutesSharedFunction("SetOptimizationOn", false)]
	public class SetOptimizationOn : BestmixSharedFunctionExecutor<IHasSetOptimizationOn>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			var optimizationOn = BestmixFormulaOptimizationOn.GetByName(args.EnumName);

			// Awaits a completed task only.
			await Task.FromResult(true);

			return this.SetEnum(rt => rt.OptimizationOnName, optimizationOn);
		}
	}
}
