/*
 * Lists product masters on a template-based overview screen and controls what the user may do
 * there. Creating an entry needs a feature flag and offers only templates the user may create
 * from, checked against either the customer or the general permission version. The entry is built
 * by a shared helper that opens the product master create dialog. When batch processing is
 * allowed, a ribbon button opens a wizard for the selected items the user may update.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf;
using System.Collections.Generic;
using System.Threading.Tasks;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters
{
    public class ProductMasterOverviewViewModel : HasTemplateOverviewViewModel<ListProductMaster, ProductMaster, ListProductMasterTemplate>
    {
        public override bool CanCreateNew => Permissions.HasFeature(BestmixFeature.ManageProductMasters);
        /// <summary>
        /// False when nothing is selected, when the selection is not a ListProductMaster, or when
        /// it has no template.
        /// </summary>
        public override bool HasAccessReadOnTemplate => (SelectedItem as ListProductMaster)?.ProductMasterTemplate?.HasReadPermission ?? false;
        protected override NorrorelImage EntityImage => BestmixImage.ProductMaster;

        /// <summary>
        /// Both the feature and the function permission must be present; otherwise no batch
        /// processing button is created.
        /// </summary>
        public bool HasAccessBatchProcessing => Permissions.HasFeature(BestmixFeature.BatchProcessing) && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductMasterFunction_BpDetail);
        

        public ProductMasterOverviewViewModel() : base(
            BestmixToken.MsgBox_NoExistingProductMasterTemplates, 
            BestmixToken.MsgBox_CreateNewProductMasterTitle)
        {
        }

        protected override async Task<ProductMaster> CreateNewEntity(NorrorelDomainSubType subtype)
        {
            return await new HasTemplateOverviewViewModelHelper<ListProductMaster, ProductMaster, ListProductMasterTemplate, ProductMasterCreateDialogViewModel>(this).CreateNewEntity(subtype);
        }

        protected override List<ListProductMasterTemplate> FilterTemplatesOnCreatePermission(List<ListProductMasterTemplate> templates, bool isCustomerSpecific = false)
        {
            // Only one version name is checked: Customer for customer-specific templates,
            // otherwise General.
            var permissionChecks = isCustomerSpecific
                ? new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name }
                : new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.General.Name };
            // Templates are matched through ProductMaster.TemplateId, so only those allowing
            // Create under the chosen version remain.
            return Permissions.FilterForGivenDomainTypeSecurityProperty(templates, BestmixDomainType.ProductMaster, nameof(ProductMaster.TemplateId), EntityPermission.Create, permissionChecks);
        }

        protected override void CreateAdditionalButtons(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            if (HasAccessBatchProcessing)
            {
                // The command can always run because the button is only added after the access
                // check above.
                buttonGroupsCollection.AddToSpecificGroup(30,
                    new NorrorelMenuButton(
                        BestmixToken.Ribbon_Page_BatchProcessing,
                        BestmixImage.BatchProcessing,
                        CommandBuilder.CreateAsync(BatchProcessing),
                        () => true));
            }
        }

        private async Task BatchProcessing()
        {
            // Selected items without update permission are left out before the wizard opens.
            var entities = GetSelectedItemsWithUpdatePermission();
            var batchProcessingWizardHelper = new BatchProcessingPerfWizardHelper(null, entities, this);
            await batchProcessingWizardHelper.ShowProductMasterDetailWizard(this);
        }
    }
}
