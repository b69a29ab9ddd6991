/*
 * Batches property-change notifications. Between BeginUpdate and EndUpdate, names go into a set,
 * so each property is raised once, and EndUpdate replays them through the callback. Outside an
 * update, calls go straight to the callback. BeginUpdate is not counted, so a single EndUpdate
 * ends any number of them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Bestmix.Domain.Helpers
{
	public class NotificationHelper
	{
		private bool _suppressNotifications;
		private readonly HashSet<string> _pendingNotifications = new HashSet<string>();
		private Action<string> _baseNotifyOfPropertyChange;

		public NotificationHelper(Action<string> baseNotifyOfPropertyChange)
		{
			_baseNotifyOfPropertyChange = baseNotifyOfPropertyChange;
		}

		public void BeginUpdate()
		{
			_suppressNotifications = true;
		}

		public void EndUpdate()
		{
			// The flag is cleared first so the replayed calls reach the callback instead of adding
			// to the set being enumerated, which would throw. The replay order follows the
			// HashSet, not call order.
			_suppressNotifications = false;
			foreach (var item in _pendingNotifications)
			{
				NotifyOfPropertyChange(item);
			}
			_pendingNotifications.Clear();
		}

		public void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
		{
			if (_suppressNotifications)
			{
				// A null name is stored as an empty string, so the replay passes "" instead of
				// null.
				_pendingNotifications.Add(propertyName ?? string.Empty);
			}
			else
			{
				_baseNotifyOfPropertyChange(propertyName);
			}
		}
	}
}
