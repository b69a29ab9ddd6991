/*
 * Wizard page that builds a generic selection page for the entity type matching the configured
 * export item, shows that page's list control, and on finish copies the chosen items into the
 * shared import/export state. The inner page is created by reflection from an open generic type.
 * It gets this wizard and its pending-changes flag, is initialized, and then its list control is
 * exposed for binding. It is rebuilt only when no list control exists yet or the export item
 * changed since the last build, so re-entering the page keeps the current selection. Page
 * evaluation is delegated to the inner page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;

namespace Bestmix.Frontend.ViewModels.Wizard.Translation
{
    public class SelectWithDynamicListControlViewModel : Norrorel.Framework.Frontend.ViewModels.Base.WizardPageViewModelBase, IWizardFinisher
    {
        private readonly ISharedImportExport _sharedState;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_SelectSelection;

        public dynamic SelectWithListControlViewModel;

        private System.Type _entityType;
        private BestmixTranslationType _translationType;
        private dynamic _listControlViewModel;

        public dynamic ListControlViewModel
        {
            get => _listControlViewModel;
            protected set
            {
                // Skipping an equal value avoids raising a change notification when the same list
                // control is assigned again.
                if (Equals(_listControlViewModel, value)) return;
                _listControlViewModel = value;
                OnPropertyChanged(nameof(ListControlViewModel));
            }
        }

        public SelectWithDynamicListControlViewModel(ISharedImportExport sharedState)
        {
            _sharedState = sharedState;
        }

        public override async Task OnActivated()
        {
            // The stored type's name is compared with the current setting. Going back and picking
            // a different export item forces a rebuild, while re-entering with the same item keeps
            // the existing list.
            if (ListControlViewModel == null || _translationType.ToString() != _sharedState.Configuration.Settings.ExportItem)
            {
                await base.OnActivated();

                _translationType = BestmixTranslationType.GetByName(_sharedState.Configuration.Settings.ExportItem);
                _entityType = BestmixTranslationType.TranslationTypeToListObjectMap[_translationType];

                var makeMe = GenericClassType.MakeGenericType(_entityType);
                var isLibrary = _translationType.Name == "Library";
                // Only the "Library" type gets a filter, which restricts rows by feature
                // permissions. Every other type passes null as the second constructor argument.
                object? selectilistqueryodel = isLibrary ? GetLibraryFilter() : null;
                // The constructor is resolved at run time, so the closed generic page must accept
                // the shared state and this filter value.
                SelectWithListControlViewModel = Activator.CreateInstance(makeMe, _sharedState, selectilistqueryodel);

                if (SelectWithListControlViewModel is IWizardPageViewModel instance)
                {
                    instance.Wizard = Wizard;
                    instance.HasPendingChanges = HasPendingChanges;
                }

                Header = SelectWithListControlViewModel.Header;
                await SelectWithListControlViewModel.OnInitialized();

                ListControlViewModel = SelectWithListControlViewModel.ListControlViewModel;
            }
        }

        private NorrorelFilter<ListLibrary> GetLibraryFilter()
        {
            var retVal = new NorrorelFilter<ListLibrary>();
            ListLibrary.FilterOnFeaturePermissions(retVal, Permissions);
            return retVal;
        }

        private static readonly System.Type GenericClassType =
            typeof(Bestmix.Frontend.ViewModels.Wizard.Generic.SelectWithListControlViewModel<>);

        public override Task<bool> EvaluatePage()
        {
            // Before the first activation there is no inner page, so evaluation yields false.
            return SelectWithListControlViewModel?.EvaluatePage() ?? Task.FromResult(false);
        }

        public virtual Task<bool> OnFinish()
        {
            Errors.Clear();
            // The selected items are copied into a new list. The shared state receives it even
            // when the list is empty.
            _sharedState.ExportSelections = new List<ListObject>(ListControlViewModel.SelectedItems);

            bool flag = _sharedState.ExportSelections.Any();
            // An empty selection adds an error naming the entity type and stops the wizard from
            // finishing.
            if (!flag)
                Errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(new object[]
                    { NorrorelDomainType.GetByType(_entityType).TranslateToken }));
            return Task.FromResult(flag);
        }
            

        public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UiLabel_Export;
        public NorrorelTranslateToken FinishButtonText => BestmixToken.UiLabel_Export;
        public bool FinishFast => false;
    }
}
