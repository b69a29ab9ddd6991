/*
 * A view model backs the formulas tab of a ration project. It reports which ration functions the
 * user may use, and it builds the plus button that adds existing rations to the project. When
 * rations are picked in the flyout, it first asks for entity locks when needed, then runs the
 * server function that adds them, and only then adds them to the project shown on screen. The
 * picker list comes from all ration list objects, wrapped and sorted so that the most relevant
 * rations come first.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

[UseViewFrom(typeof(FormulaProjectFormulasViewModel<,,,,>))]
public sealed class RationProjectFormulasViewModel : FormulaProjectFormulasViewModel<RationProject, RationProjectTemplate, Ration, RationTemplate, ListRation>
{
    /// <summary>
    /// The limit and nutrient-target flags read the ration-specific function permissions, so the
    /// shared base view model can gate those edits without knowing the formula type.
    /// </summary>
    protected override bool HasFunctionManageLowerAndUpperLimits
    {
        get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageLowerAndUpperLimits); }
    }

    protected override bool HasFunctionManageNutrientTargets
    {
        get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageNutrientTargets); }
    }

    public RationProjectFormulasViewModel(FormulaProjectEditController controller) : base(controller)
    {
    }

    /// <summary>
    /// The button title puts the translated ration type name into the Add label. The flyout loads
    /// its rows lazily through GetWrappedRations each time it needs them.
    /// </summary>
    protected override NorrorelMenuItem CreatePlusButton()
    {
        var domainType = BestmixDomainType.Ration;
        var addTitle = BestmixToken.UILabel_Add.WithParams(domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
        var flyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<FormulaListRationWrapper>(
            async () => await GetWrappedRations());
        // Only rations whose CustomerId equals the project's customer pass this filter.
        flyout.Filter = new NorrorelFilter<FormulaListRationWrapper>(x => x.CustomerId, NorrorelFilterOperator.Equals, Entity.CustomerId);
        flyout.EntitiesSelected += async (_, args) =>
        {
            var selections = args.Entities.Select(x => NorrorelTypedId.Create(domainType, x.Id)).ToList();
            // Locks are requested only when the helper decides they are needed. If the lock
            // attempt returns CancelCurrentAction, the handler returns before any server call, so
            // the project is not changed.
            if (EntityLockHelper.ShouldLockEntities(Entity, Permissions, IsViewMode))
            {
                var lockResult = await Controller.ProjectEditLockStrategy.TryGetLocksOnFormulaAddingToProject(Entity, selections, this);
                if (lockResult == LockResult.CancelCurrentAction)
                    return;
            }

            // The server call runs first and the local add second, so the screen only reflects
            // rations the add function was asked to attach.
            await ExecuteFunction(ApiFunction.ProjectAddFormulas, Entity, new Norrorel.Framework.Core.FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            await AddFormulasToProject(args.Entities.Cast<FormulaListRationWrapper>().Select(w => w.Ration));
        };
        return NorrorelPlusButtonBuilder.Create(addTitle, flyout);
    }

    /// <summary>
    /// OrderByDescending on a bool puts true first, so rations with a CustomerId other than -1 come
    /// first. In the ThenBy steps false sorts before true, so rations from SelectedSiteForFilterId
    /// come next, then the rest by site description and code. For example, a customer ration at
    /// another site sorts above a ration with CustomerId -1 at the selected site.
    /// </summary>
    private async Task<List<FormulaListRationWrapper>> GetWrappedRations()
    {
        return
            [.. (await ApiClient.GetListObjects<ListRation>())
                .Select(r => new FormulaListRationWrapper(r.Id))
                .OrderByDescending(x => x.CustomerId != -1)
                .ThenBy(x => x.SiteId != SelectedSiteForFilterId)
                .ThenBy(x => x.Site.DescriptionOrNoDescription)
                .ThenBy(x => x.Code)];
    }
}
