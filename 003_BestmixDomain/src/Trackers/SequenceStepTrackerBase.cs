/*
 * Tracks progress through the declared values of an enum, treated as ordered steps, and raises
 * ValueChanged whenever the current step changes. MakeDirty moves the tracker back to just before
 * a given step, and ClearDirty sets the step directly. Subclasses only supply CreateEventArgs.
 */
using System;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Trackers
{
    public abstract class SequenceStepTrackerBase<TEnum, TEventArgs>
        where TEnum : Enum, IComparable
        where TEventArgs : EventArgs
    {
        private readonly object _lock = new object();

        public event EventHandler<TEventArgs> ValueChanged;

        /// <summary>
        /// Filled once per closed generic type by Enum.GetValues, which orders values by unsigned
        /// magnitude. The first entry is the starting step, so an enum with no values makes
        /// construction throw.
        /// </summary>
        private static readonly TEnum[] Steps;

        static SequenceStepTrackerBase()
        {
            Steps = (TEnum[]) Enum.GetValues(typeof(TEnum));
        }


        private TEnum _currentStep;

        protected SequenceStepTrackerBase()
        {
            _currentStep = Steps[0];
        }

        private TEnum CurrentStep
        {
            get
            {
                lock (_lock)
                {
                    return _currentStep;
                }
            }
            set
            {
                TEnum oldVal;
                lock (_lock)
                {
                    oldVal = _currentStep;
                    if (_currentStep.IsNotEqualTo(value))
                    {
                        _currentStep = value; }
                }

                // The event is raised outside the lock, and only when the stored value actually
                // changed.
                if (_currentStep.IsNotEqualTo( oldVal))
                {
                    ValueChanged?.Invoke(this, CreateEventArgs(_currentStep, oldVal));
                }
            }
        }

        protected abstract TEventArgs CreateEventArgs(TEnum newValue, TEnum oldValue);

        public TEnum CurrentValue()
        {
            return CurrentStep;
        }

        /// <summary>
        /// Dirty means the current step comes before the given step, as ComesBefore decides.
        /// </summary>
        public bool IsDirty(TEnum step)
        {
            return CurrentStep.ComesBefore(step);
        }

        /// <summary>
        /// Sets the step unconditionally, forwards or backwards, and raises ValueChanged if it
        /// differs.
        /// </summary>
        public void ClearDirty(TEnum step)
        {
            CurrentStep = step;
        }

        /// <summary>
        /// With steps A, B, C, D: from current D, MakeDirty(B) moves to A and returns true, after
        /// which IsDirty(B) holds. From current A, MakeDirty(C) returns false. MakeDirty(A) at A
        /// returns true without an event, because GetStepBefore stops at index 0.
        /// </summary>
        public bool MakeDirty(TEnum step)
        {
            if (CurrentStep.IsEqualToOrComesAfter(step))
            {
                CurrentStep = GetStepBefore(step);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A value not in Steps gives index -1, which the guard leaves as is, so Steps[-1] throws.
        /// </summary>
        private TEnum GetStepBefore(TEnum step)
        {
            int index = Array.IndexOf(Steps, step);
            if (index > 0)
            {
                index--;
            }

            return Steps[index];
        }

        private TEnum GetStepAfter(TEnum step)
        {
            int index = Array.IndexOf(Steps, step);

            if (index < Steps.Length - 1)
            {
                index++;
            }

            return Steps[index];
        }
    }
}
