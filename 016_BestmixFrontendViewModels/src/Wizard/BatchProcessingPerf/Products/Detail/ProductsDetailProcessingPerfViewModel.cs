/*
 * Shows the products picked earlier in a batch-processing wizard as grid rows whose selected
 * details can be edited, then saves them all in one API call. The shared configuration links this
 * page to the rest of the wizard. Its Settings flags decide which optional columns the grid gets
 * and which changes the save argument asks to apply. Its HasPendingChanges flag tells OnActivated
 * to rebuild the grid and the rows. The grid reads ProcessingRows through a delegate, so rows
 * refilled or reassigned after the grid is built are still what it shows, and Save reads the
 * edited values back from those same rows.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using System.ComponentModel;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Business;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Products.Detail
{
    public class ProductsDetailProcessingPerfViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
    {
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Shared with the other wizard pages. The Change flags below read its Settings on every
        /// access, so they always follow the current configuration.
        /// </summary>
        private readonly ISharedConfiguration _sharedConfiguration;

        public INorrorelGridContext ProcessingGridContext
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;

                field = value;
                OnPropertyChanged(nameof(ProcessingGridContext));
            }
        }

        public IControlUserSetting ProcessingUserSetting
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;

                field = value;
                OnPropertyChanged(nameof(ProcessingUserSetting));
            }
        }

        public NorrorelObservableCollection<BatchProcessingDetailProductProcessingRow> ProcessingRows
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;

                field = value;
                OnPropertyChanged(nameof(ProcessingRows));
            }
        } = new NorrorelObservableCollection<BatchProcessingDetailProductProcessingRow>();

        /// <summary>
        /// These five flags drive both the optional grid columns and the change switches passed to
        /// Save, so the grid and the saved data use the same choices.
        /// </summary>
        public bool ChangeVersionInformation => _sharedConfiguration.Configuration.Settings.DoChangeVersionInformation;
        public bool ChangeTags => _sharedConfiguration.Configuration.Settings.DoAddTags;
        public bool ChangeValidFromDate => _sharedConfiguration.Configuration.Settings.DoChangeValidFrom;
        public bool ChangeValidTillDate => _sharedConfiguration.Configuration.Settings.DoChangeValidTill;
        public bool ChangeStatus => _sharedConfiguration.Configuration.Settings.DoChangeStatus;

        /// <summary>
        /// The user setting is keyed by the recipe and product type names. It is attached to each
        /// grid context built later, so every rebuilt grid uses the same setting.
        /// </summary>
        public ProductsDetailProcessingPerfViewModel(ISharedConfiguration sharedState)
        {
            _sharedConfiguration = sharedState;
            _applicationSettings = new ApplicationSettings(context: ApplicationServices.ClientContext);

            ProcessingUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(
                userSettingKey: UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(
                    mainTypeName: BestmixDomainType.Recipe.Name,
                    subTypeName: BestmixDomainType.Product.Name));
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

        public override async Task OnActivated()
        {
            await base.OnActivated();

            // The page only rebuilds when the configuration changed since the last build. Clearing
            // the flag afterwards stops a later activation from rebuilding, which would clear and
            // refill the rows and drop the user's edits.
            if (_sharedConfiguration.HasPendingChanges)
            {
                await CreateProcessingGridContext();
                CreateProcessingRows();

                _sharedConfiguration.HasPendingChanges = false;
            }
            else if (ProcessingRows.Any())
            {
                // The setter ignores an equal value, so assigning the same instance again would
                // raise nothing. Setting null first forces two change notifications, and views
                // bound to the property pick up the existing rows again.
                var items = ProcessingRows;
                ProcessingRows = null;
                ProcessingRows = items;
            }
        }

        /// <summary>
        /// The fixed columns come first. Status, version information, tags and the two dates are
        /// added only when their settings ask for them. ExtendedDescription exists but starts
        /// hidden.
        /// </summary>
        private async Task CreateProcessingGridContext()
        {
            var ctx = new NorrorelGridContext<BatchProcessingDetailProductProcessingRow>();
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder.DisplayValue);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            ctx.AddFieldNumericInt(GridFieldKeys.FormulaCompositionGridFieldKey.Version, x => x.Version);
            ctx.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.AnimalType.DescriptionOrNoDescription);
            ctx.AddFieldLabel(GridFieldKeys.FormulaCompositionGridFieldKey.Site, x => x.Site);
            ctx.AddFieldLabel(GridFieldKeys.FormulaCompositionGridFieldKey.Customer, x => x.Customer);

            // The status column needs both the application-wide status feature and the setting.
            // The API filter asks only for statuses the user can read, and the client then keeps
            // those whose domain type is Product.
            if (_applicationSettings.UseStatuses && ChangeStatus)
            {
                var statuses = (await ApiClient.GetListObjects<ListStatus>(
                    new ApiFilter
                    {
                        {
                            nameof(ListStatus.HasReadPermission), true.ToString()
                        }
                    }))
                    .Where(status => status.ForDomainTypeName == BestmixDomainType.Product.Name)
                    .ToList();

                // Picking a value calls ProductStatusChanged, which copies the id into the row.
                // Save reads it from there as StatusId.
                ctx.AddFieldForeignKeyLookup(
                    owner: this,
                    label: BestmixToken.Field_Status,
                    foreignKeyObject: p => p.Status,
                    lookupItemList: statuses,
                    listFilter: null!,
                    dynamicFilterValue: null,
                    onSelectItemChanged: ProductStatusChanged,
                    isRequired: true);
            }

            if (ChangeVersionInformation)
            {
                ctx.AddFieldMultiLanguage(NorrorelTranslateToken.Field_VersionInformation, x => x.VersionInformation, true);
            }

            if (ChangeTags)
            {
                ctx.AddFieldLabel(FormFieldKeys.FormulaFormFieldKey.Tags.TranslateToken, x => x.LinkedTagCodes);
            }

            if (ChangeValidFromDate)
            {
                ctx.AddFieldDate(FormFieldKeys.FormulaFormFieldKey.ValidFrom.TranslateToken, x => x.ValidFromDateLocal, isEditable: true);
            }

            if (ChangeValidTillDate)
            {
                ctx.AddFieldDate(FormFieldKeys.FormulaFormFieldKey.ValidTill.TranslateToken, x => x.ValidTillDateLocal, isEditable: true);
            }

            ctx.UserSettings = ProcessingUserSetting;

            // A delegate rather than a snapshot, so the grid always reads whatever ProcessingRows
            // holds at that moment.
            ctx.DynamicItems = () => ProcessingRows;
            ProcessingGridContext = ctx;
        }

        private Task ProductStatusChanged(BatchProcessingDetailProductProcessingRow row, ListStatus status)
        {
            row.StatusId = status.Id;

            return Task.CompletedTask;
        }

        /// <summary>
        /// One row is built per ListProduct in the second object collection of the selections, and
        /// items of any other type are skipped. ApplySettingValues presets each row from the
        /// settings. Clear and AddRange keep the same collection instance, so existing bindings
        /// stay attached.
        /// </summary>
        private void CreateProcessingRows()
        {
            var detailProductRows = _sharedConfiguration.Configuration.Selections.ObjectCollection2.ListObjects
                .OfType<ListProduct>()
                .ToList()
                .Select(product => new BatchProcessingDetailProductProcessingRow(product).ApplySettingValues(
                        product: product,
                        settings: _sharedConfiguration.Configuration.Settings));

            ProcessingRows.Clear();
            ProcessingRows.AddRange(detailProductRows);
        }

        /// <summary>
        /// Finishing only clears errors and reports success. The data is written by Save, not here.
        /// </summary>
        public Task<bool> OnFinish()
        {
            Errors.Clear();

            return Task.FromResult(true);
        }

        public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
        public bool FinishFast => false;
        public bool CanSave => true;
        public async Task<bool> Save()
        {
            // Both using blocks dispose the wait cursor and busy indicator when the block ends,
            // including when ExecuteFunction throws.
            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(parentTab: this))
            {
                // The flags tell the backend which fields to apply. Each product entry carries
                // every field whatever the flags say.
                var arg = new BatchProcessingProductsDetailSaveDataArg(
                    changeVersionInformation: ChangeVersionInformation,
                    changeProductTags: ChangeTags,
                    changeValidFromDate: ChangeValidFromDate,
                    changeValidTillDate: ChangeValidTillDate,
                    changeStatus: ChangeStatus);

                // Each row must have a ProductId; calling Value on a null one throws before
                // anything is sent.
                var products = ProcessingRows.Select(x => new BatchProcessingProductsDetailSaveDataArg.ProductDetailSaveData(
                    productId: x.ProductId!.Value,
                    versionInformation: x.VersionInformation,
                    linkedTags: x.LinkedTags,
                    validFromDate: x.ValidFromDate,
                    validTillDate: x.ValidTillDate,
                    statusId: x.StatusId)).ToList();

                arg.ProcessedProductData = products;

                // The whole batch goes in one call, with a new Configuration instance passed
                // alongside the argument.
                await ExecuteFunction(
                    ApiFunction.ExecuteBatchProcessingProductDetail,
                    new Configuration(),
                    arg);
            }

            return true;
        }
    }
}
