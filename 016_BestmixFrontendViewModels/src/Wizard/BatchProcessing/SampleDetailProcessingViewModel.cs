/*
 * Drives a batch-processing wizard step that lists sample rows and, depending on configuration,
 * lets the user reassign each sample's customer. It names the server functions for calculating
 * rows, executing the batch and setting a single value, and it has no navigation grid. The
 * processing grid is built lazily and cached until a refresh is requested, and it reads its rows
 * from BaseProcessingRows whenever it asks for items. Customer edits in the grid become set-value
 * arguments sent through the base SetValueBatchProcessing.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    [UseViewFromAttribute(typeof(BatchProcessingBaseViewModel<>))]
    public class SampleDetailProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingSampleDetailRow>
    {
        /// <summary>
        /// Cached processing grid; null means it is rebuilt on the next request.
        /// </summary>
        private NorrorelGridContext<BatchProcessingSampleDetailRow> _sampleProcessingGridContext;

        protected override NorrorelApiFunction CalculateBatchProcessingRows
        {
            get
            {
                return ApiFunction.CalculateBatchProcessingSampleDetailRows;
            }
        }

        protected override NorrorelApiFunction ExecuteBatchProcessing
        {
            get
            {
                return ApiFunction.ExecuteBatchProcessingSampleDetail;
            }
        }

        protected override NorrorelApiFunction SetBatchProcessingValue
        {
            get
            {
                return ApiFunction.SetSampleDetailValueBatchProcessing;
            }
        }

        protected override INorrorelGridContext SetNavigationGridContext(bool refreshData)
        {
            // This step has no navigation grid, matching HasNavigationGrid being set to false in
            // the constructor.
            return null;
        }

        protected override async Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData)
        {
            // A refresh discards the cached grid so the null check below rebuilds it.
            if (refreshData)
            {
                _sampleProcessingGridContext = null;
            }

            if (_sampleProcessingGridContext == null)
            {
                await CreateSampleProcessingGridContext();
            }

            return _sampleProcessingGridContext;
        }

        public SampleDetailProcessingViewModel(ISharedConfiguration sharedState, NorrorelUserSettingKey processingUserSettingKey) : base(sharedState)
        {
            ProcessingUserSettingKey = processingUserSettingKey;
            HasNavigationGrid = false;
        }

        private async Task CreateSampleProcessingGridContext()
        {
            // Columns are added to a local context and assigned to the field only at the end, so
            // the field is set once all columns exist.
            NorrorelGridContext<BatchProcessingSampleDetailRow> _gridContext = new NorrorelGridContext<BatchProcessingSampleDetailRow>();

            // Status column: the cell value itself is empty text, and the 60-pixel cell shows the
            // row's status image and message through the decorator, with each row's NoUpdateRights
            // passed as the second decorator argument.
            _gridContext
                .AddFieldCalculated(NorrorelTranslateToken.Field_Result, x => x, x => string.Empty)
                .WithWidthInPixels(60)
                .WithDecorator<BatchProcessingSampleDetailRow>(x =>
                {
                    BatchProcessingSampleDetailRow currentRow = x.CurrentRow;
                    return new NorrorelGridCellDecoration(currentRow.StatusImage, currentRow.StatusMessage, false);
                }, 
                    x => x.NoUpdateRights);

            _gridContext
                .AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Sample.Folder.DisplayValue);

            _gridContext
               .AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Sample.Code);

            _gridContext
               .AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Sample.DescriptionText);

            // The extended description column exists but is hidden by default.
            _gridContext
                .AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Sample.ExtendedDescriptionText)
                .WithIsVisible(false);

            // With DoChangeCustomer on, the customer becomes an editable lookup; otherwise a
            // read-only label shows the row's customer description.
            if (Configuration.Settings.DoChangeCustomer)
            {
                var securityModel = Permissions;
                // The lookup offers only customers whose id is not -1, further filtered by Update
                // permission on the Sample domain type's CustomerId property.
                var customers = securityModel.FilterForGivenDomainTypeSecurityProperty(
                                (await ApiClient.GetListObjects<ListCustomer>()).Where(x => x.Id != -1).ToList(),
                                BestmixDomainType.Sample,
                                "CustomerId",
                                EntityPermission.Update,
                                null,
                                true);

                // Null input is allowed, so clearing the cell calls SampleCustomerChanged with a
                // null customer.
                _gridContext
                   .AddFieldForeignKeyLookup<BatchProcessingSampleDetailRow, ListCustomer>(this,
                   BestmixToken.Field_Customer,
                   x => x.CustomerId,
                   customers,
                   null,
                   x => null,
                   SampleCustomerChanged,
                   false)
                   .WithAllowNullInput(true);
            }
            else
            {
                _gridContext
                    .AddFieldLabel(BestmixToken.Field_Responsible, x => x.Customer.DescriptionText);  
            }

            // Evaluated on demand, so the grid always sees the current BaseProcessingRows list
            // even after that list is replaced.
            _gridContext.DynamicItems = () => BaseProcessingRows;

            _sampleProcessingGridContext = _gridContext;
        }

        private Task SampleCustomerChanged(BatchProcessingSampleDetailRow row, ListCustomer customer)
        {
            // A cleared customer is sent as id -1, the same id excluded from the lookup list;
            // otherwise the chosen customer's id is sent together with the row's SampleId.
            SetSampleDetailValueBatchProcessingArg arg = customer == null ? new SetSampleDetailValueBatchProcessingArg(row.SampleId, -1)
                : new SetSampleDetailValueBatchProcessingArg(row.SampleId, customer.Id);

            return SetValueBatchProcessing(arg);
        }
    }
}
