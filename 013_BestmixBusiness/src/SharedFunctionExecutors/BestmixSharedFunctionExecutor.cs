/*
 * Base class for the Bestmix shared-function executors. It holds the shared business services and
 * exposes shortcuts to their working data set, application settings, context, list object cache
 * and permissions. BusinessServices starts as null, so Init must run before any of these shortcuts
 * is read.
 */
using System.Linq.Expressions;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors;

public abstract class BestmixSharedFunctionExecutor<T> : SharedFunctionExecutor<T>
{
    public BestmixSharedBusinessServices BusinessServices { get; private set; } = null!;

    public WorkingDataSet WorkingDataSet => BusinessServices.WorkingDataSet;


    public ApplicationSettings ApplicationSettings => BusinessServices.ApplicationSettings;


    public INorrorelContext Context => BusinessServices.Context;

    public IListObjectCache ListObjectCache => BusinessServices.ListObjectCache;

    public Norrorel.Framework.Security.IPermissionSet Permissions => BusinessServices.Context.Permissions;

    public override void Init(ISharedBusinessServices businessServices)
    {
        // A plain services object is wrapped in a new BestmixSharedBusinessServices. The base Init
        // still gets the object that was passed in.
        BusinessServices = businessServices as BestmixSharedBusinessServices ?? new BestmixSharedBusinessServices(businessServices);
        base.Init(businessServices);
    }
}
