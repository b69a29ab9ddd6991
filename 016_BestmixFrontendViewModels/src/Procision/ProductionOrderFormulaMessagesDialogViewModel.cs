/*
 * Shows a dialog with a read-only grid of formula messages, one row per production order and
 * product. The constructor stores the row collection and a user setting key and sets the title and
 * image passed in by the caller. OnInitialized first runs the base initialization, then builds the
 * grid. The grid defines its columns, binds the stored collection as its items and applies the
 * column settings stored under the key.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Procision
{
    public class
        ProductionOrderFormulaMessagesDialogViewModel : DialogViewModelBase, ICanConfirm
    {
        /// <summary>
        /// The rows shown in the grid, supplied by the caller and assigned as the grid items when
        /// the grid is built.
        /// </summary>
        private readonly ProductionOrderFormulaMessageRowCollection _formulaMessageRowCollection;
        /// <summary>
        /// Key under which the grid's user settings, such as column layout, are read or created.
        /// </summary>
        private readonly NorrorelUserSettingKey _userSettingsKey;
        private NorrorelGridContext<ProductionOrderFormulaMessageRow> _formulaMessagesContext;

        public ProductionOrderFormulaMessagesDialogViewModel(
            ProductionOrderFormulaMessageRowCollection formulaMessageRowCollection,
            NorrorelTranslateToken displayToken,
            NorrorelUserSettingKey userSettingsKey,
            NorrorelImage dialogImage)
        {
            _formulaMessageRowCollection = formulaMessageRowCollection;
            _userSettingsKey = userSettingsKey;
            DisplayToken = displayToken;
            UseModernStyle = false;
            Image = dialogImage;
        }

        public override NorrorelTranslateToken DisplayToken { get; }

        public override NorrorelImage Image { get; }

        public NorrorelGridContext<ProductionOrderFormulaMessageRow>
            FormulaMessagesContext
        {
            get => _formulaMessagesContext;
            set
            {
                if (Equals(_formulaMessagesContext, value))
                {
                    return;
                }

                _formulaMessagesContext = value;
                OnPropertyChanged(() => FormulaMessagesContext);
            }
        }

        public override async Task OnInitialized()
        {
            // The base initialization runs before the grid is created and assigned.
            await base.OnInitialized();
            FormulaMessagesContext = CreateFormulaMessagesContext();
        }

        private NorrorelGridContext<ProductionOrderFormulaMessageRow>
            CreateFormulaMessagesContext()
        {
            var fieldGridContext =
                new NorrorelGridContext<ProductionOrderFormulaMessageRow>();

            // The first two columns identify the production order; the following columns describe
            // its product.
            fieldGridContext.AddFieldText(
                NorrorelTranslateToken.Field_Code,
                x => x.ProductionOrderCode);

            fieldGridContext.AddFieldText(
                NorrorelTranslateToken.Field_Description,
                x => x.ProductionOrderDescription);

            fieldGridContext.AddFieldText(
                BestmixToken.Field_ProductCode,
                x => x.ProductCode);

            fieldGridContext.AddFieldText(
                BestmixToken.Field_ProductSite,
                x => x.ProductSite);

            // The customer column exists but starts hidden, and it can be shown through the grid's
            // user settings.
            fieldGridContext.AddFieldText(
                BestmixToken.Field_ProductCustomer,
                x => x.ProductCustomer).WithIsVisible(false);

            fieldGridContext.AddFieldText(
                BestmixToken.Field_ProductDescription,
                x => x.ProductDescription);


            fieldGridContext.AddFieldText(
                BestmixToken.Field_ProductionLine,
                x => x.ProductionLine);

            // The message text is the last column.
            fieldGridContext.AddFieldText(
                BestmixToken.Field_Message,
                x => x.Message);

            // The grid is bound to the collection instance given to the constructor.
            fieldGridContext.Items = _formulaMessageRowCollection;
            // Loads the stored settings for this key, or creates them, so that the grid layout
            // carries over between openings.
            fieldGridContext.UserSettings = UserSettingsService.Controls
                .GetOrCreateUserSetting(_userSettingsKey);
            return fieldGridContext;
        }
    }
}
