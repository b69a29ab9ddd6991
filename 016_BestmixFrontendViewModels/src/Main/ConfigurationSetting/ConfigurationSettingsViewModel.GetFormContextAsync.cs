/*
 * Builds the form description for the configuration settings editor. It starts from the base
 * context, sets the title and icons, loads lists from the data context one awaited query at a
 * time, and turns each list into a drop-down lookup. It then wires the toggle switches and lays
 * out the numbered form entries. Each lookup holds items sorted by Y and a callback that writes
 * the user's choice into a named settings key. Lookups and toggles are registered on the context
 * under Sec keys before the layout entries that name those keys are added, and the finished
 * context is returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
    {
        public override async Task<NorrorelFormContext<Configuration>> GetFormContextAsync()
        {
            // The base implementation supplies the context object; everything below only adds to
            // it, so whatever the base already registered stays in place unless a later call with
            // the same Sec key replaces it.
            var ctx = await base.GetFormContextAsync();

            ctx.DisplayName = FrontendTitleFactory.GetContextTitle(
                Configuration.Configurations.Inventory.ManagementSetting, false);
            ctx.LargeImage = NorrorelImage.Inventory32;
            ctx.SmallImage = NorrorelImage.Inventory16;

            #region Combobox

            // Product folders for the import search: only folders whose Folderuse_Id equals the
            // Products value are fetched, sorted by parent name on the database side.
            var formFolderfilter = new NorrorelFilter<ListFolder>();
            formFolderfilter.AddFromDatabaseValue(nameof(ListFolder.Folderuse_Id), (int)Bestmix.Domain.NorrorelEnums.Folderuse.Values.Products);
            formFolderfilter.AddSortFromDatabaseValue(ListFolder.Properties.Parent.Name, true);
            var milestones = await Context.GetListAsync<ListFolder>(formFolderfilter, true);

            var productImportFolderLookup = new NorrorelLookupSource();
            // Both variables refer to the same lookup instance, so the properties set through this
            // one are visible on the object registered with SetLookup below.
            NorrorelLookupSource productImportFolderLookupSource = productImportFolderLookup;
            // The database sort is overridden here: items end up ordered by Y. OrderBy is stable,
            // so items with equal Y keep the parent-name order from the query.
            productImportFolderLookupSource.LookupItemList = milestones
                .Cast<NorrorelSelectableItem>()
                .OrderBy(x => x.Y)
                .ToList();
            productImportFolderLookupSource.ContextPropertyName = nameof(ListFolder);
            // The callback runs when the user picks an entry and hands the selection to
            // SetSettingsForeignKey with the settings key "ImportProductFolderId". The key is a
            // plain string, so a typo only shows up at run time.
            productImportFolderLookupSource.SelectedUpdateFunc = o => SetSettingsForeignKey(o, "ImportProductFolderId");

            // The lookup is stored under Sec.ImportSearchFolder; the layout entry with that same
            // key (number 11 below) is the one that shows this list.
            ctx.SetLookup(Sec.ImportSearchFolder, productImportFolderLookup);

            // Product master templates get no restriction, only a name sort, which the Y ordering
            // below again replaces.
            var formProductTemplateFilter = new NorrorelFilter<ListProductMasterTemplate>();
            formProductTemplateFilter.AddSortFromDatabaseValue(ListProductMasterTemplate.Properties.Name.Name, true);
            var productMasters = await Context.GetListAsync<ListProductMasterTemplate>(formProductTemplateFilter, true);

            var productTemplateLookup = new NorrorelLookupSource();
            NorrorelLookupSource productTemplateLookupSource = productTemplateLookup;
            productTemplateLookupSource.LookupItemList = productMasters
                .Cast<NorrorelSelectableItem>()
                .OrderBy(x => x.Y)
                .ToList();
            productTemplateLookupSource.ContextPropertyName = nameof(ListProductMasterTemplate);
            // The chosen template is written to the "ImportNewProductMasterTemplateId" settings
            // key.
            productTemplateLookupSource.SelectedUpdateFunc = o => SetSettingsForeignKey(o, "ImportNewProductMasterTemplateId");

            ctx.SetLookup(Sec.ImportNewProductMasterTemplate, productTemplateLookup);


            // Same shape as the product folder query, but restricted to folders whose use is
            // Formulas, so recipe imports can only target formula folders.
            var folderFilter = new NorrorelFilter<ListFolder>();
            folderFilter.AddFromDatabaseValue(nameof(ListFolder.Folderuse_Id), (int)Folderuse.Values.Formulas);
            folderFilter.AddSortFromDatabaseValue(ListFolder.Properties.Parent.Name, true);
            var folders = await Context.GetListAsync<ListFolder>(folderFilter, true);

            var formulaImportFolderLookup = new NorrorelLookupSource();
            NorrorelLookupSource formulaFolderSource = formulaImportFolderLookup;

            formulaFolderSource.LookupItemList = folders.Cast<NorrorelSelectableItem>().OrderBy(x => x.Y).ToList();
            formulaFolderSource.ContextPropertyName = nameof(ListFolder);
            // The selection is stored under "ImportRecipeFolderId".
            formulaFolderSource.SelectedUpdateFunc = o => SetSettingsForeignKey(o, "ImportRecipeFolderId");

            ctx.SetLookup(Sec.ImportRecipeFolder, formulaImportFolderLookup);


            // Recipe templates are split by batch type: this query keeps only templates whose
            // BatchType_Id is Absolute, so the absolute-template drop-down never offers a
            // percentual one.
            var formRecipeTemplateFilterAbs = new NorrorelFilter<ListRecipeTemplate>();
            formRecipeTemplateFilterAbs.AddFromDatabaseValue("BatchType_Id", (int)BatchType.Values.Absolute);
            formRecipeTemplateFilterAbs.AddSortFromDatabaseValue(ListRecipeTemplate.Properties.Name.Name, true);
            var recipeTemplatesAbsolute =
                await Context.GetListAsync<ListRecipeTemplate>(formRecipeTemplateFilterAbs, true);

            var recipeTemplateAbsoluteLookup = new NorrorelLookupSource();
            NorrorelLookupSource recipeAbsoluteTemplateLookupSource = recipeTemplateAbsoluteLookup;
            recipeAbsoluteTemplateLookupSource.LookupItemList = recipeTemplatesAbsolute.Cast<NorrorelSelectableItem>().OrderBy(x => x.Y).ToList();
            recipeAbsoluteTemplateLookupSource.ContextPropertyName = nameof(ListRecipeTemplate);
            // Recipe template choices go through SetSettingsForeignKeyRecipeTemplate rather than
            // SetSettingsForeignKey, with the key "ImportNewAbsoluteRecipeTemplateId".
            recipeAbsoluteTemplateLookupSource.SelectedUpdateFunc = o => SetSettingsForeignKeyRecipeTemplate(o, "ImportNewAbsoluteRecipeTemplateId");

            ctx.SetLookup(Sec.ImportNewAbsoluteRecipeTemplate, recipeTemplateAbsoluteLookup);

            // The second recipe template query mirrors the first but keeps only Percentual
            // templates; the two lists are disjoint because each template has one BatchType_Id.
            var formRecipeTemplateFilterPer = new NorrorelFilter<ListRecipeTemplate>();
            formRecipeTemplateFilterPer.AddFromDatabaseValue("BatchType_Id", (int)BatchType.Values.Percentual);
            formRecipeTemplateFilterPer.AddSortFromDatabaseValue(ListRecipeTemplate.Properties.Name.Name, true);
            var recipeTemplatesPercentual =
                await Context.GetListAsync<ListRecipeTemplate>(formRecipeTemplateFilterPer, true);

            var recipeTemplatePercentualLookup = new NorrorelLookupSource();
            NorrorelLookupSource recipePercentualTemplateLookupSource = recipeTemplatePercentualLookup;
            recipePercentualTemplateLookupSource.LookupItemList = recipeTemplatesPercentual.Cast<NorrorelSelectableItem>().OrderBy(x => x.Y).ToList();
            recipePercentualTemplateLookupSource.ContextPropertyName = nameof(ListRecipeTemplate);
            // Percentual selections land in "ImportNewPercentualRecipeTemplateId".
            recipePercentualTemplateLookupSource.SelectedUpdateFunc = o => SetSettingsForeignKeyRecipeTemplate(o, "ImportNewPercentualRecipeTemplateId");

            ctx.SetLookup(Sec.ImportNewPercentualRecipeTemplate, recipeTemplatePercentualLookup);

            // No filter is built for animal types, so the lookup's contents depend only on what
            // GetListAsync returns for a null filter.
            var animalTypes = await Context.GetListAsync<ListAnimalType>(null, true);
            var animalTypeLookup = new NorrorelLookupSource();
            NorrorelLookupSource animalTypeLookupSource = animalTypeLookup;
            animalTypeLookupSource.LookupItemList = animalTypes.Cast<NorrorelSelectableItem>().OrderBy(x => x.Y).ToList();
            animalTypeLookupSource.ContextPropertyName = nameof(ListAnimalType);
            animalTypeLookupSource.SelectedUpdateFunc = o => SetSettingsForeignKey(o, "AnimalTypeId");

            ctx.SetLookup(Sec.AnimalType, animalTypeLookup);

            // Statuses are loaded once and feed two lookups: the import status and the StatusById
            // setting.
            var statuses = await Context.GetListAsync<ListStatus>(null, true);
            var importStatusLookup = new NorrorelLookupSource();
            NorrorelLookupSource importStatusLookupSource = importStatusLookup;
            // ToList creates a separate list for each lookup, so narrowing or replacing one status
            // list later does not affect the other.
            importStatusLookupSource.LookupItemList = statuses.Cast<NorrorelSelectableItem>().OrderBy(x => x.Y).ToList();
            importStatusLookupSource.ContextPropertyName = nameof(ListStatus);
            importStatusLookupSource.SelectedUpdateFunc = o => SetSettingsForeignKey(o, "ImportStatusId");

            ctx.SetLookup(Sec.ImportStatus, importStatusLookup);

            // The same status results are reused here instead of a second query. The selection is
            // written to "StatusById", while the lookup above writes "ImportStatusId".
            IList<ListStatus> statusList = statuses;
            var statusByLookup = new NorrorelLookupSource();
            NorrorelLookupSource statusByLookupSource = statusByLookup;
            statusByLookupSource.LookupItemList = statusList.Cast<NorrorelSelectableItem>().OrderBy(x => x.Y).ToList();
            statusByLookupSource.ContextPropertyName = nameof(ListStatus);
            statusByLookupSource.SelectedUpdateFunc = o => SetSettingsForeignKey(o, "StatusById");

            ctx.SetLookup(Sec.StatusById, statusByLookup);

            // Unit systems are fetched with the default arguments of GetListAsync, unlike the
            // other queries, which pass an explicit second argument of true.
            var unitSystems = await Context.GetListAsync<ListUnitSystem>();
            var unitSystemLookup = new NorrorelLookupSource();
            NorrorelLookupSource unitSystemLookupSource = unitSystemLookup;
            unitSystemLookupSource.LookupItemList = unitSystems.Cast<NorrorelSelectableItem>().OrderBy(x => x.Y).ToList();
            unitSystemLookupSource.ContextPropertyName = nameof(ListUnitSystem);
            unitSystemLookupSource.SelectedUpdateFunc = o => SetSettingsForeignKey(o, "UnitSystemId");

            ctx.SetLookup(Sec.UnitSystem, unitSystemLookup);

            #endregion

            #region Checkbox

            // CheckPacks controls two of the change-check switches. RelatedReadOnlyProperties
            // links it to CheckPacksWarning, whose toggle is made read-only just below.
            var checkPacks = ctx.SetToggleOption(Sec.CheckPacks, PropertyName, NorrorelToggleOption.SwitchCheck);
            checkPacks.RelatedReadOnlyProperties = new List<string> { nameof(Configuration.CheckPacksWarning) };
            // The command runs only when the user flips the switch, after this method has
            // finished. By then the two CheckChangeDisable toggles it looks up (registered further
            // down) exist. IsChecked must hold a value, since .Value is read.
            checkPacks.RelayCommand = new RelayCommand<NorrorelFormToggleModelItemControl>(_ =>
            {
                // Each linked switch is set to the opposite of CheckPacks. For example, turning
                // CheckPacks on (IsChecked true) calls ToggleCheck(false) on both the association
                // and link-warning switches, and turning it off checks them again.
                ctx.GetToggleOption(Sec.CheckChangeDisable_AssociationChanged).ToggleCheck(!_.IsChecked.Value);
                ctx.GetToggleOption(Sec.CheckChangeDisable_LinkWarningChange).ToggleCheck(!_.IsChecked.Value);
            }, false, false);
            var checkPacksWarning = ctx.SetToggleOption(Sec.CheckPacksWarning, PropertyName, NorrorelToggleOption.SwitchCheck);
            // The warning switch is shown but cannot be changed by the user directly.
            checkPacksWarning.IsReadOnly = true;

            // Flipping this switch awaits OnUpdateParamsEdited. IsChecked == true maps a null
            // state to false, so an undetermined switch is reported as off.
            ctx.SetToggleOption(Sec.UpdateParamsOfEditedItem, PropertyName, NorrorelToggleOption.SwitchCheck, new RelayCommand<NorrorelFormToggleModelItemControl>(async _ => await OnUpdateParamsEdited(_.IsChecked == true), false, false));
            // These switches differ only in the toggle style passed. SmallSwitch and
            // SmallSwitchCheck render as compact switches, while SwitchCheck is used for the
            // larger ones.
            ctx.SetToggleOption(Sec.CheckManualProperty, PropertyName, NorrorelToggleOption.SmallSwitch);
            ctx.SetToggleOption(Sec.ImportAutoCreateNew, PropertyName, NorrorelToggleOption.SmallSwitchCheck);
            ctx.SetToggleOption(Sec.CheckDetailInRecipeDoing, PropertyName, NorrorelToggleOption.SmallSwitch);
            ctx.SetToggleOption(Sec.UseExPriceFromFullPrice, PropertyName, NorrorelToggleOption.SmallSwitch);
            ctx.SetToggleOption(Sec.UsePriceFromBase, PropertyName, NorrorelToggleOption.SmallSwitch);
            ctx.SetToggleOption(Sec.UpdateStatusByFormula, PropertyName, NorrorelToggleOption.SmallSwitch);
            ctx.SetToggleOption(Sec.AllowEnEvalParameter, PropertyName, NorrorelToggleOption.SmallSwitch);
            ctx.SetToggleOption(Sec.CanCreateMaster, PropertyName, NorrorelToggleOption.SmallSwitch);

            // The CheckChangeDisable group is registered as SwitchCheck toggles. The first two
            // must exist before the user can flip CheckPacks, because its command fetches them by
            // key.
            ctx.SetToggleOption(Sec.CheckChangeDisable_AssociationChanged, PropertyName, NorrorelToggleOption.SwitchCheck);
            ctx.SetToggleOption(Sec.CheckChangeDisable_LinkWarningChange, PropertyName, NorrorelToggleOption.SwitchCheck);
            ctx.SetToggleOption(Sec.CheckChangeDisable_GridFilterValueChange, PropertyName, NorrorelToggleOption.SwitchCheck);
            ctx.SetToggleOption(Sec.CheckChangeDisable_GridRowsCountChange, PropertyName, NorrorelToggleOption.SwitchCheck);
            ctx.SetToggleOption(Sec.CheckChangeDisable_ImageChange, PropertyName, NorrorelToggleOption.SwitchCheck);
            ctx.SetToggleOption(Sec.CheckChangeDisable_InterfaceChange, PropertyName, NorrorelToggleOption.SwitchCheck);
            ctx.SetToggleOption(Sec.CheckChangeDisable_TimerLinkFileChange, PropertyName, NorrorelToggleOption.SwitchCheck);
            ctx.SetToggleOption(Sec.CheckChangeDisable_ChangesOnAuditTrailData, PropertyName, NorrorelToggleOption.SwitchCheck);
            ctx.SetToggleOption(Sec.CheckChangeDisable_WeighingOutputChange, PropertyName, NorrorelToggleOption.SwitchCheck);
            ctx.SetToggleOption(Sec.CheckChangeDisable_ChangesOnFavoritesData, PropertyName, NorrorelToggleOption.SwitchCheck);
            ctx.SetToggleOption(Sec.CheckChangeDisable_SingleUserParameter, PropertyName, NorrorelToggleOption.SwitchCheck);
            ctx.SetToggleOption(Sec.CheckChangeDisable_MultiUserParameter, PropertyName, NorrorelToggleOption.SwitchCheck);

            // Material constraint types come from the static All collection rather than a database
            // query, so no await is needed here.
            IQueryable<BestmixFormulaMaterialConstraintType> source = BestmixFormulaMaterialConstraintType.All.AsQueryable();
            var materialConstraintTypeLookup = new NorrorelLookupSource
            {
                LookupItemList = source.Cast<NorrorelSelectableItem>().OrderBy(x => x.Y).ToList(),
                ContextPropertyName = nameof(BestmixFormulaMaterialConstraintType),
                SelectedUpdateFunc = SetRecipeMaterialConstraintType
            };
            // Only types whose Name appears in importConstraintTypeList are kept, and Where
            // preserves the Y order set above. If no name matches, the drop-down is empty.
            var selectableItems = materialConstraintTypeLookup.LookupItemList.Where(x => importConstraintTypeList.Contains(((NorrorelSelectableItem)x).Name));
            // The filtered sequence is materialized into a new list that replaces the unfiltered
            // one on the same lookup.
            materialConstraintTypeLookup.LookupItemList = selectableItems.Cast<NorrorelSelectableItem>().ToList();
            ctx.SetLookup(Sec.MaterialConstraintTypeName, materialConstraintTypeLookup);

            // This second lookup copies the already filtered list, so it must be built after the
            // filtering above. It offers the same entries in a separate list and writes the choice
            // through SetSettingsEnum to "ImportRecipeConstraintsInFileTypeName" instead of
            // SetRecipeMaterialConstraintType.
            var importConstraintsInFileLookup = new NorrorelLookupSource
            {
                LookupItemList = materialConstraintTypeLookup.LookupItemList.Cast<NorrorelSelectableItem>().ToList(),
                ContextPropertyName = nameof(BestmixFormulaMaterialConstraintType),
                SelectedUpdateFunc = o => SetSettingsEnum(o, "ImportRecipeConstraintsInFileTypeName")
            };
            ctx.SetLookup(Sec.ImportRecipeConstraintsInFileTypeName, importConstraintsInFileLookup);

            // The items come from the enum values, using each value's NorrorelEnumName as the
            // display text. Adding an enum member adds an entry to the list.
            var analysisBaseNameLookup = new NorrorelLookupSource
            {
                LookupItemList = Enum.GetValues(typeof(Bestmix.Domain.Scripting.Common.Enums.AnalysisBase)).Cast<Enum>().Select(x => LookupHelper.GetEnumLookupItem(x, x.NorrorelEnumName())).ToList(),
                ContextPropertyName = ContextPropertyNameEnum,
                SelectedUpdateFunc = o => SetSettingsEnum(o, "AnalysisBaseName")
            };
            // Unlike the other lookups, this list is not reordered by Y. Enum.GetValues yields the
            // members sorted by their underlying values, so the drop-down follows that order.
            ctx.SetLookup(Sec.AnalysisBaseName, analysisBaseNameLookup);

            #endregion

            #region Measure

            // Caption entries use the named-options overload and share Priority 15.
            // Sec.CheckChangeDisable gets two captions: this Advanced one carries the notice that
            // changes affect only the current device, and a Full one further down has empty text.
            ctx.Add(norrorelFormSettingsOptions: new NorrorelFormSettingsOptions
            {
                Priority = 15,
                Visibility = NorrorelSettingsVisibility.Advanced,
                FormSecValue = Sec.CheckChangeDisable,
                CaptionText = "Wenn du diese Einstellungen änderst, wirkt sich das nur auf dein aktuelles Gerät aus. Andere Geräte bleiben unverändert.",
                FormItemOptions = NorrorelFormItemOptions.Left,
                FormItemSet = FormItemSet.Caption
            });
            // A caption with empty text for the batch time warning section, visible at Full level.
            ctx.Add(norrorelFormSettingsOptions: new NorrorelFormSettingsOptions
            {
                Priority = 15,
                Visibility = NorrorelSettingsVisibility.Full,
                FormSecValue = Sec.BatchTimeWarning,
                CaptionText = string.Empty,
                FormItemOptions = NorrorelFormItemOptions.Left,
                FormItemSet = FormItemSet.Caption
            });
            // The second caption for Sec.CheckChangeDisable, at Full visibility and with no text.
            ctx.Add(norrorelFormSettingsOptions: new NorrorelFormSettingsOptions
            {
                Priority = 15,
                Visibility = NorrorelSettingsVisibility.Full,
                FormSecValue = Sec.CheckChangeDisable,
                CaptionText = string.Empty,
                FormItemOptions = NorrorelFormItemOptions.Left,
                FormItemSet = FormItemSet.Caption
            });
            // The caption for the record-edit section, shown at Advanced visibility with empty
            // text.
            ctx.Add(norrorelFormSettingsOptions: new NorrorelFormSettingsOptions
            {
                Priority = 15,
                Visibility = NorrorelSettingsVisibility.Advanced,
                FormSecValue = Sec.AntiRecordEdit,
                CaptionText = string.Empty,
                FormItemOptions = NorrorelFormItemOptions.Left,
                FormItemSet = FormItemSet.Caption
            });

            // Layout entries take an ordering number, a visibility level, the Sec key, the kind of
            // control and optional placement flags. Numbers run from 1 to 51 without gaps, so
            // inserting an entry means renumbering those after it.
            ctx.Add(1, NorrorelSettingsVisibility.Full, Sec.PackValueType, FormItemSet.Enum, FormItemOptions.Right | FormItemOptions.Full);
            ctx.Add(2, NorrorelSettingsVisibility.Full, Sec.AmountValueType, FormItemSet.Enum, FormItemOptions.Right | FormItemOptions.Full);
            ctx.Add(3, NorrorelSettingsVisibility.Full, Sec.WeightValueType, FormItemSet.Enum, FormItemOptions.Right | FormItemOptions.Full);
            ctx.Add(4, NorrorelSettingsVisibility.Full, Sec.PriceValueType, FormItemSet.Enum, FormItemOptions.Right | FormItemOptions.Full);
            ctx.Add(5, NorrorelSettingsVisibility.Full, Sec.Currency, FormItemSet.Enum);
            // UnitSystem is added as an Enum item even though a lookup for the same key was
            // registered above.
            ctx.Add(6, NorrorelSettingsVisibility.Full, Sec.UnitSystem, FormItemSet.Enum, FormItemOptions.Right);
            ctx.Add(7, NorrorelSettingsVisibility.Full, Sec.AllowTestEnvironment, FormItemSet.Switch, FormItemOptions.Left);
            ctx.Add(8, NorrorelSettingsVisibility.Full, Sec.AllowStandbyEnvironment, FormItemSet.Switch, FormItemOptions.Left);
            ctx.Add(9, NorrorelSettingsVisibility.Full, Sec.AllowTouchConfig, FormItemSet.Switch, FormItemOptions.Full );
            // Lookup entries show the lookup registered earlier under the same Sec key. AnimalType
            // here uses the list built from the animal type query.
            ctx.Add(10, NorrorelSettingsVisibility.Full, Sec.AnimalType, FormItemSet.Lookup, FormItemOptions.Full);
            ctx.Add(11, NorrorelSettingsVisibility.Full, Sec.ImportSearchFolder, FormItemSet.Lookup, FormItemOptions.Full);
            ctx.Add(12, NorrorelSettingsVisibility.Full, Sec.ImportStatus, FormItemSet.Lookup, FormItemOptions.Right);
            ctx.Add(13, NorrorelSettingsVisibility.Full, Sec.StatusById, FormItemSet.Lookup, FormItemOptions.Right);
            // ImportAutoCreateNew matches the SmallSwitchCheck toggle registered for it, so it
            // uses the small switch item kind.
            ctx.Add(14, NorrorelSettingsVisibility.Full, Sec.ImportAutoCreateNew, FormItemSet.SwitchSmall);
            // These import switches have no SetToggleOption call in this method, so their toggle
            // setup comes from whatever the context applies by default.
            ctx.Add(15, NorrorelSettingsVisibility.Full, Sec.ImportAmountToZero, FormItemSet.Switch);
            ctx.Add(16, NorrorelSettingsVisibility.Full, Sec.ImportKeepQuantity, FormItemSet.Switch);
            ctx.Add(17, NorrorelSettingsVisibility.Full, Sec.ImportKeepMinMax, FormItemSet.Switch);
            ctx.Add(18, NorrorelSettingsVisibility.Full, Sec.ImportKeepMinMaxType, FormItemSet.Switch);
            ctx.Add(19, NorrorelSettingsVisibility.Full, Sec.ImportKeepCalcCosts, FormItemSet.Switch);
            ctx.Add(20, NorrorelSettingsVisibility.Full, Sec.ImportKeepPrice, FormItemSet.Switch);
            // Entry 21 is keyed Sec.ImportProductFolder. The product folder lookup above was
            // registered under Sec.ImportSearchFolder and is shown by entry 11.
            ctx.Add(21, NorrorelSettingsVisibility.Full, Sec.ImportProductFolder, FormItemSet.Lookup);
            ctx.Add(22, NorrorelSettingsVisibility.Full, Sec.ImportNewProductMasterTemplate, FormItemSet.Lookup);
            ctx.Add(23, NorrorelSettingsVisibility.Full, Sec.ImportRecipeFolder, FormItemSet.Lookup);
            ctx.Add(24, NorrorelSettingsVisibility.Full, Sec.ImportNewAbsoluteRecipeTemplate, FormItemSet.Lookup);
            ctx.Add(25, NorrorelSettingsVisibility.Full, Sec.ImportNewPercentualRecipeTemplate, FormItemSet.Lookup);
            // From here on every entry is Advanced. Entries 1 to 25 are Full, so the switches
            // below appear only in the advanced view.
            ctx.Add(26, NorrorelSettingsVisibility.Advanced, Sec.CheckChangeDisable_AssociationChanged, FormItemSet.Switch);
            ctx.Add(27, NorrorelSettingsVisibility.Advanced, Sec.CheckChangeDisable_LinkWarningChange, FormItemSet.Switch);
            ctx.Add(28, NorrorelSettingsVisibility.Advanced, Sec.CheckChangeDisable_GridFilterValueChange, FormItemSet.Switch);
            ctx.Add(29, NorrorelSettingsVisibility.Advanced, Sec.CheckChangeDisable_GridRowsCountChange, FormItemSet.Switch);
            ctx.Add(30, NorrorelSettingsVisibility.Advanced, Sec.CheckChangeDisable_ImageChange, FormItemSet.Switch);
            ctx.Add(31, NorrorelSettingsVisibility.Advanced, Sec.CheckChangeDisable_InterfaceChange, FormItemSet.Switch);
            ctx.Add(32, NorrorelSettingsVisibility.Advanced, Sec.CheckChangeDisable_TimerLinkFileChange, FormItemSet.Switch);
            ctx.Add(33, NorrorelSettingsVisibility.Advanced, Sec.CheckChangeDisable_ChangesOnAuditTrailData, FormItemSet.Switch);
            ctx.Add(34, NorrorelSettingsVisibility.Advanced, Sec.CheckChangeDisable_WeighingOutputChange, FormItemSet.Switch);
            ctx.Add(35, NorrorelSettingsVisibility.Advanced, Sec.CheckChangeDisable_ChangesOnFavoritesData, FormItemSet.Switch);
            ctx.Add(36, NorrorelSettingsVisibility.Advanced, Sec.CheckChangeDisable_SingleUserParameter, FormItemSet.Switch);
            ctx.Add(37, NorrorelSettingsVisibility.Advanced, Sec.CheckChangeDisable_MultiUserParameter, FormItemSet.Switch);
            // The filtered material constraint lookup, placed on the left.
            ctx.Add(38, NorrorelSettingsVisibility.Advanced, Sec.MaterialConstraintTypeName, FormItemSet.Lookup, FormItemOptions.Left);
            ctx.Add(39, NorrorelSettingsVisibility.Advanced, Sec.UpdateParamsOfEditedItem, FormItemSet.Switch, FormItemOptions.Right);
            // CheckPacks and its read-only warning sit side by side as entries 40 and 41, left and
            // right.
            ctx.Add(40, NorrorelSettingsVisibility.Advanced, Sec.CheckPacks, FormItemSet.Switch, FormItemOptions.Left);
            ctx.Add(41, NorrorelSettingsVisibility.Advanced, Sec.CheckPacksWarning, FormItemSet.Switch, FormItemOptions.Right);
            // The constraint-in-file lookup, which holds the same filtered items as entry 38,
            // spans the full width.
            ctx.Add(42, NorrorelSettingsVisibility.Advanced, Sec.ImportRecipeConstraintsInFileTypeName, FormItemSet.Lookup, FormItemOptions.Full);
            ctx.Add(43, NorrorelSettingsVisibility.Advanced, Sec.AutoSaveBeforeLeave, FormItemSet.Switch, FormItemOptions.Left);
            ctx.Add(44, NorrorelSettingsVisibility.Advanced, Sec.CanCreateMaster, FormItemSet.SwitchSmall, FormItemOptions.Left);
            ctx.Add(45, NorrorelSettingsVisibility.Advanced, Sec.CheckManualProperty, FormItemSet.SwitchSmall, FormItemOptions.Right);
            ctx.Add(46, NorrorelSettingsVisibility.Advanced, Sec.UpdateStatusByFormula, FormItemSet.SwitchSmall, FormItemOptions.Left);
            ctx.Add(47, NorrorelSettingsVisibility.Advanced, Sec.AllowEnEvalParameter, FormItemSet.SwitchSmall, FormItemOptions.Right);
            ctx.Add(48, NorrorelSettingsVisibility.Advanced, Sec.CheckDetailInRecipeDoing, FormItemSet.SwitchSmall, FormItemOptions.Left);
            ctx.Add(49, NorrorelSettingsVisibility.Advanced, Sec.UseExPriceFromFullPrice, FormItemSet.SwitchSmall, FormItemOptions.Left);
            ctx.Add(50, NorrorelSettingsVisibility.Advanced, Sec.UsePriceFromBase, FormItemSet.SwitchSmall, FormItemOptions.Left);
            // The analysis base lookup is the last entry, so any new setting added after it takes
            // number 52.
            ctx.Add(51, NorrorelSettingsVisibility.Advanced, Sec.AnalysisBaseName, FormItemSet.Lookup, FormItemOptions.Right);

            #endregion

            // The returned context keeps the lookup callbacks and the CheckPacks command, which
            // capture this view model and ctx and run later on user input.
            return ctx;
        }
    }
}
