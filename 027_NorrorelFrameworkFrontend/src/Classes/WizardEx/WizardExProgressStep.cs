/*
 * Tracks one wizard step's progress state; a new step is required and Unaccessible and allows
 * moving neither back nor forward, with changes notified by the woven PropertyChanged support.
 */
using System.Runtime.CompilerServices;
using PropertyChanged;

namespace Norrorel.Framework.Frontend.Classes.WizardEx;

[AddINotifyPropertyChangedInterface]
public class WizardExProgressStep : IWizardExProgressStep
{
  public WizardExProgressStep()
  {
    IsRequired = true;
    State = WizardExStepState.Unaccessible;
    IsPreviousStepAccessible = IsNextStepAccessible = false;
  }

  public bool IsRequired { get; set; }

  public WizardExStepState State { get; set; }

  public bool IsPreviousStepAccessible { get; set; }

  public bool IsNextStepAccessible { get; set; }
}
