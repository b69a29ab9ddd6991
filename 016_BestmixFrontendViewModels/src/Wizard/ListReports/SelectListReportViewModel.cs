/*
 * Dialog listing the list reports available for one list type as a bar of buttons. The generic
 * list type is mapped to a domain type name, which picks both the dialog title token and the
 * button set built by ListReportsWizardHelper. Recipe, Ration, Ingredient and Product are handled.
 * The selected ids are passed to the recipe, ration and ingredient button sets but not to the
 * product one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports;

internal sealed class SelectListReportViewModel<TList> : ButtonBarDialogViewModelBase where TList : class, IListObject, new()
{
    #region Fields

    /// <summary>
    /// Builds the report buttons; it is created with this dialog and the wizard owner.
    /// </summary>
    private readonly ListReportsWizardHelper _wizardHelper;

    #endregion

    #region Properties

    public override NorrorelTranslateToken DisplayToken => DisplayTokenOverride;

    /// <summary>
    /// The setter raises change notifications for both DisplayToken and itself, since DisplayToken
    /// just returns this value; assigning an equal token raises nothing.
    /// </summary>
    public NorrorelTranslateToken DisplayTokenOverride
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayToken)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayTokenOverride)));
        }
    }

    #endregion

    #region Constructor

    public SelectListReportViewModel(ViewModelBase wizardOwner, List<int> selectedIds)
    {
        _wizardHelper = new ListReportsWizardHelper(this, wizardOwner);

        // Window size is stored under the list reports key, with 400 and 200 given as defaults.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.ListReports, 400, 200);
        Icon = BestmixImage.ListReport;

        // An unsupported type throws here, before CreateButtons runs.
        DisplayTokenOverride = SetDisplayToken(NorrorelDomainType.GetByType<TList>().Name);
        Buttons = CreateButtons(selectedIds);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Each button set is ordered by token. The empty fallback is not reached from the constructor,
    /// because SetDisplayToken has already thrown for any other type.
    /// </summary>
    private NorrorelMenuItemCollection CreateButtons(List<int> selectedIds)
    {
        return NorrorelDomainType.GetByType<TList>().Name switch
        {
            nameof(BestmixDomainType.Recipe) => _wizardHelper.GetRecipeListReportsButtons(selectedIds).OrderByToken(),
            nameof(BestmixDomainType.Ration) => _wizardHelper.GetRationListReportsButtons(selectedIds).OrderByToken(),
            nameof(BestmixDomainType.Ingredient) => _wizardHelper.GetIngredientListReportsButtons(selectedIds).OrderByToken(),
            nameof(BestmixDomainType.Product) => _wizardHelper.GetProductListReportButtons().OrderByToken(),
            _ => new NorrorelMenuItemCollection()
        };
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Maps the domain type name to the dialog title token; a new list type has to be added both
    /// here and in CreateButtons.
    /// </summary>
    private static NorrorelTranslateToken SetDisplayToken(string domainTypeName)
    {
        return domainTypeName switch
        {
            nameof(BestmixDomainType.Recipe) => BestmixToken.UILabel_ListReportsRecipes,
            nameof(BestmixDomainType.Ration) => BestmixToken.UILabel_ListReportsRations,
            nameof(BestmixDomainType.Ingredient) => BestmixToken.UILabel_ListReportsIngredients,
            nameof(BestmixDomainType.Product) => BestmixToken.UILabel_ListReportsProducts,
            _ => throw new NotImplementedException($"This type {domainTypeName} has not yet been implemented, please extend the Viewmodel with this type.")
        };
    }

    #endregion
}
