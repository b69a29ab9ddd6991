/*
 * Groups the entity locks taken together by one user, with the locking date and the action type.
 * Every setter returns early on an unchanged value. UserId also raises a change for User, which is
 * looked up from the id on each read.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos
{
	public class EntityLockGroup : OverwritableObjectWithListObjects
	{
		int _id;
		int _userId;
		DateTime _lockingDate;
		string _actionType;
		List<EntityLock> _locks;

		public int Id
		{
			get { return _id; }
			set
			{
				if (_id == value) { return; }
				_id = value;
				NotifyOfPropertyChange(nameof(Id));
			}
		}

		public int UserId
		{
            get { return _userId; }
            set
            {
                if (_userId == value) return;
                _userId = value;
                NotifyOfPropertyChange(nameof(User));
                NotifyOfPropertyChange(nameof(UserId));
            }
        }

        public DateTime LockingDate
		{
			get { return _lockingDate; }
			set
			{
				if (_lockingDate == value) { return; }
				_lockingDate = value;
				NotifyOfPropertyChange(nameof(LockingDate));
			}
		}

		public string ActionType
		{
			get { return _actionType; }
			set
			{
                if (string.Equals(_actionType, value, StringComparison.Ordinal)) { return; }
				_actionType = value;
				NotifyOfPropertyChange(nameof(ActionType));
			}
		}

		public List<EntityLock> Locks
		{
			get { return _locks; }
			set
			{
				// Compares list references, so adding items to or removing them from the current
				// list raises no change; only assigning a different list does.
				if (_locks == value) { return; }
				_locks = value;
				NotifyOfPropertyChange(nameof(Locks));
			}
		}

		/// <summary>
		/// Excluded from JSON because it is derived from UserId.
		/// </summary>
		[JsonIgnore]
		public ListUser User { get { return GetListObject<ListUser>(UserId, true); } }
	}
}
