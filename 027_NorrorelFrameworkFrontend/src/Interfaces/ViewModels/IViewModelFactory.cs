using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

/// <summary>
/// Objects that implements this interface is by the Autofac container contracted as a ViewModelFactory 
/// that can be used too decouple the construction of ViewModel so they are not constructed by the developer. Instead
/// these ViewModels are contracted inside the Autofec container and can then be reached from this factority.
/// </summary>
public interface IViewModelFactory
{
    /// <summary>
    /// The generic and the Type forms do the same work; the Type form serves callers that know the
    /// type only at runtime.
    /// </summary>
    IOverviewViewModel CreateOverviewViewModel<T>(ITabManager tabmanager) where T : class, IListObject;
    IOverviewViewModel CreateOverviewViewModel(Type listobjecttype, ITabManager tabmanager);
    IEditViewModel CreateEditViewModel<T>(ITabManager tabmanager) where T : class, IDomainObject;
    IEditViewModel CreateEditViewModel(Type domainobjecttype, ITabManager tabmanager);
    /// <summary>
    /// The confirmation screen receives the entries to delete so the user sees them before
    /// confirming.
    /// </summary>
    INorrorelViewModel CreateDeleteConfirmationDialogViewModel(NorrorelDomainType domainType,
        ITabManager tabmanager,
        IEnumerable<IListObject> entitiestoDelete);
    /// <summary>
    /// Places a screen inside a dialog window; the modern form uses a different dialog layout.
    /// </summary>
    IDialog CreateDialogWrapperViewModel(IDialogWrappable vm);
    IDialog CreateModernDialogWrapperViewModel(IDialogWrappable vm);
    IDialog CreateWizardWrapperViewModel(IWizardContext wizard);
    IDialog CreateWizardExWrapperViewModel(IWizardExContext wizard);
    /// <summary>
    /// Builds an edit screen meant for viewing a record without changing it.
    /// </summary>
    IEditViewModel CreateViewModeViewModel<T>(ITabManager tabmanager) where T : class, IDomainObject;
    IEditViewModel CreateViewModeViewModel(Type domainobjecttype, ITabManager tabmanager);
}
