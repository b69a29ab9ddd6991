/*
 * Runs the overview list of multiblend recipes and limits both what users can create and what the
 * list shows by the MultiblendSilver, MultiblendGold and MultiblendPlatinum features. Creating
 * needs Silver. Templates offered for creation are first filtered by create permission, then
 * narrowed to the project types the held tiers allow. The list filter combines the base overview
 * filter with exclusions for project types whose tier is missing. The copy and template-read flags
 * are taken from the selected list row.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Multiblend;
using Bestmix.Domain.TranslateTokens;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed class RecipeMultiblendOverviewViewModel : HasTemplateOverviewViewModel<ListRecipeMultiblend, RecipeMultiblend, ListRecipeProjectTemplate>
{
    protected override NorrorelImage EntityImage => DomainType.Image;

    public override bool IsViewModeButtonVisible => true;

    /// <summary>
    /// Creating is gated by Silver alone; the higher tiers only narrow which templates are offered.
    /// </summary>
    public override bool CanCreateNew => Permissions.HasFeature(BestmixFeature.MultiblendSilver, false);
    public bool IsNotMultiblendSilver => !Permissions.HasFeature(BestmixFeature.MultiblendSilver, false);
    public bool IsNotMultiblendGold => !Permissions.HasFeature(BestmixFeature.MultiblendGold, false);
    public bool IsNotMultiblendPlatinum => !Permissions.HasFeature(BestmixFeature.MultiblendPlatinum, false);

    /// <summary>
    /// Delegates to the shared template helper, using this overview's create dialog view model.
    /// </summary>
    protected override async Task<RecipeMultiblend> CreateNewEntity(NorrorelDomainSubType subtype)
    {
        return await new HasTemplateOverviewViewModelHelper<ListRecipeMultiblend, RecipeMultiblend, ListRecipeProjectTemplate,
            RecipeMultiblendCreateDialogViewModel>(this).CreateNewEntity(subtype);
    }

    /// <summary>
    /// Uses the General permission version for normal creation and the Customer version when
    /// isCustomerSpecific is true. It checks Create rights through each template's
    /// ProjectTemplateId and keeps only MultiblendProject subtypes.
    /// </summary>
    protected override List<ListRecipeProjectTemplate> FilterTemplatesOnCreatePermission(List<ListRecipeProjectTemplate> templates, bool isCustomerSpecific = false)
    {
        IEnumerable<ListRecipeProjectTemplate> customerAccessedList = Permissions.FilterForGivenDomainTypeSecurityProperty(
                templates,
                BestmixDomainType.RecipeMultiblend,
                "ProjectTemplateId",
                EntityPermission.Create,
                !isCustomerSpecific ? new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.General.Name } : new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.Customer.Name },
                takePermissionFromList: true)
            .Where(x => x.DomainSubTypeName == BestmixFormulaProjectType.MultiblendProject.Name);

        // Tiers are checked lowest first in an else-if chain, so only the first missing tier
        // applies. No Silver leaves Batch only; Silver without Gold adds SingleSite; Gold without
        // Platinum allows every type but MultiDimension; with Platinum nothing more is removed.
        if (IsNotMultiblendSilver)
        {
            customerAccessedList = customerAccessedList.Where(
                x => x.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectBatch.Name);
        }
        else if (IsNotMultiblendGold)
        {
            customerAccessedList = customerAccessedList.Where(
                x => x.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectBatch.Name ||
                     x.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectSingleSite.Name);
        }
        else if (IsNotMultiblendPlatinum)
        {
            customerAccessedList = customerAccessedList.Where(
                x => x.ProjectTypeName !=
                     BestmixFormulaProjectSpecificType.MultiblendProjectMultiDimension.Name);
        }

        return customerAccessedList.ToList();
    }

    protected override INorrorelFilter CreateOverviewFilter()
    {
        // Unlike the template chain, these checks are independent and each removes one type. With
        // Silver only, MultiSite and MultiDimension rows are hidden. With no tier, SingleSite,
        // MultiSite and MultiDimension are all hidden, while other types still show.
        INorrorelFilter baseFilter = base.CreateOverviewFilter();

        NorrorelFilter<ListRecipeMultiblend> typeFilter = new NorrorelFilter<ListRecipeMultiblend>();

        if (IsNotMultiblendSilver)
        {
            typeFilter.AddFilterField(
                NorrorelBooleanOperator.And,
                listRecipeMultiblend => listRecipeMultiblend.ProjectTypeName, NorrorelFilterOperator.NotEqual,
                BestmixFormulaProjectSpecificType.MultiblendProjectSingleSite.Name);
        }

        if (IsNotMultiblendGold)
        {
            typeFilter.AddFilterField(
                NorrorelBooleanOperator.And,
                listRecipeMultiblend => listRecipeMultiblend.ProjectTypeName, NorrorelFilterOperator.NotEqual,
                BestmixFormulaProjectSpecificType.MultiblendProjectMultiSite.Name);
        }

        if (IsNotMultiblendPlatinum)
        {
            typeFilter.AddFilterField(
                NorrorelBooleanOperator.And,
                listRecipeMultiblend => listRecipeMultiblend.ProjectTypeName, NorrorelFilterOperator.NotEqual,
                BestmixFormulaProjectSpecificType.MultiblendProjectMultiDimension.Name);
        }

        // Joins both filters with And, so the base criteria still apply.
        return new NorrorelFilter<ListRecipeMultiblend>(NorrorelBooleanOperator.And, new INorrorelFilter[]
        {
            baseFilter,
            typeFilter
        });
    }

    /// <summary>
    /// The two copy-to-new flags split on the selected row's CustomerId being -1: customer-specific
    /// copy when it is not -1, plain copy when it is.
    /// </summary>
    public override bool AllowCopyToNewCustomerSpecific
    {
        get
        {
            return (SelectedItem as ListRecipeMultiblend)?.CustomerId != -1;
        }
    }

    public override bool AllowCopyToNew
    {
        get
        {
            // With no selected ListRecipeMultiblend the comparison is against null and yields
            // false.
            return (SelectedItem as ListRecipeMultiblend)?.CustomerId == -1;
        }
    }

    public override bool AllowCopyToExisting
    {
        get
        {
            // Copying into an existing multiblend is never offered from this overview.
            return false;
        }
    }

    /// <summary>
    /// Passes the base the token for the message shown when no templates exist and the token for
    /// the create-new label.
    /// </summary>
    public RecipeMultiblendOverviewViewModel() : base(BestmixToken.MsgBox_NoExistingMultiblendProjectTemplates, BestmixToken.UiLabel_CreateNewMultiblendProject)
    {
    }

    public override bool HasAccessReadOnTemplate
    {
        get
        {
            // False when there is no selected row, the row has no template, or the template lacks
            // read permission.
            return (SelectedItem as ListRecipeMultiblend)?.RecipeProjectTemplate?.HasReadPermission == true;
        }
    }
}
