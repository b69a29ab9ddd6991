/*
 * Runs the grid where a user copies recipes together with their included sub-recipes.
 * CreateGridContext builds the columns and context menu and stores the row collection, and the
 * cell handlers below react to edits by recomputing each row's action and validity. A row's state
 * comes from a server lookup by recipe domain key (code, site, customer, version) in
 * UpdateRowState, read together with the auto-generate-code flag. Rows that share a RecipeId are
 * one recipe included in several places, so most edits are mirrored onto them, and copy and
 * customer choices also travel up to ancestor rows and down to sub-recipes. CreateGridContext must
 * run before any handler, and InitializeCollections before any customer change, because those read
 * the rows and customer lists they store.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Security;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Copy;
using System.Windows.Input;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Holds per-grid state, so one instance serves one copy grid; the handlers registered in the
    /// grid context are bound to this instance and its stored rows.
    /// </summary>
    public class CopyRecipesWithIncludesHelper
    {
        /// <summary>
        /// Host view model; supplies the command builder, API calls, permission checks and dialogs
        /// used throughout.
        /// </summary>
        private readonly ViewModelBase _viewModelBase;
        /// <summary>
        /// Set only by AutoGenerateCodeForIncludedChanged and read by UpdateRowState to choose
        /// which rule computes a row's action; false until that method is called.
        /// </summary>
        private bool _isCodeAutoGenerationSelected;
        /// <summary>
        /// The same collection the grid shows as Items, so rows removed here by
        /// LoadRecipeInitialData also leave the grid. Null until CreateGridContext runs.
        /// </summary>
        private NorrorelObservableCollection<CopyRecipeDto> _copyItems;
        /// <summary>
        /// Snapshot of every row's InitialRecipeDomainKey taken when the grid is built; later edits
        /// do not change it. UpdateRowStateWhenCodeIsEditable uses it to tell a key that was in the
        /// initial tree from one typed in later.
        /// </summary>
        private HashSet<string> _domainKeysOfInitialIncludedSubRecipes;

        public CopyRecipesWithIncludesHelper(ViewModelBase viewModelBase)
        {
            _viewModelBase = viewModelBase;
        }

        #region Grid context

        /// <summary>
        /// Builds one of two layouts. For a copy to a new version with sub-recipes most columns are
        /// plain labels, only the customer (for customer-specific copies) and the version
        /// information can change, and no context menu is added. Otherwise code, descriptions and
        /// lookups are editable per row and a Set all menu is attached. Either way the rows are
        /// stored for the handlers before the context is returned.
        /// </summary>
        public NorrorelGridContext<CopyRecipeDto> CreateGridContext(CopyRecipesWithIncludesHelperDto copyRecipesWithIncludesHelperDto)
        {
            // Read here to decide whether the status and version columns appear.
            var applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

            var gridContext = new NorrorelGridContext<CopyRecipeDto>();
            // Copy checkbox; a change runs OnCopyCheckBoxChanged, and SetCopyStatusForParents
            // locks it on ancestors that a copied child forces to be copied.
            gridContext
                .AddFieldCheckBox(BestmixToken.UiLabel_Copy, x => x.Copy, true, OnCopyCheckBoxChanged)
                .WithDynamicIsReadonly<CopyRecipeDto>(x => x.IsCopyReadOnly);
            // Shows Ok when IsValid holds and Cancel otherwise; the tooltip binds to the row's
            // Tooltip, which the handlers refresh with NotifyOfPropertyChange after state updates.
            gridContext
                .AddFieldImageBoolean(NorrorelTranslateToken.Field_Result, x => x.IsValid, NorrorelImage.Ok, NorrorelImage.Cancel)
                .WithDynamicTooltipBindingPath<CopyRecipeDto>(x => x.Tooltip.TokenTranslatedValue)
                .WidthInPixels = 60;
            gridContext
                .AddFieldLabel(NorrorelTranslateToken.Field_Action, x => x.Action.TranslateToken.TokenTranslatedValue);

            // In this layout code, description, folder, status, template, animal type and site are
            // shown as labels only.
            if (copyRecipesWithIncludesHelperDto.IsCopyToNewVersionWithSubRecipes)
            {
                gridContext
                    .AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
                gridContext
                    .AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
                gridContext
                    .AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
                    .WithIsVisible(false);
                gridContext
                    .AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder.DescriptionOrNoDescription);
                if (applicationSettings.UseRecipeStatuses)
                {
                    gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription)
                        .WithIsVisible(false);
                }
                gridContext
                    .AddFieldLabel(BestmixToken.Field_Template, x => x.Template.DescriptionOrNoDescription);
                gridContext
                    .AddFieldLabel(BestmixToken.Field_AnimalType, x => x.AnimalType.DescriptionOrNoDescription);
                gridContext
                    .AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
                // Customer stays editable here because SetCustomer recomputes the version of
                // copy-to-new-version rows whenever the customer changes.
                if (copyRecipesWithIncludesHelperDto.CopyMethod == CopyMethod.CopyToNewCustomerSpecific)
                {
                    // The lookup filter keeps the base customer (-1) out of the choices, while the
                    // clear button and null input let the user go back to it, since SetCustomer
                    // stores a null customer as -1.
                    gridContext
                        .AddFieldForeignKeyLookup(_viewModelBase, BestmixToken.Field_Customer, x => x.Customer, x => x.PossibleCustomers, SetCustomer)
                        .WithLookupFilter<ListCustomer>(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEqual, -1)
                        .WithShowClearButton(true).WithAllowNullInput(true).WithIsRequired(false)
                        .WithDecorator<CopyRecipeDto>(DecorateCustomer)
                        .WithDynamicIsReadonly<CopyRecipeDto>(x => x.IsCustomerReadOnly);
                }
                else
                {
                    gridContext
                        .AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
                }
                // Both versions are read-only; the new one changes when SetCustomer recomputes it.
                gridContext
                    .AddFieldNumeric(BestmixToken.Field_OldVersion, x => x.OldVersion, false);
                gridContext
                    .AddFieldNumeric(BestmixToken.Field_NewVersion, x => x.Version, false);
                // Version information edits are mirrored to rows of the same recipe by
                // OnMultiLanguageFieldChanged.
                gridContext
                    .AddFieldMultiLanguage(NorrorelTranslateToken.Field_VersionInformation, x => x.VersionInformation, true, OnMultiLanguageFieldChanged);

                // Uses its own user-settings key, separate from the one the other layout saves.
                gridContext.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_CopyWithSubRecipesToNewVersion);
            }
            else
            {
                // With a code placeholder the generated code is shown read-only and greyed on
                // copied rows; otherwise the code is typed by hand.
                if (copyRecipesWithIncludesHelperDto.IsCodePlaceholderFieldVisible)
                {
                    gridContext
                        .AddFieldLabel(NorrorelTranslateToken.Field_GeneratedCode, x => x.AutoGeneratedCode)
                        .WithDecorator(DecorateGrey);
                }
                else
                {
                    // At most 20 characters; DecorateRed flags blank values, and rows copied to a
                    // new version cannot change their code.
                    gridContext
                        .AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Code, true, OnCodeChanged)
                        .WithDecorator(DecorateRed)
                        .WithMaxLength(20)
                        .WithDynamicIsReadonly<CopyRecipeDto>(x => x.IsCopyToNewVersion);
                }
                // Edits are mirrored to rows of the same recipe; the field is locked while the row
                // is not copied.
                gridContext
                    .AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.Description, true, OnMultiLanguageFieldChanged)
                    .WithMaxLength(100)
                    .WithDynamicIsReadonly<CopyRecipeDto>(x => x.IsNotCopy);
                gridContext
                    .AddFieldMultiLanguage(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription, true, OnMultiLanguageFieldChanged)
                    .WithIsVisible(false)
                    .WithMaxLength(200)
                    .WithDynamicIsReadonly<CopyRecipeDto>(x => x.IsNotCopy);

                // Required: DecorateFolder flags an Id of 0, and SetFolder mirrors the choice to
                // rows of the same recipe.
                gridContext
                    .AddFieldForeignKeyLookup(_viewModelBase, NorrorelTranslateToken.Field_Folder, x => x.Folder, x => x.PossibleFolders, SetFolder)
                    .WithIsRequired(true)
                    .WithDynamicIsReadonly<CopyRecipeDto>(x => x.IsRowReadOnly)
                    .WithDecorator<CopyRecipeDto>(DecorateFolder);
                if (applicationSettings.UseRecipeStatuses)
                {
                    gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription)
                        .WithIsVisible(false);
                }
                // Only templates whose DomainSubTypeName equals the row's own are offered.
                gridContext
                    .AddFieldForeignKeyLookup(_viewModelBase, BestmixToken.Field_Template, x => x.Template, x => x.PossibleTemplates, SetTemplate)
                    .WithDynamicLookupFilter<ListRecipeTemplate, CopyRecipeDto>(NorrorelBooleanOperator.And, x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, x => x.DomainSubTypeName)
                    .WithDynamicIsReadonly<CopyRecipeDto>(x => x.IsTemplateReadOnly)
                    .WithDecorator<CopyRecipeDto>(DecorateTemplate);
                gridContext
                    .AddFieldForeignKeyLookup(_viewModelBase, BestmixToken.Field_AnimalType, x => x.AnimalType, x => x.PossibleAnimalTypes, SetAnimalType)
                    .WithDynamicIsReadonly<CopyRecipeDto>(x => x.IsRowReadOnly)
                    .WithDecorator<CopyRecipeDto>(DecorateAnimalType);
                // Site changes go through SetSite, which reruns the domain key lookup because the
                // site is part of the key; the base entry with Id -1 is filtered out.
                gridContext
                    .AddFieldForeignKeyLookup(_viewModelBase, BestmixToken.Field_Site, x => x.Site, x => x.PossibleSites, SetSite)
                    .WithLookupFilter<ListSite>(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEqual, -1)
                    .WithDecorator<CopyRecipeDto>(DecorateSite)
                    .WithDynamicIsReadonly<CopyRecipeDto>(x => x.IsSiteReadOnly);
                // Same customer column as in the version layout, only for customer-specific
                // copies.
                if (copyRecipesWithIncludesHelperDto.CopyMethod == CopyMethod.CopyToNewCustomerSpecific)
                {
                    gridContext
                        .AddFieldForeignKeyLookup(_viewModelBase, BestmixToken.Field_Customer, x => x.Customer, x => x.PossibleCustomers, SetCustomer)
                        .WithLookupFilter<ListCustomer>(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEqual, -1)
                        .WithShowClearButton(true).WithAllowNullInput(true).WithIsRequired(false)
                        .WithDecorator<CopyRecipeDto>(DecorateCustomer)
                        .WithDynamicIsReadonly<CopyRecipeDto>(x => x.IsCustomerReadOnly);
                }
                // Version column only when recipe versions are enabled in the application
                // settings.
                if (applicationSettings.UseRecipeVersions)
                {
                    gridContext
                        .AddFieldNumeric(NorrorelTranslateToken.Field_Version, x => x.Version, false);
                }

                gridContext.UserSettings =
                    CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_CopyWithSubRecipes_Grid_V1);
                // Only this layout gets the Set all context menu.
                gridContext.ContextMenuItems = CreateContextMenuButtons(gridContext, copyRecipesWithIncludesHelperDto.CopyMethod);
            }

            // Security-blocked rows stay visible in the grid.
            gridContext.HideEntitiesBlockedBySecurity = false;
            gridContext.IsHierarchical = true;
            gridContext.AllowCopyColumnTo = false;

            // Stored here because every handler below searches _copyItems; the initial key set is
            // taken from the rows as they arrive, and the collection expression collapses
            // duplicate keys.
            _copyItems = copyRecipesWithIncludesHelperDto.CopyRecipeDtos;
            _domainKeysOfInitialIncludedSubRecipes = [.. _copyItems.Select(x => x.InitialRecipeDomainKey)];
            gridContext.Items = copyRecipesWithIncludesHelperDto.CopyRecipeDtos;

            return gridContext;
        }
        #endregion

        #region Context Menu
        /// <summary>
        /// Set all is bound to Ctrl+S; CanSetAll is evaluated against the selected column, so the
        /// command is only enabled on the lookup columns SetAll handles.
        /// </summary>
        private NorrorelMenuItemCollection CreateContextMenuButtons(INorrorelGridContext gridContext, CopyMethod copyMethod)
        {
            var setAllKeyGesture = _viewModelBase.CommandBuilder.CreateAsync(
                _ => SetAll(gridContext),
                _ => CanSetAll(gridContext, copyMethod),
                Key.S, ModifierKeys.Control);

            var contextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, setAllKeyGesture),
            };

            return contextMenuItems;
        }
        /// <summary>
        /// True only when the selected column is folder, template, animal type or site, or customer
        /// when the copy method is anything other than CopyToNew. A null context or no selected
        /// column gives false through the null-conditional chain.
        /// </summary>
        private bool CanSetAll(INorrorelGridContext gridContext, CopyMethod copyMethod)
        {
            var disableForCopyToNew = copyMethod != CopyMethod.CopyToNew;
            if (gridContext?.SelectedColumn?.HeaderTokenName == BestmixToken.Field_Customer.TokenName && disableForCopyToNew)
            {
                return true;
            }
            if (gridContext?.SelectedColumn?.HeaderTokenName == NorrorelTranslateToken.Field_Folder.TokenName)
            {
                return true;
            }
            if (gridContext?.SelectedColumn?.HeaderTokenName == BestmixToken.Field_Template.TokenName)
            {
                return true;
            }
            if (gridContext?.SelectedColumn?.HeaderTokenName == BestmixToken.Field_AnimalType.TokenName)
            {
                return true;
            }
            return gridContext?.SelectedColumn?.HeaderTokenName == BestmixToken.Field_Site.TokenName;
        }
        /// <summary>
        /// Copies the selected row's value in the selected column to every row that can take it:
        /// the column must be editable on that row and the value must be among that row's possible
        /// values. Example: with folder F on the selected row, a row whose PossibleFolders lacks F
        /// keeps its own folder.
        /// </summary>
        private async Task SetAll(INorrorelGridContext gridContext)
        {
            var rowItem = gridContext.SelectedItem as CopyRecipeDto;
            var fieldName = gridContext.SelectedColumn.HeaderTokenName;

            if (fieldName is "Field_Customer" or "Field_Folder" or "Field_Template" or "Field_AnimalType" or "Field_Site")
            {
                // Includes the selected row itself; for folder, template, animal type and site the
                // Set methods return early when the Id already matches, so that row is left as is.
                List<CopyRecipeDto> allRows = gridContext.Items.OfType<CopyRecipeDto>().ToList();
                if (allRows.IsNullOrEmpty())
                {
                    return;
                }

                switch (fieldName)
                {
                    case "Field_Customer":
                        // Customer is applied to main recipes only, through
                        // SetCustomerForMainAndIncluded, which also sets it on every row under
                        // each of them.
                        var customer = rowItem.Customer;
                        await allRows
                            .Where(x => !x.IsCustomerReadOnly && x.PossibleCustomers.Contains(customer) && x.IsMainRecipe)
                            .ForEachAsync(async x => await SetCustomerForMainAndIncluded(x, customer));
                        break;
                    case "Field_Folder":
                        var folder = rowItem.Folder;
                        await allRows
                            .Where(x => !x.IsRowReadOnly && x.PossibleFolders.Contains(folder))
                            .ForEachAsync(async x => await SetFolder(x, folder));
                        break;
                    case "Field_Template":
                        var template = rowItem.Template;
                        await allRows
                            .Where(x => !x.IsTemplateReadOnly && x.PossibleTemplates.Contains(template))
                            .ForEachAsync(async x => await SetTemplate(x, template));
                        break;
                    case "Field_AnimalType":
                        var animalType = rowItem.AnimalType;
                        await allRows
                            .Where(x => !x.IsRowReadOnly && x.PossibleAnimalTypes.Contains(animalType))
                            .ForEachAsync(async x => await SetAnimalType(x, animalType));
                        break;
                    case "Field_Site":
                        var site = rowItem.Site;
                        await allRows
                            .Where(x => !x.IsSiteReadOnly && x.PossibleSites.Contains(site))
                            .ForEachAsync(async x => await SetSite(x, site));
                        break;
                    default:
                        // The outer check already limits fieldName to the five cases above.
                        throw new Exception("Unsupported fieldName");
                }
                // Tooltips depend on the new state; RefreshData then redraws the grid after the
                // bulk change.
                foreach (var row in allRows)
                {
                    row.NotifyOfPropertyChange(nameof(row.Tooltip));
                }
                gridContext.RefreshData();
            }
        }
        #endregion

        #region Cell changed handlers
        /// <summary>
        /// Order matters: the customer is restored before UpdateRowState so the domain key lookup
        /// uses it, and ancestors are updated after the row's own state and security selections.
        /// </summary>
        private async Task OnCopyCheckBoxChanged(RowCellValue arg)
        {
            var copyDto = (CopyRecipeDto)arg.CurrentRow;
            var copyChecked = (bool)arg.CellValue;
            // IsNotCopy locks the description fields of an uncopied row.
            copyDto.IsNotCopy = !copyChecked;

            RestoreCustomerForInitialCustomerSpecificSubRecipe(copyDto, copyChecked);

            await UpdateRowState(copyDto);

            // An unchecked row goes back to its original foreign keys after its state has been
            // recomputed.
            if (!copyChecked)
            {
                copyDto.ResetToOriginalForeignKeys();
            }
            copyDto.UpdateSecurityPropertySelections(this);

            await SetCopyStatusForParents(copyDto, copyChecked);

            #region Update copy for multiple included
            // Rows with the same RecipeId but another DomainKey are the same recipe included
            // elsewhere in the tree; they take over the copy flags, customer and row state without
            // a lookup of their own, and their own ancestors are updated as well.
            var includedRows = _copyItems.Where(c => c.DomainKey != copyDto.DomainKey && c.RecipeId == copyDto.RecipeId).ToList();
            if (includedRows.Any())
            {
                foreach (var dto in includedRows)
                {
                    dto.Copy = copyDto.Copy;
                    dto.IsNotCopy = copyDto.IsNotCopy;
                    dto.CustomerId = copyDto.CustomerId;
                    dto.AssignRowStateForMultipleIncluded(copyDto);
                    dto.UpdateSecurityPropertySelections(this);

                    await SetCopyStatusForParents(dto, copyChecked);
                }
            }
            #endregion
        }
        /// <summary>
        /// Validates the edited code and, if it is valid, reruns the lookup; the code and the
        /// resulting state are then copied to rows of the same recipe. Only CurrentRow is read, so
        /// a RowCellValue with a null cell value, as ExecuteCodeAutoGeneration builds, works too.
        /// </summary>
        public async Task OnCodeChanged(RowCellValue rowCellValue)
        {
            var currentRow = rowCellValue.CurrentRow;
            if (currentRow is CopyRecipeDto row)
            {
                await VerifyCode(row);
                #region Update copy for multiple included
                var includedRows = _copyItems.Where(c => c.DomainKey != row.DomainKey && c.RecipeId == row.RecipeId).ToList();
                if (includedRows.Any())
                {
                    foreach (var dto in includedRows)
                    {
                        dto.Code = row.Code;
                        dto.AssignRowStateForMultipleIncluded(row);
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// Only mirrors description, extended description and version information to rows of the
        /// same recipe; there is no lookup, as none of these fields is part of the domain key.
        /// </summary>
        private Task OnMultiLanguageFieldChanged(RowCellValue rowCellValue)
        {
            var currentRow = rowCellValue.CurrentRow;
            if (currentRow is CopyRecipeDto row)
            {
                #region Update copy for multiple included
                var includedRows = _copyItems.Where(c => c.DomainKey != row.DomainKey && c.RecipeId == row.RecipeId).ToList();
                if (includedRows.Any())
                {
                    foreach (var dto in includedRows)
                    {
                        dto.Description = row.Description;
                        dto.ExtendedDescription = row.ExtendedDescription;
                        dto.VersionInformation = row.VersionInformation;
                    }
                }
                #endregion
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Folder is not part of the domain key, so no row state is recomputed; the Id check skips
        /// rows that already have this folder.
        /// </summary>
        private Task SetFolder(CopyRecipeDto row, ListFolder folder)
        {
            if (row.FolderId != folder.Id)
            {
                row.FolderId = folder.Id;

                #region Update copy for multiple included
                var includedRows = _copyItems.Where(c => c.DomainKey != row.DomainKey && c.RecipeId == row.RecipeId).ToList();
                if (includedRows.Any())
                {
                    foreach (var dto in includedRows)
                    {
                        dto.FolderId = row.FolderId;
                    }
                }
                #endregion
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same pattern as SetFolder: the template is not in the domain key, so only the Id is set
        /// and mirrored.
        /// </summary>
        private Task SetTemplate(CopyRecipeDto row, ListRecipeTemplate template)
        {
            if (row.TemplateId != template.Id)
            {
                row.TemplateId = template.Id;
                #region Update copy for multiple included
                var includedRows = _copyItems.Where(c => c.DomainKey != row.DomainKey && c.RecipeId == row.RecipeId).ToList();
                if (includedRows.Any())
                {
                    foreach (var dto in includedRows)
                    {
                        dto.TemplateId = row.TemplateId;
                    }
                }
                #endregion
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Same pattern as SetFolder for the animal type.
        /// </summary>
        private Task SetAnimalType(CopyRecipeDto row, ListAnimalType animalType)
        {
            if (row.AnimalTypeId != animalType.Id)
            {
                row.AnimalTypeId = animalType.Id;
                #region Update copy for multiple included
                var includedRows = _copyItems.Where(c => c.DomainKey != row.DomainKey && c.RecipeId == row.RecipeId).ToList();
                if (includedRows.Any())
                {
                    foreach (var dto in includedRows)
                    {
                        dto.AnimalTypeId = row.AnimalTypeId;
                    }
                }
                #endregion
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Site is part of the domain key, so the lookup is rerun for this row; mirrored rows take
        /// over its resulting state instead of running their own lookup.
        /// </summary>
        private async Task SetSite(CopyRecipeDto row, ListSite site)
        {
            if (row.SiteId == site.Id)
            {
                return;
            }

            row.SiteId = site.Id;

            await UpdateRowState(row);
            #region Update copy for multiple included
            var includedRows = _copyItems.Where(c => c.DomainKey != row.DomainKey && c.RecipeId == row.RecipeId).ToList();
            if (includedRows.Any())
            {
                foreach (var dto in includedRows)
                {
                    dto.SiteId = row.SiteId;
                    dto.AssignRowStateForMultipleIncluded(row);
                }
            }
            #endregion
        }
        #endregion

        #region Customer
        public bool SettingCustomer { get; set; } = false; // To prevent simultaneous executions from the several triggers
        /// <summary>
        /// Sets a row's customer and carries the effect through the tree: a new version for
        /// copy-to-new-version rows, the row's own state, mirrored rows, base-customer ancestors
        /// and sub-recipes, then product master validation. The flag is taken after the wait loop
        /// ends, even when it ended by timeout.
        /// </summary>
        private async Task SetCustomer(CopyRecipeDto row, ListCustomer customer)
        {
            var retryTimeout = 0; // If more than 10 retries (5 seconds), just continue
            while (SettingCustomer && retryTimeout++ < 10)  // Wait for other executions to finish
            {
                await Task.Delay(500);
            }

            SettingCustomer = true;

            // The version lookup uses code, site, customer and version, so a new customer can give
            // a different version; the helper fills Version and FormulaMasterGuid on the temporary
            // Recipe, and both are copied to the row.
            if (row.IsCopyToNewVersion)
            {
                var recipeForDomainKey = new Recipe
                {
                    Code = row.Code,
                    SiteId = row.SiteId,
                    CustomerId = customer?.Id ?? -1,
                    Version = row.Version,
                };
                await CopyToNewVersionHelper.SetNextRecipeVersion(_viewModelBase, recipeForDomainKey, null);
                row.Version = recipeForDomainKey.Version;
                row.FormulaMasterGuid = recipeForDomainKey.FormulaMasterGuid;
            }

            // A null customer is stored as -1, the base customer, and not as 0. The version lookup
            // above uses the same value for "no customer".
            row.CustomerId = customer?.Id ?? -1;
            // Set copy state for current row
            await UpdateRowState(row);
            // Only a real customer (Id above 0) resets the foreign keys; the base customer -1
            // keeps the current selections.
            if (row.CustomerId > 0)
            {
                row.ResetToOriginalForeignKeys();
            }
            // Called after CustomerId is set, so the row sees the new customer when this helper is
            // passed in.
            row.UpdateSecurityPropertySelections(this);

            #region Update copy for multiple included
            // Each mirrored row takes the customer and this row's state, then pushes the customer
            // up to base-customer ancestors and down to its own sub-recipes, because its place in
            // the tree differs from this row's.
            var includedRows = _copyItems.Where(c => c.DomainKey != row.DomainKey && c.RecipeId == row.RecipeId).ToList();
            if (includedRows.Any())
            {
                foreach (var dto in includedRows)
                {
                    dto.CustomerId = customer?.Id ?? -1;
                    dto.AssignRowStateForMultipleIncluded(row);
                    dto.UpdateSecurityPropertySelections(this);

                    await SetCustomerStatusForParents(dto);

                    if (dto.IsMainRecipe)
                    {
                        await SetCustomerForMainIncludedSubRecipes(dto);
                    }
                    else
                    {
                        await SetCustomerForIncludedSubRecipes(dto);
                    }
                }
            }
            #endregion

            // Main recipes update every row listed under them by MainRecipeId; other rows only
            // affect their children.
            if (row.IsMainRecipe)
            {
                await SetCustomerForMainIncludedSubRecipes(row);
            }
            else
            {
                await SetCustomerForIncludedSubRecipes(row);
            }
            // Product master validation reruns the lookup as well, so the row's final state is
            // computed with the final customer.
            await VerifyProductMasterCreation(row);

            SettingCustomer = false;
        }

        /// <summary>
        /// Walks from the row's parent up to the root. Checking a row forces every ancestor to be
        /// copied with a locked checkbox; unchecking unlocks ancestors until one still has a
        /// checked child. Example: main A &gt; B &gt; C; checking C copies and locks B, then A;
        /// unchecking C while B's other child D is still copied stops at B.
        /// </summary>
        private async Task SetCopyStatusForParents(CopyRecipeDto dto, bool copyChecked)
        {
            if (dto.ParentId != null)
            {
                var parentKey = dto.ParentHierarchicalKey;
                do
                {
                    if (!copyChecked)   // If something got unchecked, see if there is still at least one child checked 
                    {
                        if (_copyItems.Any(x => x.ParentHierarchicalKey == parentKey && x.Copy))
                        {
                            return;
                        }
                    }
                    // First throws when no row has this key, so every ParentHierarchicalKey must
                    // match a row in _copyItems.
                    var parent = _copyItems.First(c => c.HierarchicalKey == parentKey);
                    if (copyChecked)
                    {
                        // Assigns true to both Copy and IsCopyReadOnly; the parent then gets its
                        // customer restored and its own lookup.
                        parent.Copy = parent.IsCopyReadOnly = true;
                        RestoreCustomerForInitialCustomerSpecificSubRecipe(parent, true);
                        await UpdateRowState(parent);
                        parent.UpdateSecurityPropertySelections(this);
                    }
                    else
                    {
                        // Unchecking a child never unchecks the parent; it only unlocks the
                        // checkbox, except on main recipes, which stay locked.
                        parent.IsCopyReadOnly = parent.IsMainRecipe;
                    }
                    parentKey = parent.ParentHierarchicalKey;
                } while (parentKey != null);
            }
        }

        /// <summary>
        /// When the row has a non-base customer, every base-customer ancestor up to the root takes
        /// that customer and recomputes its state and sub-recipes. Example: C with customer 7 under
        /// B (base) under A (customer 3) gives B customer 7 and leaves A on 3.
        /// </summary>
        private async Task SetCustomerStatusForParents(CopyRecipeDto dto)
        {
            if (dto.CustomerId != -1 && dto.ParentHierarchicalKey != null)    // 1. Set parent customer to 'private' if current is not base
            {
                var parentKey = dto.ParentHierarchicalKey;
                // The do/while reads ParentHierarchicalKey before it checks for null. Rows
                // without a parent are skipped by the condition above.
                do
                {
                    // First throws when no row has this key, as in SetCopyStatusForParents.
                    var parent = _copyItems.First(c => c.HierarchicalKey == parentKey);
                    if (parent.CustomerId == -1)    // If the current row is not base and the parent is base customer, set parent private customer to current
                    {
                        parent.CustomerId = dto.CustomerId;
                        await UpdateRowState(parent);
                        parent.UpdateSecurityPropertySelections(this);
                        if (parent.IsMainRecipe)
                        {
                            await SetCustomerForMainIncludedSubRecipes(parent);
                        }
                        else
                        {
                            await SetCustomerForIncludedSubRecipes(parent);
                        }

                    }
                    // The walk continues past ancestors that already had a customer, so a base
                    // ancestor higher up is still updated.
                    parentKey = parent.ParentHierarchicalKey;
                } while (parentKey != null);
            }
        }

        /// <summary>
        /// A sub-recipe that was not general at the start gets a customer back when it is checked
        /// while on base (-1): the first entry of its PossibleCustomers. First throws when that
        /// list is empty.
        /// </summary>
        private static void RestoreCustomerForInitialCustomerSpecificSubRecipe(CopyRecipeDto dto, bool copyChecked)
        {
            if (!dto.IsInitialGeneralSubRecipe && copyChecked && dto.CustomerId == -1)
            {
                dto.CustomerId = dto.PossibleCustomers.First().Id;
            }
        }
        #endregion

        #region Row state validation
        /// <summary>
        /// Stores whether the row's template allows product master creation under the current
        /// permissions and settings, then reruns UpdateRowState.
        /// </summary>
        private async Task VerifyProductMasterCreation(CopyRecipeDto row)
        {
            var applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
            row.IsProductMasterCreationValid = RecipeProductMasterValidationHelper.ValidateProductMasterCreation(row.TemplateId, _viewModelBase.Permissions, applicationSettings);
            await UpdateRowState(row);
        }

        /// <summary>
        /// An invalid code skips the server lookup: the row is marked invalid directly and keeps
        /// its previous Action.
        /// </summary>
        private async Task VerifyCode(CopyRecipeDto row)
        {
            if (IsValidCode(row.Code))
            {
                row.IsCodeInValid = false;
                await UpdateRowState(row);
            }
            else
            {
                row.IsDomainKeyValid = false;
                row.IsCodeInValid = true;
            }
        }

        /// <summary>
        /// Computes Action and IsDomainKeyValid for one row. A blocked row is released instead: the
        /// flag clears, the action becomes NoAction and the key counts as valid, with no lookup.
        /// Otherwise the recipe with the row's code, site, customer and version is fetched, asking
        /// only for description, extended description and version; a null recipe means no recipe
        /// has that key.
        /// </summary>
        public async Task UpdateRowState(CopyRecipeDto row)
        {
            if (row.IsBlocked)
            {
                row.IsBlocked = false;
                row.Action = ReplaceSubRecipeAction.NoAction;
                row.IsDomainKeyValid = true;
                return;
            }

            var result = await _viewModelBase.ExecuteFunction(
                NorrorelApiFunction.GetByDomainKey,
                new Recipe(),
                new FunctionArgument()
                    .WithStringList(["Description", "ExtendedDescription", "Version"])
                    .WithJsonObject(new NorrorelDomainKey(
                        new Recipe {
                            Code = row.Code, 
                            SiteId = row.SiteId, 
                            CustomerId = row.CustomerId,
                            Version = row.Version
                        })));
            var recipe = result.Result.Json.FromJson<Recipe>();

            // The two rules differ on uncopied rows: with generated codes they just get NoAction,
            // while an editable code may point at an existing recipe to include instead.
            if (_isCodeAutoGenerationSelected)
            {
                UpdateRowStateWhenAutoGenerateCode(row, recipe);
            }
            else
            {
                UpdateRowStateWhenCodeIsEditable(row, recipe);
            }
        }
        /// <summary>
        /// Copied rows create a recipe and uncopied rows do nothing. IsDomainKeyValid holds only
        /// when no recipe has the key, for both. Example: a copied row whose code, site, customer
        /// and version match an existing recipe gets Create with an invalid key.
        /// </summary>
        private void UpdateRowStateWhenAutoGenerateCode(CopyRecipeDto row, Recipe recipe)
        {
            row.Action = row.Copy ? ReplaceSubRecipeAction.Create : ReplaceSubRecipeAction.NoAction;
            row.IsDomainKeyValid = recipe == null;
            if (row.Copy)
            {
                // Create permission is only checked for rows that will be created.
                row.BlockedBySecurity = !HasPermissionToCreateRecipe(row);
            }
            row.NotifyOfPropertyChange(nameof(row.Tooltip));
        }

        /// <summary>
        /// Copied rows follow the same rule as in generated-code mode. An uncopied row refers to an
        /// existing recipe: if none is found or it cannot be read, the key is invalid and the
        /// action is Replace; a key from the initial tree needs no action; any other key replaces
        /// the sub-recipe and the rows of this recipe take over its data.
        /// </summary>
        private void UpdateRowStateWhenCodeIsEditable(CopyRecipeDto row, Recipe recipe)
        {
            if (row.Copy)
            {
                row.Action = ReplaceSubRecipeAction.Create;
                row.IsDomainKeyValid = recipe == null;
                row.BlockedBySecurity = !HasPermissionToCreateRecipe(row);
                row.NotifyOfPropertyChange(nameof(row.Tooltip));
                return;
            }

            // Without read permission the existing recipe counts the same as a missing one.
            if (recipe == null || !_viewModelBase.Permissions.HasDataPermission(recipe, EntityPermission.Read))
            {
                row.IsDomainKeyValid = false;
                row.Action = ReplaceSubRecipeAction.Replace;
                return;
            }

            row.IsDomainKeyValid = true;
            // The row's current key is matched against the keys the rows had when the grid was
            // built.
            if (_domainKeysOfInitialIncludedSubRecipes.Contains(row.RecipeDomainKey))
            {
                row.Action = ReplaceSubRecipeAction.NoAction;
            }
            else
            {
                row.Action = ReplaceSubRecipeAction.Replace;
                LoadRecipeInitialData(row, recipe);
            }
        }

        /// <summary>
        /// Builds a Recipe from the row's key fields, status and foreign keys and asks whether the
        /// user may create a recipe with those values.
        /// </summary>
        private bool HasPermissionToCreateRecipe(CopyRecipeDto row)
        {
            var recipe = new Recipe
            {
                Code = row.Code,
                SiteId = row.SiteId,
                CustomerId = row.CustomerId,
                Version = row.Version,
                StatusId = row.StatusId,
                FolderId = row.FolderId,
                TemplateId = row.TemplateId,
                AnimalTypeId = row.AnimalTypeId,
            };

            return _viewModelBase.Permissions.HasDataPermission(recipe, EntityPermission.Create);
        }
        /// <summary>
        /// Copies the existing recipe's data onto every row of the same recipe, this one included,
        /// and drops their child rows, since those children belonged to the recipe being replaced.
        /// </summary>
        private void LoadRecipeInitialData(CopyRecipeDto row, Recipe initialRecipe)
        {
            var includedRows = _copyItems.Where(c => c.RecipeId == row.RecipeId).ToList();
            foreach (var includedRow in includedRows)
            {
                includedRow.Description = initialRecipe.Description;
                includedRow.ExtendedDescription = initialRecipe.ExtendedDescription;
                includedRow.FolderId = initialRecipe.FolderId;
                includedRow.TemplateId = initialRecipe.TemplateId;
                includedRow.AnimalTypeId = initialRecipe.AnimalTypeId;
                includedRow.SiteId = initialRecipe.SiteId;
                includedRow.CustomerId = initialRecipe.CustomerId;
                includedRow.Version = initialRecipe.Version;

                List<CopyRecipeDto> childRows = includedRow.GetChildren(_copyItems);

                // Removes from the grid's own collection, so these rows are gone from the grid and
                // from every later search of _copyItems.
                _copyItems.RemoveRange(childRows);
            }
        }
        #endregion

        #region Decorators
        /// <summary>
        /// Greys the generated code only on copied rows; null keeps the default look.
        /// </summary>
        private static NorrorelGridCellDecoration DecorateGrey(RowCellValue rowCellValue)
        {
            if (rowCellValue.CurrentRow is not CopyRecipeDto currentRow || !currentRow.Copy)
            {
                return null;
            }
            return new NorrorelGridCellDecoration { TextColor = NorrorelColor.LightGray };
        }

        /// <summary>
        /// Non-string values get no decoration; a null or string value reaches the blank check and
        /// is flagged as a missing required value.
        /// </summary>
        private static NorrorelGridCellDecoration DecorateRed(RowCellValue rowCellValue)
        {
            if (rowCellValue.CellValue is not null && rowCellValue.CellValue is not string)
            {
                return null;
            }
            if (((string)rowCellValue.CellValue).IsNullOrWhiteSpace())
            {
                return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled, false);
            }
            return null;
        }

        /// <summary>
        /// An Id of 0 means no folder is chosen; the same rule holds for template, animal type and
        /// site below.
        /// </summary>
        private static NorrorelGridCellDecoration DecorateFolder(RowCellValue<CopyRecipeDto> rowCellValue)
        {
            if (rowCellValue.CurrentRow.FolderId == 0)
            {
                return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled, false);
            }
            return null;
        }

        private static NorrorelGridCellDecoration DecorateTemplate(RowCellValue<CopyRecipeDto> rowCellValue)
        {
            if (rowCellValue.CurrentRow.TemplateId == 0)
            {
                return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled, false);
            }
            return null;
        }

        private static NorrorelGridCellDecoration DecorateAnimalType(RowCellValue<CopyRecipeDto> rowCellValue)
        {
            if (rowCellValue.CurrentRow.AnimalTypeId == 0)
            {
                return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled, false);
            }
            return null;
        }

        private static NorrorelGridCellDecoration DecorateSite(RowCellValue<CopyRecipeDto> rowCellValue)
        {
            if (rowCellValue.CurrentRow.SiteId == 0)
            {
                return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled, false);
            }
            return null;
        }

        /// <summary>
        /// Only main recipes must have a customer other than base (-1); sub-recipes may stay on
        /// base.
        /// </summary>
        private static NorrorelGridCellDecoration DecorateCustomer(RowCellValue<CopyRecipeDto> rowCellValue)
        {
            if (rowCellValue.CurrentRow.IsMainRecipe && rowCellValue.CellValue is ListCustomer ls && ls.Id == -1)
            {
                return new NorrorelGridCellDecoration(BestmixColor.LightRed, NorrorelImage.Cancel, BestmixToken.Tooltip_RequiredValueNotFilled, false);
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Valid when not blank and free of every character in InvalidCodeCharacters. Example: a
        /// code of only spaces fails the first test, before the character scan.
        /// </summary>
        private static bool IsValidCode(string code)
        {
            return code.IsNotNullOrWhiteSpace() && code.IndexOfAny(Norrorel.Framework.Constants.InvalidCodeCharacters) < 0;
        }

        /// <summary>
        /// The flag is stored before the null check, so later UpdateRowState calls follow the new
        /// mode even without rows. Rows are grouped by RecipeId; only the first row of each group
        /// is verified and looked up, and the others copy its code and state. Turning generation on
        /// uses GeneratedCode, or a temporary code when none exists yet; turning it off restores
        /// InitialCode.
        /// </summary>
        public async Task AutoGenerateCodeForIncludedChanged(NorrorelObservableCollection<CopyRecipeDto> copyItems, bool isCodeAutoGenerationSelected)
        {
            _isCodeAutoGenerationSelected = isCodeAutoGenerationSelected;
            if (copyItems == null)
            {
                return;
            }

            if (_isCodeAutoGenerationSelected)
            {
                foreach (var groupedCopyItems in copyItems.GroupBy(x => x.RecipeId))
                {
                    // The first row of a group, in collection order, is the one its mirrors
                    // follow.
                    var initialCopyItem = groupedCopyItems.First();
                    if (initialCopyItem.GeneratedCode.IsNotNullOrEmpty())
                    {
                        initialCopyItem.Code = initialCopyItem.GeneratedCode;
                    }
                    else
                    {
                        CodeGenerationHelper.FillTemporaryCode(initialCopyItem);
                    }
                    await VerifyCode(initialCopyItem);
                    await VerifyProductMasterCreation(initialCopyItem);

                    foreach (var copyItem in groupedCopyItems.Skip(1))
                    {
                        copyItem.Code = initialCopyItem.Code;
                        copyItem.AssignRowStateForMultipleIncluded(initialCopyItem);
                    }
                }
            }
            else
            {
                foreach (var groupedCopyItems in copyItems.GroupBy(x => x.RecipeId))
                {
                    var initialCopyItem = groupedCopyItems.First();
                    initialCopyItem.Code = initialCopyItem.InitialCode;
                    await VerifyCode(initialCopyItem);
                    await VerifyProductMasterCreation(initialCopyItem);

                    foreach (var copyItem in groupedCopyItems.Skip(1))
                    {
                        copyItem.Code = initialCopyItem.Code;
                        copyItem.AssignRowStateForMultipleIncluded(initialCopyItem);
                    }
                }
            }
        }

        /// <summary>
        /// Generates codes only for rows that do not have one yet: parameter values for their
        /// recipes are fetched in one call, codes are filled, and rows still without a code get a
        /// temporary one. The result is computed before that fallback, so it is false when any row
        /// stayed without a generated code, and true for an empty list. Each processed row is then
        /// passed to onCodeChanged with a null cell value.
        /// </summary>
        public async Task<bool> ExecuteCodeAutoGeneration(List<CopyRecipeDto> uniqueCopyItems, Func<RowCellValue, Task> onCodeChanged)
        {
            var itemsToProcess = uniqueCopyItems.Where(x => x.GeneratedCode.IsNullOrEmpty()).ToList();
            var parameterValuesNode = await _viewModelBase.ExecuteFunction(ApiFunction.FetchParameterValuesForTheFormulas, new Recipe(),
                new FunctionArgument()
                .WithIntList(itemsToProcess.Select(x => x.RecipeId))
                .WithString(BestmixDomainType.Recipe.Name)
            );
            // Keyed by RecipeId, matching the ids sent with the request.
            var initialParameterValues = parameterValuesNode.Result.Json.FromJson<Dictionary<int, ParameterValueCollection>>();
            foreach (var recipe in itemsToProcess)
            {
                recipe.ParameterValues = initialParameterValues.GetValueForKey(recipe.RecipeId);
            }
            await CodeGenerationHelper.FillCodeGeneratedResults(itemsToProcess, _viewModelBase.ClientContext, BestmixDomainType.Recipe.Name);
            var isSuccess = itemsToProcess.All(x => x.GeneratedCode.IsNotNullOrEmpty());

            foreach (var itemToProcess in itemsToProcess)
            {
                if (itemToProcess.GeneratedCode.IsNullOrEmpty())
                {
                    CodeGenerationHelper.FillTemporaryCode(itemToProcess);
                }
                // Rows are handled one after another, each awaited before the next starts.
                await onCodeChanged(new RowCellValue(itemToProcess, null));
            }

            return isSuccess;
        }

        /// <summary>
        /// Shows a message box with the recipe copy error token, the copy field name given the
        /// plural recipe token as its lowercased parameter.
        /// </summary>
        public void PrintErrorResult()
        {
            _viewModelBase.DialogProvider.ShowMessageBox(
                _viewModelBase,
                BestmixToken.ErrMsg_OneActionCannotBeExecutedRecipes,
                BestmixToken.Field_CopyFormulas.WithParamsToLower(BestmixDomainType.Recipe.TranslateTokenPlural));
        }


        /// <summary>
        /// Applies the main recipe's customer to every row whose MainRecipeId is the main row's
        /// RecipeId, except rows that are on base and were general from the start. Each such row's
        /// customer choices shrink to the main recipe's customer, from the create list for copied
        /// rows and the read list otherwise, and direct children record whether the main recipe is
        /// on base.
        /// </summary>
        public async Task SetCustomerForMainIncludedSubRecipes(CopyRecipeDto mainRecipeRow)
        {
            var includedRows = _copyItems.Where(c => c.MainRecipeId == mainRecipeRow.RecipeId).ToList();
            foreach (var includedRow in includedRows)
            {
                if (includedRow.CustomerId != -1 || !includedRow.IsInitialGeneralSubRecipe)
                {
                    includedRow.CustomerId = mainRecipeRow.CustomerId;
                    await UpdateRowState(includedRow);
                }

                // ReadCustomers and CreateCustomers are null until InitializeCollections has run;
                // if the main customer is not in the chosen list, the row's choices end up empty.
                var possiblePrivateCustomerList = (includedRow.Copy
                    ? CreateCustomers.Where(c => c.Id == mainRecipeRow.CustomerId)
                    : ReadCustomers.Where(c => c.Id == mainRecipeRow.CustomerId)).ToList();
                // Replaces the list contents in place, then notifies Customer so the lookup cell
                // redraws.
                includedRow.PossibleCustomers.Clear();
                includedRow.PossibleCustomers.AddRange(possiblePrivateCustomerList);
                includedRow.NotifyOfPropertyChange(nameof(includedRow.Customer));
                // Only direct children of the main row get IsParentBaseCustomer here.
                if (includedRow.ParentHierarchicalKey == mainRecipeRow.HierarchicalKey)
                {
                    includedRow.IsParentBaseCustomer = mainRecipeRow.CustomerId == -1;
                }
            }
        }

        /// <summary>
        /// Runs SetCustomer for the main row and then for each row under it. SetCustomer clears
        /// SettingCustomer when it finishes, so these sequential calls do not wait on each other.
        /// </summary>
        public async Task SetCustomerForMainAndIncluded(CopyRecipeDto mainRecipeRow, ListCustomer customer)
        {
            await SetCustomer(mainRecipeRow, customer);
            var includedRows = _copyItems.Where(c => c.MainRecipeId == mainRecipeRow.RecipeId).ToList();
            foreach (var includedRow in includedRows)
            {
                await SetCustomer(includedRow, customer);
                includedRow.NotifyOfPropertyChange(nameof(includedRow.Customer));
                includedRow.NotifyOfPropertyChange(nameof(includedRow.Folder));
                includedRow.NotifyOfPropertyChange(nameof(includedRow.Template));
            }

        }

        /// <summary>
        /// A base-customer row forces every row GetChildren returns onto base and reruns their
        /// lookups. A row with a customer only marks its direct children as having a non-base
        /// parent and leaves their customers unchanged.
        /// </summary>
        private async Task SetCustomerForIncludedSubRecipes(CopyRecipeDto recipeRow)
        {
            if (recipeRow.CustomerId == -1)
            {
                List<CopyRecipeDto> childRows = recipeRow.GetChildren(_copyItems);
                foreach (var childRow in childRows)
                {
                    childRow.IsParentBaseCustomer = true;
                    childRow.CustomerId = -1;
                    await UpdateRowState(childRow);
                    childRow.NotifyOfPropertyChange(nameof(childRow.Customer));
                }
            }
            else
            {
                var children = _copyItems.Where(x => x.ParentHierarchicalKey == recipeRow.HierarchicalKey);
                foreach (var child in children)
                {
                    child.IsParentBaseCustomer = false;
                }
            }
        }

        /// <summary>
        /// Folder, template, animal type and site lists, each in General and Customer variants for
        /// read and create permission, filled by InitializeCollections; every Create list is
        /// filtered from its Read list, so it holds a subset of it.
        /// </summary>
        public List<ListFolder> GeneralReadFolders { get; private set; }
        public List<ListFolder> GeneralCreateFolders { get; private set; }
        public List<ListFolder> CustomerReadFolders { get; private set; }
        public List<ListFolder> CustomerCreateFolders { get; private set; }
        public List<ListRecipeTemplate> GeneralReadTemplates { get; private set; }
        public List<ListRecipeTemplate> GeneralCreateTemplates { get; private set; }
        public List<ListRecipeTemplate> CustomerReadTemplates { get; private set; }
        public List<ListRecipeTemplate> CustomerCreateTemplates { get; private set; }
        public List<ListAnimalType> GeneralReadAnimalTypes { get; private set; }
        public List<ListAnimalType> GeneralCreateAnimalTypes { get; private set; }
        public List<ListAnimalType> CustomerReadAnimalTypes { get; private set; }
        public List<ListAnimalType> CustomerCreateAnimalTypes { get; private set; }
        public List<ListSite> GeneralReadSites { get; private set; }
        public List<ListSite> GeneralCreateSites { get; private set; }
        public List<ListSite> CustomerReadSites { get; private set; }
        public List<ListSite> CustomerCreateSites { get; private set; }
        /// <summary>
        /// Customer lists for read and create permission; the create list is filtered from the read
        /// list.
        /// </summary>
        public List<ListCustomer> ReadCustomers { get; private set; }
        public List<ListCustomer> CreateCustomers { get; private set; }


        /// <summary>
        /// Fixes the domain type to Recipe and passes the field name, minimum permission and
        /// permission versions through unchanged.
        /// </summary>
        private List<TListObject> FilterForGivenDomainTypeSecurityProperty<TListObject>(IList<TListObject> listObjects, string fieldName, EntityPermission minimumRequiredPermission, HashSet<string> permissionVersionsToCheck = null) where TListObject : class, Norrorel.Framework.ListObjects.IListObject {
            return _viewModelBase.Permissions.FilterForGivenDomainTypeSecurityProperty(listObjects, BestmixDomainType.Recipe, fieldName, minimumRequiredPermission, permissionVersionsToCheck);
        }

        /// <summary>
        /// Loads folders (only those for the Recipe domain type), templates, animal types, sites
        /// and customers, and splits each by permission. Customers are filtered without a
        /// permission version. Must finish before customer edits, because
        /// SetCustomerForMainIncludedSubRecipes reads the customer lists.
        /// </summary>
        public async Task InitializeCollections()
        {
            var allFolders = await _viewModelBase.ApiClient.GetListObjects<ListFolder>(Norrorel.Framework.Core.ApiFilter.ForField("DomainTypeName", BestmixDomainType.Recipe.Name));
            GeneralReadFolders = FilterForGivenDomainTypeSecurityProperty(allFolders, "FolderId", EntityPermission.Read, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.General.Name });
            GeneralCreateFolders = FilterForGivenDomainTypeSecurityProperty(GeneralReadFolders, "FolderId", EntityPermission.Create, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.General.Name });
            CustomerReadFolders = FilterForGivenDomainTypeSecurityProperty(allFolders, "FolderId", EntityPermission.Read, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });
            CustomerCreateFolders = FilterForGivenDomainTypeSecurityProperty(CustomerReadFolders, "FolderId", EntityPermission.Create, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });

            var allTemplates = await _viewModelBase.ApiClient.GetListObjects<ListRecipeTemplate>();
            GeneralReadTemplates = FilterForGivenDomainTypeSecurityProperty(allTemplates, "TemplateId", EntityPermission.Read, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.General.Name });
            GeneralCreateTemplates = FilterForGivenDomainTypeSecurityProperty(GeneralReadTemplates, "TemplateId", EntityPermission.Create, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.General.Name });
            CustomerReadTemplates = FilterForGivenDomainTypeSecurityProperty(allTemplates, "TemplateId", EntityPermission.Read, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });
            CustomerCreateTemplates = FilterForGivenDomainTypeSecurityProperty(CustomerReadTemplates, "TemplateId", EntityPermission.Create, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });

            var allTypes = await _viewModelBase.ApiClient.GetListObjects<ListAnimalType>();
            GeneralReadAnimalTypes = FilterForGivenDomainTypeSecurityProperty(allTypes, "AnimalTypeId", EntityPermission.Read, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.General.Name });
            GeneralCreateAnimalTypes = FilterForGivenDomainTypeSecurityProperty(GeneralReadAnimalTypes, "AnimalTypeId", EntityPermission.Create, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.General.Name });
            CustomerReadAnimalTypes = FilterForGivenDomainTypeSecurityProperty(allTypes, "AnimalTypeId", EntityPermission.Read, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });
            CustomerCreateAnimalTypes = FilterForGivenDomainTypeSecurityProperty(CustomerReadAnimalTypes, "AnimalTypeId", EntityPermission.Create, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });

            var allSites = await _viewModelBase.ApiClient.GetListObjects<ListSite>();
            GeneralReadSites = FilterForGivenDomainTypeSecurityProperty(allSites, "SiteId", EntityPermission.Read, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.General.Name });
            GeneralCreateSites = FilterForGivenDomainTypeSecurityProperty(GeneralReadSites, "SiteId", EntityPermission.Create, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.General.Name });
            CustomerReadSites = FilterForGivenDomainTypeSecurityProperty(allSites, "SiteId", EntityPermission.Read, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });
            CustomerCreateSites = FilterForGivenDomainTypeSecurityProperty(CustomerReadSites, "SiteId", EntityPermission.Create, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });

            var allCustomers = await _viewModelBase.ApiClient.GetListObjects<ListCustomer>();
            ReadCustomers = FilterForGivenDomainTypeSecurityProperty(allCustomers, "CustomerId", EntityPermission.Read);
            CreateCustomers = FilterForGivenDomainTypeSecurityProperty(ReadCustomers, "CustomerId", EntityPermission.Create);
        }
    }
}
