/*
 * Lets the user enter prices for formula ingredients that have none, one grid row per ingredient.
 * OnInitialized wraps the given composition rows into AskPriceRow objects and then builds a grid
 * whose three price columns send each edit to the FormulaSetMaterialPrice shared function on the
 * formula. The most recent price call is kept as a task, so Confirm and CanClose can await it
 * before they run their own shared functions. Confirm accepts the missing prices. Closing
 * afterwards resets the revert state, while closing without confirming reverts the ingredient
 * prices, unless no price edit was ever started.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public class FormulaAskPricesDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        private NorrorelGridContext<AskPriceRow> _askPriceGridContext;
        public override NorrorelImage Image => BestmixImage.Price;

        public NorrorelGridContext<AskPriceRow> AskPriceGridContext
        {
            get { return _askPriceGridContext; }
            set
            {
                if (Equals(_askPriceGridContext, value)) return;
                _askPriceGridContext = value;
                OnPropertyChanged(nameof(AskPriceGridContext));
            }
        }

        /// <summary>
        /// Formula that every shared function in this dialog runs against; the price decorators
        /// also read its customer.
        /// </summary>
        public Formula Entity = null;
        private AskPriceRowCollection _priceRows;

        public AskPriceRowCollection PriceRows
        {
            get { return _priceRows; }
            set
            {
                if (Equals(_priceRows, value)) return;
                _priceRows = value;
                OnPropertyChanged(nameof(PriceRows));
            }
        }

        /// <summary>
        /// Confirm and Cancel both follow _canAct, which CanClose clears before its final shared
        /// call so neither button can be used while that call runs.
        /// </summary>
        public override bool CanConfirm => _canAct;
        public override bool CanCancel => _canAct;

        private bool _canAct = true;
        /// <summary>
        /// Number of decimals shown by all three price columns.
        /// </summary>
        private readonly int _priceValuesDecimals;
        /// <summary>
        /// Kept from the constructor and turned into grid rows only in OnInitialized.
        /// </summary>
        private readonly IEnumerable<CompositionRow> _ingredientRowsWithoutPrice;
        /// <summary>
        /// Sent as the last argument of each price call and cleared after a call completes, so
        /// calls started before the first one finishes carry true and later ones carry false.
        /// </summary>
        private bool _setPricesToRevert = true;
        /// <summary>
        /// Set by Confirm; CanClose uses it to choose between resetting and reverting prices.
        /// </summary>
        private bool _confirmed = false;
        /// <summary>
        /// Holds only the most recently started price call, since each edit overwrites it.
        /// </summary>
        private Task _formulaSetMaterialPriceTask = null;

        public FormulaAskPricesDialogViewModel(Formula formula, IEnumerable<CompositionRow> ingredientRowsWithoutPrice, int priceValuesDecimals)
        {
            UseModernStyle = false;
            DialogTitle = BestmixToken.UiLabel_SetIngredientPrices;
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Formula_AskPrices_Dialog);
            Entity = formula;
            _priceValuesDecimals = priceValuesDecimals;
            _ingredientRowsWithoutPrice = ingredientRowsWithoutPrice;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            
            // Rows are built before the grid, whose DynamicItems reads PriceRows.
            BuildPriceRows(_ingredientRowsWithoutPrice);
            BuildAskPriceGridContext();
        }

        private void BuildAskPriceGridContext()
        {
            var g = new NorrorelGridContext<AskPriceRow>();

            g.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
            g.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
            // The Description column keeps its field but is bound to the composition value's
            // material description instead of the ingredient's description text.
            g.ReplaceFieldBindingPath(x => x.Ingredient.DescriptionText, x => x.CompositionValue.MaterialDescription);
            g.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
            g.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionText);

            g.AddFieldLabel(BestmixToken.Field_MaterialCode, x => x.Formula.Code);
            g.AddFieldLabel(BestmixToken.Field_MaterialDescription, x => x.Formula.DescriptionText);
            g.AddFieldLabel(BestmixToken.Field_MaterialExtendedDescription, x => x.Formula.ExtendedDescriptionText).WithIsVisible(false);
            g.AddFieldLabel(BestmixToken.Field_MaterialSite, x => x.FormulaSite);

            g.AddFieldLabel(BestmixToken.Field_MaterialCustomer, x => x.FormulaCustomer);
            g.AddFieldLabel(BestmixToken.Field_MaterialVersion, x => x.Formula.DisplayVersion);

            var settings = new ApplicationSettings(ClientContext);
            // The hidden status column exists only when either status setting is on.
            if (settings.UseRecipeStatuses || settings.UseStatuses)
            {
                g.AddFieldLabel(BestmixToken.Field_MaterialStatus, x => x.Status).WithIsVisible(false);
            }
            g.AddFieldLabel(BestmixToken.Field_Pricelist, x => x.IngredientPriceList.DescriptionOrNoDescription);

            //Concentrate
            if (Entity.FormulateAsConcentrate)
            {
                // The concentrate column is added only for formulas formulated as concentrate.
                g.AddFieldCheckBox(BestmixToken.Field_Concentrate, x => x.IsConcentrate);
            }

            g.AddFieldImage(BestmixToken.Field_Availability, x => x.MaterialConstraint.AvailableImage, x => x.MaterialConstraint.AvailableToken);
            g.AddFieldCheckBox(BestmixToken.Field_Use, x => x.MaterialConstraint.Use);

            // The same six bindings are handed to every price decorator, naming the
            // composition-value properties that the price decoration reads.
            var decorationBindings = new[]
            {
                BindingFactory.Create<Dtos.Formulas.AskPriceRow>(x => x.CompositionValue.VisualPrice),
                BindingFactory.Create<Dtos.Formulas.AskPriceRow>(x => x.CompositionValue.VisualPriceOnDM),
                BindingFactory.Create<Dtos.Formulas.AskPriceRow>(x => x.CompositionValue.VisualPriceOnPercentDM),
                BindingFactory.Create<Dtos.Formulas.AskPriceRow>(x => x.CompositionValue.IsPriceOverlay),
                BindingFactory.Create<Dtos.Formulas.AskPriceRow>(x => x.CompositionValue.IngredientPriceSiteId),
                BindingFactory.Create<Dtos.Formulas.AskPriceRow>(x => x.CompositionValue.IngredientPriceCustomerId),
            };

            // Each price column passes its own property name, so editing this column sends
            // "VisualPriceOnDM" as fieldName (nameof yields only the last identifier). Read-only
            // state is chosen per row here and in the percent-DM column, while the plain price
            // column passes no read-only selector. The decorator gets the customer description
            // only when the formula has a customer, otherwise null.
            var priceOnDmField = g.AddFieldNumeric(BestmixToken.Field_PriceOnDM, x => x.CompositionValue.VisualPriceOnDM, x => x.IsPriceOnDryMatterReadOnly, null, o => SetFormulaMaterialPrice(o, nameof(AskPriceRow.CompositionValue.VisualPriceOnDM)), null, null)
            .WithDecorator(x => DecorationHelper.MaterialPriceDecorator(Entity.HasCustomer ? Entity.Customer.DescriptionOrNoDescription : null, x.CurrentRow.CompositionValue, x.CellValue), decorationBindings);
            var priceOnPercentDmField = g.AddFieldNumeric(BestmixToken.Field_PriceOnPercentDM, x => x.CompositionValue.VisualPriceOnPercentDM, x => x.IsPriceOnPercentDryMatterReadOnly, null, o => SetFormulaMaterialPrice(o, nameof(AskPriceRow.CompositionValue.VisualPriceOnPercentDM)))
            .WithDecorator(x => DecorationHelper.MaterialPriceDecorator(Entity.HasCustomer ? Entity.Customer.DescriptionOrNoDescription : null, x.CurrentRow.CompositionValue, x.CellValue), decorationBindings);
            var priceField = g.AddFieldNumeric(BestmixToken.Field_Price, x => x.CompositionValue.VisualPrice, null, null, o => SetFormulaMaterialPrice(o, nameof(AskPriceRow.CompositionValue.VisualPrice)))
                .WithDecorator(x => DecorationHelper.MaterialPriceDecorator(Entity.HasCustomer ? Entity.Customer.DescriptionOrNoDescription : null, x.CurrentRow.CompositionValue, x.CellValue), decorationBindings);
            // The chained assignment gives all three price columns the same decimal count.
            priceOnDmField.NumberOfDecimals = priceOnPercentDmField.NumberOfDecimals = priceField.NumberOfDecimals = _priceValuesDecimals;

            // A lambda is used so the grid reads whatever collection PriceRows holds at that
            // moment.
            g.DynamicItems = () => PriceRows;
            g.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_AskPrices_AskPricesGrid);
            AskPriceGridContext = g;
        }

        private async Task SetFormulaMaterialPrice(RowCellValue rowCellValue, string fieldName)
        {
            // The row is cast to AskPriceRow and the cell to a nullable double, so a cleared cell
            // is sent as a null price.
            var r = (AskPriceRow)rowCellValue.CurrentRow;
            var priceValue = (double?)rowCellValue.CellValue;

            var arg = new FormulaSetMaterialPriceArg(new FormulaMaterialArg(r.ParentFormulaTypedId, r.IngredientTypedId, r.IsConcentrate), priceValue, fieldName, false, _setPricesToRevert);
            // The task is stored before it is awaited so that Confirm or CanClose, if called
            // meanwhile, can wait for it.
            _formulaSetMaterialPriceTask = ExecuteSharedFunction(SharedFunction.FormulaSetMaterialPrice, Entity, new FunctionArgument().WithJsonObject(arg));
            await _formulaSetMaterialPriceTask;
            _setPricesToRevert = false; //once changed value because of setMaterialPrice function, values do not have to be reverted.
        }

        private void BuildPriceRows(IEnumerable<CompositionRow> ingredientRowsWithoutPrice)
        {
            var priceRows = new AskPriceRowCollection();
            // Every row gets the formula's ConcentrateRecipeId along with its composition row.
            ingredientRowsWithoutPrice.ForEach(x => priceRows.Add(new AskPriceRow(x, Entity.ConcentrateRecipeId)));
            PriceRows = priceRows;
        }

        public override async Task<bool> Confirm()
        {
            // The base result is not used; this method returns true once the accept call has
            // finished.
            await base.Confirm();

            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                if (_formulaSetMaterialPriceTask != null) await _formulaSetMaterialPriceTask; //setPrices must be done before accept
                // The accept call takes no argument and runs under the wait cursor and busy
                // indicator.
                await ExecuteSharedFunction(SharedFunction.FormulaAcceptMissingIngredientPrices, Entity, null);
            }

            // Set only after the accept call completes, so a failing accept leaves CanClose on the
            // revert path.
            _confirmed = true;
            return true;
        }

        public override async Task<bool> CanClose()
        {
            await base.CanClose();

            // A pending price call is awaited first. If no price call has ever started, nothing
            // was changed, so the dialog closes with no revert or reset call.
            if (_formulaSetMaterialPriceTask != null) await _formulaSetMaterialPriceTask;
            if (_setPricesToRevert && _formulaSetMaterialPriceTask == null) return true;

            // From here on, Confirm and Cancel report false.
            _canAct = false;

            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                // After a confirm the revert state is reset and the entered prices stay. Otherwise
                // the prices are reverted with a false flag. Either way the dialog may close.
                if (_confirmed) await ExecuteSharedFunction(SharedFunction.FormulaResetPricesToRevert, Entity, null);
                else await ExecuteSharedFunction(SharedFunction.FormulaRevertIngredientPrices, Entity, new FunctionArgument().WithBool(false));
            }

            return true;
        }
    }
}
