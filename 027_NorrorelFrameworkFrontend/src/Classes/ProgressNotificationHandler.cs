/*
 * Copies progress notifications for one long-running task onto view model properties chosen by
 * lambda expressions. The constructor creates a fresh task id, turns each supplied expression into
 * a target object and property path, and registers with the view model. Handle ignores
 * notifications for other ids or for lower percentages, and writes the remaining values through
 * SetNestedPropValue. Dispose unregisters. All the work is synchronous, so Handle returns an
 * already completed task.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;

namespace Norrorel.Framework.Frontend.Classes
{
    public class ProgressNotificationHandler : IProgressNotificationHandler, IDisposable
    {
        public string LongRunningTaskId { get; }

        private int _currentPercentage = 0;

        /// <summary>
        /// Only the percentage expression is required. The other three are optional, and a target
        /// left null here is skipped in Handle.
        /// </summary>
        public ProgressNotificationHandler(IHasProgressNotification viewmodel, Expression<Func<double>> progressPercentage, Expression<Func<double>> amountProgressed = null, Expression<Func<string>> extraInfo = null, Expression<Func<string>> message = null)
        {
            _viewmodel = viewmodel;
            Ensure.NotNull(progressPercentage);
            // Notifications must carry this id for Handle to apply them.
            LongRunningTaskId = Guid.NewGuid().ToString();
            _percentagePropPath = progressPercentage.PropertyPath(out _percentageObject);
            if (extraInfo != null)
            {
                _infoPropPath = extraInfo.PropertyPath(out _infoObject);
            }

            if (amountProgressed != null)
            {
                _amountProgressedPropPath = amountProgressed.PropertyPath(out _amountProgressedObject);
            }

            if (message != null)
            {
                _messagePropPath = message.PropertyPath(out _messageObject);
            }

            _viewmodel?.AddProgressNotificationHandler(this);
        }
        
        Task IProgressNotificationHandler.Handle(IProgressNotification notification)
        {
            // A notification of any other type fails the cast with an InvalidCastException.
            return Handle((ProgressNotification)notification);
        }

        public Task Handle(ProgressNotification notification)
        {
            if (LongRunningTaskId != notification.LongRunningTaskId)
            {
                return Task.CompletedTask;
            }

            // Hide progress changes in wrong order for the same task id
            if (_currentPercentage > notification.ProgressPercentage)
            {
                return Task.CompletedTask;
            }

            // Equal percentages pass the check: after 40, another 40 is applied but a 30 is
            // dropped. The last applied value is kept as an integer.
            _currentPercentage = notification.ProgressPercentage;
            _percentageObject.SetNestedPropValue(_percentagePropPath, notification.ProgressPercentage);
            _infoObject?.SetNestedPropValue(_infoPropPath, notification.ExtraInfo);
            _amountProgressedObject?.SetNestedPropValue(_amountProgressedPropPath, notification.AmountProgressed);
            _messageObject?.SetNestedPropValue(_messagePropPath, notification.Message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Undoes the registration made by the constructor.
        /// </summary>
        public void Dispose()
        {
            _viewmodel?.RemoveProgressNotificationHandler(this);
        }

        private readonly IHasProgressNotification _viewmodel;

        private readonly object _percentageObject;

        private readonly string _percentagePropPath;

        private readonly object _amountProgressedObject;

        private readonly string _amountProgressedPropPath;

        private readonly object _infoObject;

        private readonly string _infoPropPath;

        private readonly object _messageObject;

        private readonly string _messagePropPath;
    }
}
