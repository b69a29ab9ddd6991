/*
 * Builds a dialog that gathers entities of one domain type in a grid and, on confirm, archives or
 * unarchives them all in a single API call. The constructor copies the starting items into one
 * observable collection, which is both the grid's item source and the id source for Confirm. Rows
 * are added from a searchable flyout behind a plus button and removed through a grid context-menu
 * command after a yes/no prompt. The OK button is looked up only in OnInitialized, so the enable
 * and disable helpers depend on that having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.FunctionArguments.Common;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Procision
{
    public class EntityArchiveDialogViewModel<TEntity, TListEntity>
        : DialogViewModelBase, ICanConfirm, ICanCancel where TEntity : IDomainObject, IArchive
                                      where TListEntity : class, IListObject, IArchive
    {
        private readonly TEntity _archiveEntity;
        private readonly NorrorelDomainType _domainType;
        /// <summary>
        /// Shared with the grid as its Items, so additions and removals show up in the grid and
        /// feed the ids sent by Confirm.
        /// </summary>
        private protected readonly NorrorelObservableCollection<TListEntity> _ctxItems;
        /// <summary>
        /// True archives and false unarchives; it picks the image, the default flyout filter and
        /// the flag passed in ArchiveArg.
        /// </summary>
        private protected readonly bool _setArchive;
        /// <summary>
        /// Optional; when null, AddPlusButtonFilter builds a default filter instead.
        /// </summary>
        private readonly INorrorelFilter _plusButtonFilter;

        /// <summary>
        /// Stays null until OnInitialized finds the dialog's default button.
        /// </summary>
        private DialogButton _okButton;

        private NorrorelTranslateToken _entityArchiveCtxToken;

        public NorrorelTranslateToken EntityArchiveCtxToken
        {
            get => _entityArchiveCtxToken;
            private set => SetField(ref _entityArchiveCtxToken, value);
        }

        private NorrorelMenuItemCollection _entityArchiveButtons;

        public NorrorelMenuItemCollection EntityArchiveButtons
        {
            get => _entityArchiveButtons;
            private set => SetField(ref _entityArchiveButtons, value);
        }

        private INorrorelGridContext _entityArchiveGridContext;

        public INorrorelGridContext EntityArchiveGridContext
        {
            get => _entityArchiveGridContext;
            private set => SetField(ref _entityArchiveGridContext, value);
        }

        public override NorrorelImage Image => _setArchive
            ? BestmixImage.Archive
            : BestmixImage.Unarchive;

        public EntityArchiveDialogViewModel(
            TEntity archiveEntity, 
            IEnumerable<TListEntity> ctxItems,
            NorrorelTranslateToken dialogTitle,
            bool setArchive, 
            INorrorelFilter plusButtonFilter = null)
        {
            _archiveEntity = archiveEntity;
            _domainType = _archiveEntity.GetMappedDomainType();
            _ctxItems = new NorrorelObservableCollection<TListEntity>(ctxItems);
            _setArchive = setArchive;
            _plusButtonFilter = plusButtonFilter;

            UseModernStyle = false;
            DialogTitle = dialogTitle;

            // Set before CreatePlusButton runs, because the plus button's label is built from this
            // plural token.
            EntityArchiveCtxToken = _domainType.TranslateTokenPlural;

            var buttons = new NorrorelMenuItemCollection();
            buttons.Add(CreatePlusButton());
            EntityArchiveButtons = buttons;

            // Built after _ctxItems is created because the grid binds directly to that collection.
            EntityArchiveGridContext = PrepareEntityArchiveGridContext();
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Takes the first dialog button marked as default as the OK button.
            _okButton = WrapperParent.DialogButtons.FirstOrDefault(x => x.IsDefault);

            // Disables OK only if the dialog opened with no items; a prefilled list leaves it as
            // it was.
            DisableOkButton();
        }

        public override async Task<bool> Confirm()
        {
            // Sends the ids of every row currently in the list, so three rows give three ids in
            // one request, with _setArchive choosing the direction.
            var archiveArg = new ArchiveArg(_domainType.Name, _ctxItems.Select(x => x.Id), _setArchive);

            var result = await ExecuteFunction(ApiFunction.Archive, _archiveEntity, archiveArg);

            // The dialog's confirm outcome follows the API result's Success flag.
            return result.Success;
        }

        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            var buttonToken = BestmixToken.UiLabel_AddItem.WithParams(EntityArchiveCtxToken);

            var searchableFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create(_domainType);
            searchableFlyout.Filter = AddPlusButtonFilter();
            searchableFlyout.EntitiesSelected += (sender, args) => PlusButtonEntitiesSelected(args);

            return NorrorelPlusButtonBuilder.Create(buttonToken, searchableFlyout);
        }

        private INorrorelFilter AddPlusButtonFilter()
        {
            if (_plusButtonFilter is null)
            {
                // Default filter: only entities whose IsArchived equals the opposite of
                // _setArchive, so archiving offers unarchived ones, and only those with update
                // permission.
                return new NorrorelFilter<TListEntity>(
                    x => x.IsArchived,
                    !_setArchive,
                    x => x.HasUpdatePermission,
                    true);
            }

            return _plusButtonFilter;
        }

        private void PlusButtonEntitiesSelected(EntitiesSelectedEventArgs chosenListObjects)
        {
            // Ids already listed are skipped, e.g. with ids 1 and 2 present, selecting 2 and 3
            // adds only 3.
            var ids = _ctxItems.Select(x => x.Id).ToHashSet();

            foreach (IListObject listObject in chosenListObjects.Entities)
            {
                // The cast expects the flyout to return TListEntity items; any other type throws
                // InvalidCastException.
                var typedItem = (TListEntity)listObject;

                if (!ids.Contains(typedItem.Id))
                {
                    _ctxItems.Add(typedItem);
                }
            }

            // OK is enabled after any selection, even when every chosen item was already listed.
            EnableOkButton();
        }

        private INorrorelGridContext PrepareEntityArchiveGridContext()
        {
            var entityArchiveGridContext = GridContextBuilder.CreateLookupEditContext<TListEntity>()
                                                  .WithoutAuditFields();

            // Remove is the grid's only context-menu entry.
            entityArchiveGridContext.ContextMenuItems = new NorrorelMenuItemCollection { AddRemoveOption() };
            entityArchiveGridContext.Items = _ctxItems;

            return entityArchiveGridContext;
        }

        private NorrorelMenuButton AddRemoveOption()
        {
            var buttonToken = BestmixToken.Button_RemoveEntities.WithParamsToLower(_domainType.TranslateToken);

            return new NorrorelMenuButton
            (
                buttonToken,
                NorrorelImage.Delete,
                CommandBuilder.Create(() => RemoveListObjects(), key: System.Windows.Input.Key.Delete),
                () => true
            )
            {
                AutomationTokenParams = [_domainType.TranslateToken]
            };
        }

        private void RemoveListObjects()
        {
            var confirmation = DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_RemoveEntities.WithParamsToLower(_domainType.TranslateToken),
                BestmixToken.MsgBox_RemoveEntitiesTitle.WithParamsToLower(_domainType.TranslateToken),
                MsgBoxButton.YesNo,
                MsgBoxImage.Warning);

            // Only a Yes answer removes the rows selected in the grid; No or a closed box changes
            // nothing.
            if (confirmation == true)
            {
                _ctxItems.RemoveRange(EntityArchiveGridContext.SelectedItems);
            }

            // Runs whatever the answer; it only has an effect once the list is empty.
            DisableOkButton();
        }

        private void DisableOkButton()
        {
            // Only disables and never re-enables; enabling happens solely in EnableOkButton after
            // a selection.
            if (!_ctxItems.Any())
            {
                _okButton.IsEnabled = false;
            }
        }

        private void EnableOkButton()
        {
            _okButton.IsEnabled = true;
        }
    }
}
