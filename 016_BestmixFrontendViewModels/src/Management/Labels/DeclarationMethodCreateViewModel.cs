/*
 * Creation variant of the declaration method editor that keeps all editing behaviour from its base
 * and, when constructed, records the parent set view model and that model's entity as its parent.
 */
using Norrorel.Framework.Frontend.Attributes;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

[UseViewFrom(typeof(DeclarationMethodCreateViewModel))]
public class DeclarationMethodCreateViewModel : DeclarationMethodEditViewModel
{
    public DeclarationMethodCreateViewModel(DeclarationSetEditViewModel parentViewModel) : base(parentViewModel)
    {
        this.ParentViewModel = parentViewModel;
        this.ParentEntity = this.ParentViewModel.Entity;
    }
}
