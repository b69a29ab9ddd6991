/*
 * Shows and edits the web links attached to an ingredient. It reuses the view of the formula
 * link-values page. The grid is built once, and its rows are read live from Entity.LinkValues.
 * Add, edit and remove act directly on that collection and then call RefreshData to redraw the
 * grid. Add and edit open a link dialog, while remove asks for confirmation first.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using TranslateTokens = Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

[UseViewFrom(typeof(FormulaLinkValuesViewModel<>))]
public class IngredientLinkValuesViewModel : EditViewModelPartBase<Ingredient>
{
    private NorrorelGridContext<LinkValue> _linkValuesGridContext;

    private NorrorelMenuItemCollection _buttons;

    public override NorrorelTranslateToken DisplayToken => TranslateTokens.BestmixToken.Navigation_Links;

    public NorrorelGridContext<LinkValue> LinkValuesGridContext
    {
        get => _linkValuesGridContext;
        private set
        {
            if (Equals(_linkValuesGridContext, value)) return;
            _linkValuesGridContext = value;
            OnPropertyChanged();
        }
    }

    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;
        set
        {
            if (Equals(_buttons, value)) return;
            _buttons = value;
            OnPropertyChanged();
        }
    } 

    /// <summary>
    /// The null check keeps the grid and its buttons from being rebuilt when the page is
    /// initialised again.
    /// </summary>
    public override Task OnInitialized()
    {
        if (LinkValuesGridContext == null)
            BuildGrid();
        
        return Task.CompletedTask;
    }

    private void BuildGrid()
    {
        var gridContext = new NorrorelGridContext<LinkValue>();

        gridContext.AddFieldHyperLink(TranslateTokens.BestmixToken.Field_Link, x => x.Link).WithWidthInPixels(400);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description.Text).WithWidthInPixels(300);

        // A delegate is used rather than a copy, so RefreshData always shows the entity's current
        // list, including links just added or removed.
        gridContext.DynamicItems = () => Entity.LinkValues;

        // Column layout and filters are stored per user under the ingredient link grid key.
        gridContext.UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(
                UserSettingKey.Ingredient_Edit_LinkValuesGrid);

        gridContext.ShowAutoFilterRow = true;

        // Row double-click handler
        gridContext.RowDoubleClicked = async (LinkValue link) => { await EditLink(link); };

        // Edit acts on the single selected row. Remove acts on all selected rows and is also bound
        // to the Delete key. Both are always accessible.
        gridContext.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(TranslateTokens.BestmixToken.Button_EditLink, NorrorelImage.Edit,
                CommandBuilder.CreateAsync(async o => { await EditSelectedLink(); }), hasAccess: () => true),
            new NorrorelMenuButton(TranslateTokens.BestmixToken.Button_RemoveLinks, NorrorelImage.Delete,
                CommandBuilder.CreateAsync(async o =>
                    {
                        await RemoveSelectedLinks();
                    }, key: Key.Delete),
                hasAccess: () => true)
        };

        var buttons = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(TranslateTokens.BestmixToken.UiLabel_AddLink, NorrorelImage.CreateNew,
                CommandBuilder.CreateAsync(async o => { await AddLink(); }), hasAccess: () => true)
        };

        Buttons = buttons;

        LinkValuesGridContext = gridContext;
    }

    private async Task<bool> ShowLinkDialog(LinkEditDialogViewModel page)
    {
        var dialogResult = await DialogProvider.ShowDialog(page, this);

        return dialogResult;
    }

    /// <summary>
    /// The dialog gets no existing link (null) and the links already on the entity. Only when the
    /// dialog returns true is a new LinkValue built from its Link and Description, added, and the
    /// grid refreshed.
    /// </summary>
    private async Task AddLink()
    {
        var links = Entity.LinkValues.Select(x => x.Link);

        var page = new LinkEditDialogViewModel(null, links, TranslateTokens.BestmixToken.Navigation_Ingredient);

        var result = await ShowLinkDialog(page);

        if (result)
        {
            var newLink = new LinkValue
            {
                Link = page.Link, Description = page.Description
            };

            Entity.LinkValues.Add(newLink);

            LinkValuesGridContext.RefreshData();
        }
    }


    /// <summary>
    /// The null check covers a double-click or menu command with no selected row. On confirm, the
    /// existing LinkValue is changed in place rather than replaced.
    /// </summary>
    private async Task EditLink(LinkValue linkValue)
    {
        if (linkValue == null) return;

        var links = Entity.LinkValues.Select(x => x.Link);

        var page = new LinkEditDialogViewModel(linkValue, links, TranslateTokens.BestmixToken.Navigation_Ingredient);

        var result = await ShowLinkDialog(page);

        if (result)
        {
            linkValue.Link = page.Link;
            linkValue.Description = page.Description;

            LinkValuesGridContext.RefreshData();
        }
    }

    private async Task EditSelectedLink()
    {
        await EditLink(LinkValuesGridContext.SelectedItem);
    }

    private Task RemoveSelectedLinks()
    {
        // The selection is copied into a list first, so removing items from Entity.LinkValues does
        // not change the collection being looped over.
        var link = LinkValuesGridContext.SelectedItems?.Cast<LinkValue>().ToList();

        if (link == null || link.Count == 0)
            return Task.CompletedTask;

        var confirmation = DialogProvider.ShowMessageBox(this,
            TranslateTokens.BestmixToken.MsgBox_RemoveSelectedLinks,
            TranslateTokens.BestmixToken.MsgBox_RemoveSelectedLinksTitle, MsgBoxButton.YesNo,
            MsgBoxImage.Warning, false);

        // Only an explicit yes (true) removes links. A no or a null result leaves the list as it
        // is.
        if (confirmation != true)
            return Task.CompletedTask;

        foreach (var item in link)
        {
            Entity.LinkValues.Remove(item);
        }

        LinkValuesGridContext.RefreshData();

        // The work is synchronous, so a completed task is returned to satisfy the async command
        // signature.
        return Task.CompletedTask;
    }

}
