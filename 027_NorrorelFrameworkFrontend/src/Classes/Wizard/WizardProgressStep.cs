/*
 * Holds one progress-bar step's display state: whether it is required, its WizardStepState, and
 * whether its neighbouring steps can be reached. PropertyChanged.Fody weaves change notification
 * into the setters. A new step starts as required and Unaccessible, with both neighbours blocked.
 */
using PropertyChanged;

namespace Norrorel.Framework.Frontend.Classes.Wizard
{
    [AddINotifyPropertyChangedInterface]
    public class WizardProgressStep : IWizardProgressStep
    {
        #region public IsRequired

        private bool mIsRequired;

        public bool IsRequired
        {
            get { return mIsRequired; }
            set
            {
                // Each setter returns early when the value is unchanged, so no notification
                // follows a repeated assignment.
                if (mIsRequired == value)
                    return;

                mIsRequired = value;
            }
        }
        #endregion

        #region public State

        private WizardStepState mState;

        public WizardStepState State
        {
            get { return mState; }
            set
            {
                if (mState == value)
                    return;

                mState = value;
            }
        }
        #endregion

        #region public IsPreviousStepAccessible

        private bool mIsPreviousStepAccessible;

        public bool IsPreviousStepAccessible
        {
            get { return mIsPreviousStepAccessible; }
            set
            {
                if (mIsPreviousStepAccessible == value)
                    return;

                mIsPreviousStepAccessible = value;
            }
        }
        #endregion

        #region public IsNextStepAccessible

        private bool mIsNextStepAccessible;

        public bool IsNextStepAccessible
        {
            get { return mIsNextStepAccessible; }
            set
            {
                if (mIsNextStepAccessible == value)
                    return;

                mIsNextStepAccessible = value;
            }
        }
        #endregion

        public WizardProgressStep()
        {
            IsRequired = true;
            State = WizardStepState.Unaccessible;
            // The chained assignment sets IsNextStepAccessible to false first, then gives
            // IsPreviousStepAccessible the same value.
            IsPreviousStepAccessible = IsNextStepAccessible = false;
        }
    }
}
