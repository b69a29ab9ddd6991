/*
 * A product picker dialog that reuses the generic select-from-list view and supplies a
 * product-specific select control. Almost all constructor arguments go to the base dialog. The
 * control is built here with fewer default columns, the caller's custom items and the folder-pane
 * flag, and it becomes SelectViewModel. In single-select mode, picking an item closes the dialog
 * at once. A default window size of 800 by 600 is registered for the dialog.
 */
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Common;

[UseViewFrom(typeof(SelectFromListDialogViewModel<>))]
public class SelectProductFromListControlDialogViewModel : SelectFromListDialogViewModel<ListProduct>
{
    public SelectProductFromListControlDialogViewModel(bool multiSelectMode,
       NorrorelFilter<ListProduct> filter,
       NorrorelGridContextItemsInvalidator<ListProduct> invalidator = null,
       IList<ListProduct> itemsOverride = null,
       IEnumerable<ISelection> selections = null,
       IEnumerable<IQueryDefinition> queryDefinitions = null,
       Func<int, Task<IEnumerable<int>>> queryExecutor = null,
       IEnumerable<int> preselectedIds = null,
       string focusedAutoFilterCell = null,
       bool hideSystemEntities = false,
       bool alwaysCanConfirm = false,
       IEnumerable<int> readonlySelectionIds = null,
       SelectGridOptions selectGridOptions = null,
       bool singleSelectWithLists = false,
       bool hideFolderNavigationPane = false
    ) : base(multiSelectMode, filter, invalidator, itemsOverride, selections, queryDefinitions, queryExecutor, preselectedIds, focusedAutoFilterCell, hideSystemEntities, alwaysCanConfirm, readonlySelectionIds, selectGridOptions, singleSelectWithLists)
    {
        // If the caller gives options, they are used unchanged; the list of columns is narrowed
        // only when no options are given.
        var options = selectGridOptions ?? new SelectGridOptions()
            // only select the columns we use to determine a unique product, or otherwise needed
            .WithOnlyHeaders(NorrorelTranslateToken.Field_Code, NorrorelTranslateToken.Field_Description,
                NorrorelTranslateToken.Field_ExtendedDescription, BestmixToken.Field_Customer, BestmixToken.Field_Site,
                NorrorelTranslateToken.Field_Version, BestmixToken.Field_Status);

        // The control gets the filter, selections and query arguments again, and receives the
        // custom items, column options and folder-pane flag through the context object.
        var selectViewModel = new SelectProductFromListControlViewModel(multiSelectMode, filter, selections: selections, queryDefinitions: queryDefinitions, queryExecutor: queryExecutor, dynamicFilterValues: null, selectContext: new SelectFromListContext<ListProduct>
        {
            CustomItems = itemsOverride,
            GridOptions = options,
            HideFolderNavigationPane = hideFolderNavigationPane
        });
        
        // in single select mode close the dialog as soon as an item is selected
        if (!multiSelectMode)
            selectViewModel.OnItemSelected = (_ =>
            {
                // Closes with true as the result as soon as an item is picked, without waiting for
                // a confirm button.
                CloseDialog(true);
            });
        // hide the funnel filter to save space in this context
        selectViewModel.HideFunnelFilter = true;

        // The dialog's view shows the control assigned here.
        SelectViewModel = selectViewModel;
        // set default size
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.SelectProductFromList_Dialog, 800, 600);
    }
}
