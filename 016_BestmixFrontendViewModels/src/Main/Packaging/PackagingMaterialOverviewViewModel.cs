/*
 * Shows the overview list of packaging materials on top of the generic template-based overview. It
 * supplies the entity image and the message tokens for the case with no templates and for the
 * create dialog title, and it turns off customer-specific entities. New entities are created
 * through a shared helper with the packaging material create dialog. The template choices are
 * limited to those the user may create with.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Packaging;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Packaging;

public class PackagingMaterialOverviewViewModel : HasTemplateOverviewViewModel<ListPackagingMaterial, PackagingMaterial, ListPackagingMaterialTemplate>
{
    /// <summary>
    /// This is false when nothing is selected, when the selection is not a ListPackagingMaterial,
    /// or when the selection has no template.
    /// </summary>
    public override bool HasAccessReadOnTemplate => (SelectedItem as ListPackagingMaterial)?.PackagingMaterialTemplate?.HasReadPermission ?? false;

    protected override bool HasCustomerSpecificEntities => false;

    protected override NorrorelImage EntityImage => BestmixImage.PackagingMaterial;

    public PackagingMaterialOverviewViewModel() : base(BestmixToken.MsgBox_NoExistingPackagingMaterialTemplates, BestmixToken.MsgBox_CreateNewPackagingMaterialTitle)
    {
    }

    protected override async Task<PackagingMaterial> CreateNewEntity(NorrorelDomainSubType subtype)
    {
        var helper = new HasTemplateOverviewViewModelHelper<ListPackagingMaterial, PackagingMaterial, ListPackagingMaterialTemplate, PackagingMaterialCreateDialogViewModel>(this);

        return await helper.CreateNewEntity(subtype);
    }

    /// <summary>
    /// isCustomerSpecific is ignored, and templates are filtered by Create permission on the
    /// TemplateId property.
    /// </summary>
    protected override List<ListPackagingMaterialTemplate> FilterTemplatesOnCreatePermission(List<ListPackagingMaterialTemplate> templates, bool isCustomerSpecific = false)
    {
        return Permissions.FilterForGivenDomainTypeSecurityProperty(templates, BestmixDomainType.PackagingMaterial, nameof(PackagingMaterial.TemplateId), EntityPermission.Create, null);
    }
}
