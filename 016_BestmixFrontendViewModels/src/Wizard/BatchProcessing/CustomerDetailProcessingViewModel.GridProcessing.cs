/*
 * Sets up batch processing of customer detail rows by giving the base view model the API functions
 * to calculate rows, execute the batch and set a single value, and by building its processing
 * grid. There is no navigation grid. The grid context is built lazily, cached in a field and
 * rebuilt only when a refresh is requested. Responsible and template columns are either editable
 * lookups or read-only labels, depending on configuration settings. An edit in either lookup sends
 * the row's customer with both current values, one of them replaced, through
 * SetValueBatchProcessing.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    [UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
    public class CustomerDetailProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingCustomerDetailRow>
    {
        private NorrorelGridContext<BatchProcessingCustomerDetailRow>? _customerProcessingGridContext;

        /// <summary>
        /// The base class calls these three API functions to calculate the rows, run the batch and
        /// store a value changed in a single cell.
        /// </summary>
        protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingCustomerDetailRows;

        protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingCustomerDetail;

        protected override NorrorelApiFunction SetBatchProcessingValue => ApiFunction.SetCustomerDetailValueBatchProcessing;

        /// <summary>
        /// Returns null because the constructor sets HasNavigationGrid to false, so only the
        /// processing grid is shown.
        /// </summary>
        protected override INorrorelGridContext? SetNavigationGridContext(bool refreshData)
        {
            return null;
        }

        protected override async Task<INorrorelGridContext?> SetProcessingGridContext(bool refreshData)
        {
            await Task.FromResult(true);

            // Clearing the cache makes the check below rebuild the grid, which also fetches the
            // user and template lists again.
            if (refreshData)
            {
                _customerProcessingGridContext = null;
            }

            if (_customerProcessingGridContext is null)
            {
                await CreateCustomerProcessingGridContext();
            }

            return _customerProcessingGridContext;
        }

        public CustomerDetailProcessingViewModel(
            ISharedConfiguration sharedState,
            NorrorelUserSettingKey processingUserSettingKey
        ) : base(sharedState)
        {
            ProcessingUserSettingKey = processingUserSettingKey;
            // The base class reads this to skip building a navigation grid.
            HasNavigationGrid = false;
        }

        private async Task CreateCustomerProcessingGridContext()
        {
            var gridContext = new NorrorelGridContext<BatchProcessingCustomerDetailRow>();
            
            // The Result column shows no text of its own. Its decorator shows the row's status
            // image and message, and the row's NoUpdateRights value is passed alongside it.
            gridContext.AddFieldCalculated(NorrorelTranslateToken.Field_Result, x => x, x => string.Empty)
                .WithWidthInPixels(60)
                .WithDecorator((RowCellValue<BatchProcessingCustomerDetailRow> x) =>
                {
                    var currentRow = x.CurrentRow;
                    return new NorrorelGridCellDecoration(currentRow.StatusImage, currentRow.StatusMessage, false);
                },
                x => x.NoUpdateRights);

            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Customer.Folder.DisplayValue);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Customer.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Customer.DescriptionText);
            // The extended description column exists but is hidden by default.
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Customer.ExtendedDescriptionText).WithIsVisible(false);

            // When the setting is on, the column is a lookup over all users, filtered by the
            // default user filter, and a choice calls CustomerResponsibleChanged. When it is off,
            // the column only shows the responsible's name.
            if (Configuration.Settings.DoChangeResponsible)
            {
                var users = await ApiClient.GetListObjects<ListUser>();
                gridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_Responsible, x => x.ResponsibleId, users, UserHelper.GetDefaultUserFilter(), null, CustomerResponsibleChanged, true);
            }
            else
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Responsible, x => x.Responsible.Name);
            }

            if (Configuration.Settings.DoChangeTemplate)
            {
                var templates = await ApiClient.GetListObjects<ListCustomerTemplate>();
                // The template lookup has no filter, and a choice calls CustomerTemplateChanged.
                gridContext.AddFieldForeignKeyLookup(this, BestmixToken.Field_Template, x => x.TemplateId, templates, (NorrorelFilter<ListCustomerTemplate>?)null, x => null, CustomerTemplateChanged, true);
            }
            else
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Template, x => x.Template.DescriptionText);
            }
            
            // This is a delegate, not a copy, so the grid reads whatever BaseProcessingRows holds
            // at the moment it asks for items.
            gridContext.DynamicItems = () => BaseProcessingRows;
            
            // The field is assigned only after every await has finished, so a half-built grid is
            // never returned.
            _customerProcessingGridContext = gridContext;
        }

        private async Task CustomerResponsibleChanged(
            BatchProcessingCustomerDetailRow row,
            ListUser responsible
        )
        {
            // Keeps the row's current template and replaces only the responsible. For example, a
            // row with TemplateId 5 where user 7 is picked sends (CustomerId, 7, 5).
            var setCustomerDetailValueBatchProcessingArg = new SetCustomerDetailValueBatchProcessingArg(
                row.CustomerId,
                responsible.Id,
                row.TemplateId
            );

            await SetValueBatchProcessing(setCustomerDetailValueBatchProcessingArg);
        }

        private async Task CustomerTemplateChanged(
            BatchProcessingCustomerDetailRow row,
            ListCustomerTemplate template
        )
        {
            // Mirrors the responsible handler: the row's current responsible is kept and only the
            // template id is replaced.
            var setCustomerDetailValueBatchProcessingArg = new SetCustomerDetailValueBatchProcessingArg(
                row.CustomerId,
                row.ResponsibleId,
                template.Id
            );

            await SetValueBatchProcessing(setCustomerDetailValueBatchProcessingArg);
        }
    }
}
