/*
 * Pairs a page view model with its own progress step and a validity flag, taking its page index
 * from the view model; PropertyChanged.Fody weaves change notification into the setters.
 */
using PropertyChanged;
using System.Runtime.CompilerServices;

namespace Norrorel.Framework.Frontend.Classes.Wizard
{
    [AddINotifyPropertyChangedInterface]
    public class WizardPage : IWizardPage
    {
        public IWizardPageViewModel ViewModel { get; }

        public IWizardProgressStep ProgressStep { get; }

        #region public IsValid

        private bool mIsValid;

        /// <summary>
        /// Suppresses Fody's equality guard, so assigning the same value still raises
        /// PropertyChanged.
        /// </summary>
        [DoNotCheckEquality]
        public bool IsValid
        {
            get { return mIsValid; }
            set
            {
                mIsValid = value;
            }
        }
        #endregion

        public int PageIndex => ViewModel.PageIndex;

        public WizardPage(IWizardPageViewModel viewModel)
        {
            ViewModel = viewModel;
            ProgressStep = new WizardProgressStep();
            IsValid = false;
        }
    }
}
