/*
 * Shows a grid of formula messages taken from the collection passed to the constructor. The column
 * layout is built in OnInitialized. The collection field is readonly, so the grid's DynamicItems
 * always returns that same collection. Grid settings are stored under the key the caller supplies.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Dialogs;

public sealed class FormulaMessagesDialogViewModel : DialogViewModelBase, Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.ICanConfirm
{
    NorrorelGridContext<FormulaMessageRow> formulaMessagesContext;
    /// <summary>
    /// The reference is fixed at construction, and the grid reads it on each request for items.
    /// </summary>
    readonly FormulaMessageRowCollection _formulaMessageRowCollection;
    readonly NorrorelUserSettingKey _userSettingsKey;

    #region Public Properties
    public NorrorelGridContext<FormulaMessageRow> FormulaMessagesContext
    {
        get => formulaMessagesContext;
        set
        {
            if (Equals(formulaMessagesContext, value))
            {
                return;
            }

            formulaMessagesContext = value;
            OnPropertyChanged(nameof(FormulaMessagesContext));
        }
    }
    public NorrorelImage DialogImage { get; }
    public override NorrorelTranslateToken DisplayToken { get; }
    public override NorrorelImage Image => DialogImage;
    #endregion (Properties)

    public FormulaMessagesDialogViewModel(FormulaMessageRowCollection formulaMessageRowCollection, NorrorelTranslateToken displayToken, NorrorelUserSettingKey userSettingsKey, NorrorelImage dialogImage)
    {
        _formulaMessageRowCollection = formulaMessageRowCollection;
        _userSettingsKey = userSettingsKey;
        DisplayToken = displayToken;
        UseModernStyle = false;
        DialogImage = dialogImage;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The grid context exists only after initialization; FormulaMessagesContext is null before
        // then.
        FormulaMessagesContext = CreateFormulaMessagesContext();
    }

    private NorrorelGridContext<FormulaMessageRow> CreateFormulaMessagesContext()
    {
        var apsettings = new ApplicationSettings(ClientContext);
        var context = new NorrorelGridContext<FormulaMessageRow>();

        // The Code column is editable here, while the description, site, customer and message
        // columns are labels.
        context.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Formula.Code, isEditable: true);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Formula.DescriptionText);
        // Present in the grid but hidden at first.
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Formula.ExtendedDescriptionText).WithIsVisible(false);
        context.AddFieldLabel(BestmixToken.Field_Site, x => x.Formula.Site.DescriptionOrNoDescription);
        context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Formula.Customer.DescriptionOrNoDescription);

        // The Version column is added only when the application settings enable recipe versions.
        if (apsettings.UseRecipeVersions)
        {
            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Formula.Version, isEditable: true);
        }

        // Each row's message is shown as the translated text of its token.
        context.AddFieldLabel(BestmixToken.Field_Message, x => x.Token.TokenTranslatedValue);

        context.DynamicItems = () => _formulaMessageRowCollection;
        // Grid user settings are fetched or created under the key given by the caller.
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_userSettingsKey);

        return context;
    }
}
