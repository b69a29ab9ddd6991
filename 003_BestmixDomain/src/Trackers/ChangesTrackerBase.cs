/*
 * Keeps a set of dirty bits for an enum TFlags in one ulong, guarded by a private lock, and
 * reports transitions to subscribers. Callers read with GetDirty or IsDirty, set bits with
 * MakeDirty and clear them with ClearDirty. Both mutators capture the old and new mask inside the
 * lock and then raise TrackerChanged outside it, with both masks converted back to TFlags. Reset
 * and the Flags setter replace the mask without any event, and Flags is the value Json.NET
 * serializes. Subclasses only fix the enum and event-args types.
 */
using System;
using Newtonsoft.Json;

namespace Bestmix.Domain.Trackers
{
    /// <summary>
    /// Payload of TrackerChanged. Both properties come from masks captured inside the same lock, so
    /// they describe one transition.
    /// </summary>
    public class ChangesTrackerEventArgsBase<T>
    {
        public ChangesTrackerEventArgsBase()
        {
        }

        public T CurrentChanges { get; set; }

        public T PreviousChanges { get; set; }
    }

    /// <summary>
    /// TFlags has to be an enum whose values fit a ulong, because ToFlag goes through
    /// Convert.ToUInt64 and FromFlag through Enum.ToObject. The new() constraint lets the mutators
    /// build TEventArgs themselves.
    /// </summary>
    public class ChangesTrackerBase<TFlags, TEventArgs> where TEventArgs : ChangesTrackerEventArgsBase<TFlags>, new()
    {
        private readonly object _lockObject;
        private ulong _trackedChangesFlag;

        #region Static

        private const ulong FlagNone = 0x0;

        protected static bool HasFlag(ulong flags, ulong hasFlag)
        {
            // True when any bit of hasFlag is set, not all of them. For example, flags 0b0100 with
            // hasFlag 0b0110 gives true.
            return (flags & hasFlag) != 0;
        }

        protected static ulong GetFlag(ulong flags, ulong hasFlag)
        {
            return flags & hasFlag;
        }

        protected static ulong ToFlag(TFlags changes)
        {
            return Convert.ToUInt64(changes);
        }

        protected static TFlags FromFlag(ulong flag)
        {
            return (TFlags) Enum.ToObject(typeof(TFlags), flag);
        }

        #endregion

        public event EventHandler<TEventArgs> TrackerChanged;

        /// <summary>
        /// Raised by MakeDirty on every call with a non-zero argument, even when no bit was added.
        /// It carries the argument, not the resulting mask.
        /// </summary>
        public event EventHandler<TFlags> ChangeOccurred;

        /// <summary>
        /// Exposes the raw mask so Json.NET can round-trip it. Setting it bypasses both events.
        /// </summary>
        [JsonProperty]
        public ulong Flags {
            get {
                lock (_lockObject)
                {
                    return _trackedChangesFlag;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _trackedChangesFlag = value;
                }
            }
        }

        public ChangesTrackerBase()
        {
            _lockObject = new object();
            _trackedChangesFlag = FlagNone;
        }

        /// <summary>
        /// Returns only the requested bits that are currently set. For example, mask 0b0101 with
        /// request 0b0110 gives 0b0100. A zero request returns the zero value without taking the
        /// lock.
        /// </summary>
        public TFlags GetDirty(TFlags changes)
        {
            ulong changesFlag = ToFlag(changes);
            if (changesFlag == FlagNone)
            {
                return FromFlag(FlagNone);
            }

            lock (_lockObject)
            {
                return FromFlag(GetFlag(_trackedChangesFlag, changesFlag));
            }
        }

        public TFlags GetDirty()
        {
            lock (_lockObject)
            {
                return FromFlag(_trackedChangesFlag);
            }
        }

        /// <summary>
        /// A request counts as dirty when it shares at least one bit with the mask.
        /// </summary>
        public bool IsDirty(TFlags changes)
        {
            ulong changesFlag = ToFlag(changes);
            if (changesFlag == FlagNone)
            {
                return false;
            }

            lock (_lockObject)
            {
                return HasFlag(_trackedChangesFlag, changesFlag);
            }
        }

        public bool IsDirty()
        {
            lock (_lockObject)
            {
                return _trackedChangesFlag != FlagNone;
            }
        }

        public bool ClearDirty(TFlags changes)
        {
            ulong changesFlag = ToFlag(changes);
            if (changesFlag == FlagNone)
            {
                return false;
            }

            bool result = false;

            ulong oldFlag = FlagNone;
            ulong newFlag = FlagNone;
            lock (_lockObject)
            {
                oldFlag = _trackedChangesFlag;

                // Clears all requested bits as soon as any one of them is set. Mask 0b0101 with
                // request 0b0110 leaves 0b0001 and returns true. Mask 0b0001 with the same request
                // changes nothing, returns false and raises no event.
                if (HasFlag(_trackedChangesFlag, changesFlag))
                {
                    ulong nFalg = ~(changesFlag);
                    _trackedChangesFlag &= nFalg;
                    result = true;
                }               
                newFlag = _trackedChangesFlag;
            }

            // Raised after the lock is released, so handler code never runs while the lock is
            // held.
            if (result && TrackerChanged!=null)
            {
                var eventArgs = new TEventArgs
                {
                    CurrentChanges = FromFlag(newFlag),
                    PreviousChanges = FromFlag(oldFlag)
                };
               TrackerChanged.Invoke(this, eventArgs );
            }
            return result;
        }

        public bool MakeDirty(TFlags changes)
        {
            ulong changesFlag = ToFlag(changes);
            if (changesFlag == FlagNone)
            {
                return false;
            }

            bool result = false;

            ulong oldFlag = FlagNone;
            ulong newFlag = FlagNone;
            lock (_lockObject)
            {
                oldFlag = _trackedChangesFlag;
                // Bits are added only when none of the requested ones is already set. Mask 0b0001
                // with request 0b0011 returns false and stays 0b0001. Request 0b0110 gives 0b0111
                // and returns true.
                if (!(HasFlag(_trackedChangesFlag, changesFlag)))
                {
                    _trackedChangesFlag |= changesFlag;
                    result = true;
                }
                newFlag = _trackedChangesFlag;
            }

            if (result && TrackerChanged != null)
            {
                var eventArgs = new TEventArgs
                {
                    CurrentChanges = FromFlag(newFlag),
                    PreviousChanges = FromFlag(oldFlag)
                };
                TrackerChanged.Invoke(this, eventArgs);
            }

            ChangeOccurred?.Invoke(this,changes);

            return result;
        }

        /// <summary>
        /// Clears the mask without raising TrackerChanged, so subscribers are not told.
        /// </summary>
        public void Reset()
        {
            lock (_lockObject)
            {
                _trackedChangesFlag = FlagNone;
            }
        }       
    }
}
