/*
 * Validates an entity through the backend validator facade, calling the generic validator with the
 * entity's runtime type, and writes the elapsed time to debug output.
 */
using System.Diagnostics;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common;

[ExecutesFunction("Validate")]
public class Validate : FunctionExecutor<IDomainObject>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Stopwatch timer = Stopwatch.StartNew();
        // A missing boolean means a non-batch validation.
        bool isBatch = args.Bool ?? false;

        try
        {
            // The concrete type is only known at runtime, so GenericValidate is invoked by
            // reflection with Entity.GetType(); the returned Task is cast and awaited so its
            // exceptions propagate from here.
            await (Task)this.InvokeGenericMethod(nameof(GenericValidate), new[] { Entity.GetType() }, new object[] { isBatch });

            return FunctionResponse.Ok();
        }
        finally
        {
            // Timing is logged whether validation succeeded or threw.
            timer.Stop();

            Debug.WriteLine($"[VALIDATE][VALIDATE][{((IMapsToDomainType)Entity).GetMappedDomainType().Name}] {timer.ElapsedMilliseconds} ms");
        }
    }


    /// <summary>
    /// Found through nameof in Execute, so renaming it must go with that call.
    /// </summary>
    public Task GenericValidate<TDomainObject>(bool isBatch)
        where TDomainObject : class, IDomainObject, new()
    {
        // The cast holds because TDomainObject is Entity's own runtime type.
        return this.BackendServices.ValidatorFacade.Validate<TDomainObject>(this.BackendServices, (TDomainObject)this.Entity, isBatch);
    }
}
