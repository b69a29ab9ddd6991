/*
 * Lists production order projects in an overview tied to project templates. The generic base class
 * does the listing and creation flow, and this class supplies the message tokens, the image and
 * the entity-specific rules. Creating an entity is handed to a helper that opens the
 * production-order-project create dialog. The templates offered for creation are narrowed to those
 * the user may create with. Copying is turned off and no customer-specific entities are used.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects;

public class ProductionOrderProjectOverviewViewModel : HasTemplateOverviewViewModel<ListProductionOrderProject,
    ProductionOrderProject, ListProductionOrderProjectTemplate>
{
    /// <summary>
    /// Passes the production-order-project message tokens to the base; the second constructor lets
    /// a caller supply other tokens.
    /// </summary>
    public ProductionOrderProjectOverviewViewModel(
        CustomProductionOrdersCache customProductionOrdersCache)
        : base(BestmixToken.MsgBox_NoExistingProductionOrderProjectTemplates,
            BestmixToken.MsgBox_CreateNewProductionOrderProjectTitle)
    {
    }

    public ProductionOrderProjectOverviewViewModel(
        NorrorelTranslateToken noExistingEntityTemplatesToken,
        NorrorelTranslateToken createNewEntityTitleToken,
        CustomProductionOrdersCache customProductionOrdersCache) 
        : base(noExistingEntityTemplatesToken, createNewEntityTitleToken)
    {
    }

    public override bool CanCopy => false;

    /// <summary>
    /// True only when the selection is a ListProductionOrderProject whose template is present and
    /// readable. A null selection, another item type or a null template all give false.
    /// </summary>
    public override bool HasAccessReadOnTemplate =>
        SelectedItem is ListProductionOrderProject productionOrderProject &&
        productionOrderProject.ProductionOrderProjectTemplate?.HasReadPermission == true;

    protected override bool HasCustomerSpecificEntities => false;

    protected override NorrorelImage EntityImage
        => BestmixImage.ProductionOrderProject;

    protected override Task<ProductionOrderProject> CreateNewEntity(NorrorelDomainSubType subtype)
    {
        // A new helper is made on each call and is bound to this overview, which gives it the
        // context it needs for the create dialog.
        var createEntityHelper
            = new HasTemplateOverviewViewModelHelper<ListProductionOrderProject, ProductionOrderProject,
                ListProductionOrderProjectTemplate, ProductionOrderProjectCreateDialogViewModel>(this);

        return createEntityHelper.CreateNewEntity(subtype);
    }

    protected override List<ListProductionOrderProjectTemplate>
        FilterTemplatesOnCreatePermission(
            List<ListProductionOrderProjectTemplate> templates,
            bool isCustomerSpecific = false)
    {
        // Keeps only the templates for which the user holds Create permission on the TemplateId
        // property of the ProductionOrderProject domain type.
        return Permissions.FilterForGivenDomainTypeSecurityProperty(
            templates, BestmixDomainType.ProductionOrderProject,
            nameof(ProductionOrderProject.TemplateId) , EntityPermission.Create);
    }
}
