/*
 * Decides which child screens may close by awaiting CanCloseAsync on non-null children one at a
 * time and returning an overall verdict together with the screens that agreed. The one-by-one
 * strategy asks every child and keeps those that agreed even when another refuses. The
 * all-or-nothing strategy stops at the first refusal and returns no screens. The tab-manager
 * strategy adds the parents of popped-out tabs to the set, then hands everything to the
 * all-or-nothing strategy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.ViewModels.Base.Strategies
{
    public abstract class CloseChildrenStrategy : ICloseStrategy<IScreen>
    {
        /// <summary>
        /// Shared instances hold no state; each call builds its own lists, so one instance serves
        /// every caller.
        /// </summary>
        public static CloseChildrenStrategy OneByOne { get; } = new OneByOneStrategyStrategy();
        public static CloseChildrenStrategy OneByOneIfAllCanBeClosed { get; } = new OneByOneIfAllCanBeClosedStrategy();
        public static CloseChildrenStrategy TabManager { get; } = new TabManagerCloseStrategy();

        public abstract Task<ICloseResult<IScreen>> ExecuteAsync(IEnumerable<IScreen> toClose,
            CancellationToken cancellationToken);

        private class OneByOneStrategyStrategy : CloseChildrenStrategy
        {
            public override async Task<ICloseResult<IScreen>> ExecuteAsync(IEnumerable<IScreen> toClose, CancellationToken cancellationToken)
            {
                var closeable = new List<IScreen>();
                var closeCanOccur = true;

                // Copying to a list first means the sequence is enumerated once, and changes to it
                // during the awaits do not affect the loop.
                foreach (var child in toClose.ToList())
                {
                    if (child != null)
                    {
                        var canClose = await child.CanCloseAsync(cancellationToken);
                        if (canClose)
                        {
                            closeable.Add(child);
                        }
                        // A single refusal keeps the flag false, yet later children are still
                        // asked; for example A yes, B no, C yes gives false with [A, C].
                        closeCanOccur &= canClose;
                    }
                }

                return new CloseResult<IScreen>(closeCanOccur, closeable);
            }
        }

        private class OneByOneIfAllCanBeClosedStrategy : CloseChildrenStrategy
        {
            public override async Task<ICloseResult<IScreen>> ExecuteAsync(IEnumerable<IScreen> toClose, CancellationToken cancellationToken)
            {
                var closeable = new List<IScreen>();
                var closeCanOccur = true;

                using (var screenEnumerator = toClose.GetEnumerator())
                {
                    // The flag is tested before MoveNext, so with A yes, B no, C yes, screen C is
                    // never asked.
                    while (closeCanOccur && screenEnumerator.MoveNext())
                    {
                        var child = screenEnumerator.Current;
                        if (child != null)
                        {
                            var canClose = await child.CanCloseAsync(cancellationToken);
                            if (canClose)
                            {
                                closeable.Add(child);
                            }
                            closeCanOccur &= canClose;
                        }
                    }
                }

                // Earlier agreements are dropped on any refusal, so the list holds either every
                // non-null child or none.
                if (!closeCanOccur)
                {
                    closeable.Clear();
                }

                return new CloseResult<IScreen>(closeCanOccur, closeable);
            }
        }

        private class TabManagerCloseStrategy : CloseChildrenStrategy
        {
            public override async Task<ICloseResult<IScreen>> ExecuteAsync(IEnumerable<IScreen> toClose, CancellationToken cancellationToken)
            {
                var toCloseList = toClose.ToList();

                // Get poppedOut-Windows
                var poppedViewModels = toCloseList
                    .OfType<EntityManagementViewModelBase>()
                    .Select(vm => vm.TabManager)
                    .ToList()
                    .SelectMany(manager => manager.PoppedOutTabs)
                    .OfType<IChild>()
                    .GroupBy(tab => tab.Parent)
                    .Select(group => group.Key)
                    .OfType<IScreen>()
                    .ToList();

                // Popped-out parents go after the original screens, so they are asked last and are
                // skipped if an original refuses.
                toCloseList.AddRange(poppedViewModels);

                // Every screen here receives CancellationToken.None instead of the token passed to
                // this method.
                return await CloseChildrenStrategy.OneByOneIfAllCanBeClosed.ExecuteAsync(toCloseList, CancellationToken.None);
            }
        }
    }
}
