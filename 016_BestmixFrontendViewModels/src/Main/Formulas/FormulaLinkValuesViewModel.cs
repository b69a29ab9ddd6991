/*
 * Shows a formula's link values in a grid and lets the user add, edit and remove them.
 * OnInitialized builds the grid and the add button once. The grid pulls Entity.LinkValues through
 * a delegate, so it reads the entity current at refresh time. Add and edit open a
 * LinkEditDialogViewModel. Remove asks for confirmation first. Every confirmed change edits
 * Entity.LinkValues in place, refreshes the grid, then flags the LinkValues section of the
 * formula's change management as dirty.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public class FormulaLinkValuesViewModel<TFormula> : FormulaEditViewModelPartBase<TFormula>
            where TFormula : Formula
    {
        // Fields
        private NorrorelGridContext<LinkValue> _linkValuesGridContext;
        private NorrorelMenuItemCollection _buttons;

        // Properties
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Links;

        public NorrorelGridContext<LinkValue> LinkValuesGridContext
        {
            get => _linkValuesGridContext;
            private set
            {
                if (Equals(_linkValuesGridContext, value))
                    return;

                _linkValuesGridContext = value;
                OnPropertyChanged();
            }
        }

        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;
            set
            {
                if (Equals(_buttons, value))
                    return;

                _buttons = value;
                OnPropertyChanged();
            }
        }

        public override Task OnInitialized()
        {
            if (LinkValuesGridContext == null)
                BuildGrid();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the grid and the buttons locally and assigns them to the properties only at the
        /// end. The grid is assigned last, and it is the property OnInitialized checks.
        /// </summary>
        private void BuildGrid()
        {
            // Grid
            NorrorelGridContext<LinkValue> gridContext = new();

            gridContext.AddFieldHyperLink(BestmixToken.Field_Link, x => x.Link).WithWidthInPixels(400);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description.Text).WithWidthInPixels(300);

            // A delegate rather than a list snapshot, so a replaced Entity or an edited collection
            // shows up on the next RefreshData.
            gridContext.DynamicItems = () => Entity.LinkValues;
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_LinkValuesGrid);

            gridContext.ShowAutoFilterRow = true;
            // Double-clicking a row edits that row's link value directly. EditSelectedLink does
            // the same for the selected item when chosen from the context menu.
            gridContext.RowDoubleClicked = async (link) => await EditLink(link);

            gridContext.ContextMenuItems = new(
            [
                new NorrorelMenuButton(BestmixToken.Button_EditLink, NorrorelImage.Edit, CommandBuilder.CreateAsync(async o => await EditSelectedLink()!), () => true),
                new NorrorelMenuButton(BestmixToken.Button_RemoveLinks, NorrorelImage.Delete, CommandBuilder.CreateAsync(async o => await RemoveSelectedLinks()!, null, Key.Delete), () => true)
            ]);

            // Buttons on top of the grid
            NorrorelMenuItemCollection buttons = [];

            buttons.Add(
            [
                new NorrorelMenuButton(BestmixToken.UiLabel_AddLink, NorrorelImage.CreateNew, CommandBuilder.CreateAsync(async o => await AddLink()!), () => true)
            ]);

            Buttons = buttons;
            LinkValuesGridContext = gridContext;
        }

        private async Task<bool> ShowLinkDialog(LinkEditDialogViewModel page)
        {
            return await DialogProvider.ShowDialog(page, this);
        }

        private async Task AddLink()
        {
            // Lazily evaluated over the live collection, so the dialog sees the links as they are
            // when it enumerates them.
            IEnumerable<string> existingLinks = Entity.LinkValues.Select(x => x.Link);

            NorrorelTranslateToken _domainTypeToken = NorrorelDomainType.GetByType<TFormula>().TranslateToken;
            // Passing null instead of an existing LinkValue distinguishes adding from editing.
            LinkEditDialogViewModel page = new(null, existingLinks, _domainTypeToken);

            // The new value is created and added only when the dialog returns true, so a cancelled
            // dialog leaves the entity untouched.
            if (await ShowLinkDialog(page))
            {
                LinkValue linkValue = new()
                {
                    Link = page.Link,
                    Description = page.Description,
                };

                Entity.LinkValues.Add(linkValue);

                LinkValuesGridContext.RefreshData();
                MakeDirty();
            }
        }

        private async Task EditLink(LinkValue? linkValue)
        {
            // A double-click or menu command with no row selected passes null and does nothing.
            if (linkValue == null)
                return;

            // Includes the link being edited, since nothing filters it out.
            IEnumerable<string> existingLinks = Entity.LinkValues.Select(x => x.Link);

            NorrorelTranslateToken _domainTypeToken = NorrorelDomainType.GetByType<TFormula>().TranslateToken;
            LinkEditDialogViewModel page = new(linkValue, existingLinks, _domainTypeToken);

            if (await ShowLinkDialog(page))
            {
                // Updates the instance already held in Entity.LinkValues, so no list replacement
                // is needed before refreshing the grid.
                linkValue.Link = page.Link;
                linkValue.Description = page.Description;

                LinkValuesGridContext.RefreshData();
                MakeDirty();
            }
        }

        private async Task EditSelectedLink()
        {
            await EditLink(LinkValuesGridContext.SelectedItem);
        }

        private Task RemoveSelectedLinks()
        {
            // ToList copies the selection. The loop below then iterates a separate list while
            // removing items from Entity.LinkValues.
            List<LinkValue>? linksToRemove = LinkValuesGridContext.SelectedItems?.Cast<LinkValue>().ToList();
            if (linksToRemove == null || linksToRemove.Count == 0)
                return Task.CompletedTask;

            // Any result other than true, including No and the default Cancel, leaves the links
            // unchanged.
            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedLinks, BestmixToken.MsgBox_RemoveSelectedLinksTitle, 
                MsgBoxButton.YesNoCancel, MsgBoxImage.Exclamation, defaultButton: MsgBoxResult.Cancel ) != true)
                return Task.CompletedTask;

            foreach (LinkValue linkValue in linksToRemove!)
                Entity.LinkValues.Remove(linkValue);

            LinkValuesGridContext.RefreshData();
            MakeDirty();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Marks only the LinkValues part of the formula's changes as dirty. It is called after
        /// every add, edit and removal.
        /// </summary>
        private void MakeDirty()
        {
            Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.LinkValues);
        }
    }
}
