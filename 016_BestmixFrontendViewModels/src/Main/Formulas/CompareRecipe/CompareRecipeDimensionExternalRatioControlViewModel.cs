/*
 * Holds construction-time state for the external ratio tab: the grid layout setting key, the
 * decimal count for composition columns and a working data set. It also supplies the tab's title
 * token; grid construction and filtering build on this state.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;

public partial class CompareRecipeDimensionExternalRatioControlViewModel : CompareRecipeTabViewModelBase<CompareRecipeDimensionExternalConstraintRowCollection, CompareRecipeDimensionExternalConstraintRow>
{
    private readonly NorrorelUserSettingKey _gridUserSettingKey;
    private readonly int _compositionDecimals;
    private readonly WorkingDataSet _wds;

    public CompareRecipeDimensionExternalRatioControlViewModel(CompareRecipeViewModelHelper viewModelHelper, NorrorelUserSettingKey gridUserSettingKey) : base(viewModelHelper)
    {
        _gridUserSettingKey = gridUserSettingKey;
        // Reads the composition decimal count from the user's stored JSON value. If the setting is
        // absent the value is null and falls back to 4.
        _compositionDecimals = UserSettingsService.Data.GetValueForKey(Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ??
                               4;
        _wds = new WorkingDataSet(ClientContext);
    }


    /// <summary>
    /// Token used as the tab's displayed title.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => Domain.TranslateTokens.BestmixToken.Field_ExternalRatio;
}
