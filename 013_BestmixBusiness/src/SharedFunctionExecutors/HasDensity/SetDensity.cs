/*
 * Two shared functions for entities with a density, both working through DensityHelper: SetDensity
 * hands the double argument, which may be null, to the helper's SetDensity, and VisualizeDensity
 * calls the helper's VisualizeDensity on the entity.
 */
namespace Bestmix.Business.SharedFunctionExecutors.HasDensity;

using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjectInterfaces;
using System.Threading.Tasks;

[ExecutesSharedFunction("SetDensity", false)]
public class SetDensity : BestmixSharedFunctionExecutor<IHasDensity>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // A null argument is passed on to the helper unchanged.
        double? visualDensity = args.Double;

        DensityHelper helper = new DensityHelper(this.BusinessServices);
        await helper.SetDensity(this.Entity, visualDensity);

        return FunctionResponse.Ok();
    }
}

[ExecutesSharedFunction("VisualizeDensity", false)]
public class VisualizeDensity : BestmixSharedFunctionExecutor<IHasDensity>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        DensityHelper helper = new DensityHelper(this.BusinessServices);

        await helper.VisualizeDensity(this.Entity);

        return FunctionResponse.Ok();
    }
}
