/*
 * Pairs a wizard page view model with its progress step and validity flag; PageIndex is read from
 * the view model, and a new page starts invalid with a fresh step.
 */
using System.Runtime.CompilerServices;
using PropertyChanged;

namespace Norrorel.Framework.Frontend.Classes.WizardEx;

[AddINotifyPropertyChangedInterface]
public class WizardExPage : IWizardExPage
{
  public WizardExPage(IWizardExPageViewModel viewModel)
  {
    ViewModel = viewModel;
    ProgressStep = new WizardExProgressStep();

    IsValid = false;
  }

  public IWizardExPageViewModel ViewModel { get; }

  public IWizardExProgressStep ProgressStep { get; }

  /// <summary>
  /// DoNotCheckEquality makes the woven setter raise a notification even when IsValid is assigned
  /// its current value.
  /// </summary>
  [DoNotCheckEquality]
  public bool IsValid { get; set; }

  public int PageIndex => ViewModel.PageIndex;
}
