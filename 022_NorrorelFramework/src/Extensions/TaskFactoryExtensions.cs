/*
 * Runs a result-returning delegate on one shared StaTaskScheduler created with the argument 1, so
 * every StartNewSta call in the process goes through that single scheduler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.Extensions
{
    public static class TaskFactoryExtensions
    {
        private static readonly TaskScheduler StaScheduler = new StaTaskScheduler(1);

        public static Task<TResult> StartNewSta<TResult>(this TaskFactory factory, Func<TResult> action)
        {
            return factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, StaScheduler);
        }
    }
}
