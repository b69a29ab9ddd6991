/*
 * Marks view models busy for the lifetime of a using scope. Construction calls SetBusy on the
 * parent tab, on each non-null extra item and on every ICanBeBusy ancestor reached through
 * Caliburn.Micro Screen parents. Dispose calls SetIdle along the same paths, so each busy request
 * is paired with one idle request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Norrorel.Framework.Frontend.Classes {
    public sealed class BusyIndicator : IDisposable {
        private List<ICanBeBusy> _busyList;

        public BusyIndicator(INorrorelViewModel parentTab, params ICanBeBusy[] busyList) : this(NorrorelTranslateToken.NullToken, parentTab, busyList) {
        }

        public BusyIndicator(NorrorelTranslateToken busyDisplayValue, INorrorelViewModel parentTab, params ICanBeBusy[] busyList) {
            _busyList = new List<ICanBeBusy>{parentTab};
            _busyList.AddRange(busyList.Where(x => x != null));
            _localCounter = _globalCounter++;

            if (_busyList != null)
                foreach (var item in _busyList) {
                    RecurseSetBusy(item, true, busyDisplayValue);
                }
        }

        /// <summary>
        /// Walks up the Screen.Parent chain and applies the same change to each ancestor that
        /// implements ICanBeBusy. It stops at an item that is not a Screen or whose parent is not
        /// ICanBeBusy. A null item, such as a null parent tab, is skipped through the
        /// null-conditional calls.
        /// </summary>
        private static void RecurseSetBusy(ICanBeBusy item, bool isBusy, NorrorelTranslateToken busyDisplayValue) {
            if (isBusy) {
                item?.BusyStatus.SetBusy(busyDisplayValue);
            }
            else {
                item?.BusyStatus.SetIdle();
            }

            if ((item as Caliburn.Micro.Screen)?.Parent is ICanBeBusy) {
                RecurseSetBusy((ICanBeBusy)((Caliburn.Micro.Screen)item)?.Parent, isBusy, busyDisplayValue);
            }
        }

        public void Dispose() {
            if (_busyList != null)
                foreach (var item in _busyList) {
                    RecurseSetBusy(item, false, null);
                }

            // Clearing the list makes a second Dispose do nothing, so no extra SetIdle calls
            // happen.
            _busyList = null;

        }

        private static int _globalCounter;

        private readonly int _localCounter;
    }
}
