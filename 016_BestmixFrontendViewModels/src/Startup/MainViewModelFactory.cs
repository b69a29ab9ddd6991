/*
 * Wraps another view model factory and adds one custom case on top of it. An overview request is
 * resolved in a fixed order: first a per-type dictionary, then a custom mapping for
 * ListProductCommunication, and then the wrapped factory. Edit, view-mode, delete-confirmation,
 * dialog and wizard requests go straight to the wrapped factory. The one exception is the WizardEx
 * wrapper, which this class builds itself.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Main.ProductCommunications;
using System;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Startup
{
    public class MainViewModelFactory : IViewModelFactory
    {
        /// <summary>
        /// This is the fallback factory that handles every request this class does not answer
        /// itself.
        /// </summary>
        private readonly IViewModelFactory _defaultViewModelFactory;

        private readonly Dictionary<Type, IOverviewViewModel> _initializedOverviewViewModels = new Dictionary<Type, IOverviewViewModel>();
        public MainViewModelFactory(IViewModelFactory defaultViewModelFactory)
        {
            _defaultViewModelFactory = defaultViewModelFactory;
        }
        /// <summary>
        /// Forwards through typeof(T), so the generic overload and the Type overload follow the
        /// same lookup order.
        /// </summary>
        public IOverviewViewModel CreateOverviewViewModel<T>(ITabManager tabmanager) where T : class, Norrorel.Framework.ListObjects.IListObject
        {

            return CreateOverviewViewModel(typeof(T), tabmanager);
        }
        public IOverviewViewModel CreateOverviewViewModel(Type listobjecttype, ITabManager tabmanager)
        {
            // An entry stored under the exact list object type wins, and the stored instance is
            // returned before anything new is built.
            if (_initializedOverviewViewModels.TryGetValue(listobjecttype, out IOverviewViewModel viewModel1))
                return viewModel1;

            // The custom mapping returns null for unmatched types, and that null is the signal to
            // fall through to the wrapped factory.
            var viewModel = CreateCustomOverviewViewModel(listobjecttype, tabmanager);
            if (viewModel != null)
                return viewModel;

            return _defaultViewModelFactory.CreateOverviewViewModel(listobjecttype, tabmanager);
        }

        /// <summary>
        /// Only exact type equality matches, so a subclass of ListProductCommunication goes to the
        /// wrapped factory. Each match creates a new instance, with the tab manager set in the
        /// initializer.
        /// </summary>
        private IOverviewViewModel CreateCustomOverviewViewModel(Type listObjectType, ITabManager tabmanager)
        {
            if (listObjectType == typeof(ListProductCommunication))
                return new ProductCommunicationOverviewViewModel() { TabManager = tabmanager };
            return null;
        }
        /// <summary>
        /// Edit view models have no custom mapping here and are always forwarded.
        /// </summary>
        public IEditViewModel CreateEditViewModel<T>(ITabManager tabmanager)
            where T : class, Norrorel.Framework.DomainObjectInterfaces.IDomainObject
        {
            return _defaultViewModelFactory.CreateEditViewModel<T>(tabmanager);
        }

        public IEditViewModel CreateEditViewModel(Type domainobjecttype, ITabManager tabmanager)
        {
            return _defaultViewModelFactory.CreateEditViewModel(domainobjecttype, tabmanager);
        }

        public INorrorelViewModel CreateDeleteConfirmationDialogViewModel(NorrorelDomainType domainType, ITabManager tabmanager, IEnumerable<Norrorel.Framework.ListObjects.IListObject> entitiestoDelete)
        {
            return _defaultViewModelFactory.CreateDeleteConfirmationDialogViewModel(domainType, tabmanager, entitiestoDelete);
        }

        public IDialog CreateDialogWrapperViewModel(IDialogWrappable vm)
        {
            return _defaultViewModelFactory.CreateDialogWrapperViewModel(vm);
        }

        public IDialog CreateModernDialogWrapperViewModel(IDialogWrappable vm)
        {
            return _defaultViewModelFactory.CreateModernDialogWrapperViewModel(vm);
        }

        public IDialog CreateWizardWrapperViewModel(Norrorel.Framework.Frontend.Classes.Wizard.IWizardContext wizard)
        {
            return _defaultViewModelFactory.CreateWizardWrapperViewModel(wizard);
        }

        /// <summary>
        /// Unlike the other wrapper methods, this one builds WizardExDialogWrapperViewModel
        /// directly instead of asking the wrapped factory.
        /// </summary>
        public IDialog CreateWizardExWrapperViewModel(Norrorel.Framework.Frontend.Classes.WizardEx.IWizardExContext wizard)
        {
            return new Norrorel.Framework.Frontend.ViewModels.Wrappers.WizardExDialogWrapperViewModel(wizard);
        }

        public IEditViewModel CreateViewModeViewModel<T>(ITabManager tabmanager) where T : class, Norrorel.Framework.DomainObjectInterfaces.IDomainObject
        {
            return _defaultViewModelFactory.CreateViewModeViewModel<T>(tabmanager);
        }

        public IEditViewModel CreateViewModeViewModel(Type domainobjecttype, ITabManager tabmanager)
        {
            return _defaultViewModelFactory.CreateViewModeViewModel(domainobjecttype, tabmanager);
        }
    }
}
