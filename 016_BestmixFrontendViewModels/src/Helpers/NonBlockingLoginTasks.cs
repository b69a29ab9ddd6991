/*
 * Starts post-login housekeeping in the background so that the caller is not kept waiting. The
 * work optionally removes lock groups held by the logged-in user, enqueues a backend function that
 * ensures periodic jobs are scheduled, and saves security-role permissions into read tables. Each
 * task is started on its own through a fire-and-forget async void wrapper, and no order among the
 * three is enforced. Failures reach ExceptionHandler and are not thrown to the caller.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class NonBlockingLoginTasks
{
    private readonly INorrorelApiClient _apiClient;
    private readonly INorrorelClientContext _clientContext;
    private readonly IQueuedBackendClient _queuedBackendClient;

    public NonBlockingLoginTasks(
        INorrorelApiClient apiClient,
        INorrorelClientContext clientContext,
        IQueuedBackendClient queuedBackendClient)
    {
        _apiClient = apiClient;
        _clientContext = clientContext;
        _queuedBackendClient = queuedBackendClient;
    }

    /// <summary>
    /// Returns as soon as the tasks are started. Passing false skips lock removal.
    /// </summary>
    public void Execute(bool clearOwnLocks = true)
    {
        if (clearOwnLocks)
        {
            ExecuteWithoutBlocking(RemoveEntityLocksForUser);
        }

        ExecuteWithoutBlocking(EnsurePeriodicJobsAreScheduled);
        ExecuteWithoutBlocking(SavePermissionsInReadTables);
    }

    /// <summary>
    /// Being async void, this wrapper cannot be awaited by Execute, so any exception must be caught
    /// here. An error is reported only after a 30-second wait.
    /// </summary>
    private async void ExecuteWithoutBlocking(Func<Task> action)
    {
        // this is a new task so execute without blocking startinf of the app
        try
        {
            await Task.Run(action);
        }
        catch (Exception e)
        {
            await Task.Delay(30 * 1000);
            ExceptionHandler.Handle(e);
        }
    }

    private async Task RemoveEntityLocksForUser()
    {
        var args = new FunctionArgument().WithInt(_clientContext.Session.LoggedInUserId);
        await _apiClient.ExecuteFunction(ApiFunction.RemoveLockGroupsForUser, new User(), args);
    }

    private async Task EnsurePeriodicJobsAreScheduled()
    {
        // If this check throws, the exception ends up in the wrapper's catch like any other
        // failure.
        Ensure.NotNull(_clientContext.ApplicationSettings);
        var applicationSettings = new ApplicationSettings(_clientContext.ApplicationSettings);
        var argument = new EnsurePeriodicJobsAreScheduledArg
        {
            ScheduleAuditJobs = applicationSettings.AuditTrailActive
        };
        // The outer await performs the enqueue, and the inner await waits for the queued job's
        // Task. As a result, backend failures of the job also reach the wrapper.
        await (await _queuedBackendClient.EnqueueFunction(BestmixDomainType.User, ApiFunction.EnsurePeriodicJobsAreScheduled, argument)).Task;
    }

    private async Task SavePermissionsInReadTables()
    {
        // The function runs for the SecurityRole domain type with 0 as its argument.
        await _apiClient.ExecuteFunction(
            ApiFunction.SavePermissionsInReadTable,
            BestmixDomainType.SecurityRole, 0);
    }
}
