/*
 * Drives a dialog that adds extra ingredients to one product of a formula composition. On
 * initialization it asks the API to create a temporary ProductMaster carrying the preferred
 * extra-ingredient action and the product's site and customer keys. It then hands that
 * ProductMaster to ExtraIngredientsViewModelHelper, which builds the action form, an optional plus
 * button and the ingredient grid. The OK button runs Save, which sends any entered rows to a
 * shared function, closes the temporary ProductMaster, lets the parent view model add the returned
 * materials, optionally rounds the product and closes the dialog. OnInitialized must finish before
 * Save, because Save reads ProductMaster.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class ExtraIngredientsViewModel<TFormula> : DialogViewModelBase, ICanCancel, IProductMasterExtraIngredientValuesGrid where TFormula : Formula
{
    private readonly Product _product;
    private readonly string _defaultConstraintTypeName;
    private readonly FormulaCompositionControlViewModel<TFormula> _parentViewModel;
    private ExtraIngredientsViewModelHelper _extraIngredientsViewModelHelper;
    /// <summary>
    /// Starts true, so the product is rounded after saving unless the user clears the checkbox.
    /// </summary>
    private bool _roundAgain = true;
    public ExtraIngredientsViewModel(Product product, string defaultConstraintTypeName, FormulaCompositionControlViewModel<TFormula> parentViewModel)
    {
        _product = product;
        _defaultConstraintTypeName = defaultConstraintTypeName;
        _parentViewModel = parentViewModel;
        // The predicate always returns true, so the OK button stays enabled and runs Save.
        CustomButtons.Add(new DialogButton(BestmixToken.Button_Ok, CommandBuilder.CreateAsync(Save, () => true), colorStyle: ButtonColorStyle.Primary));
        UseModernStyle = false;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Must run before the helper is built, because the helper's constructor takes
        // ProductMaster.
        await CreateDummyProductMaster();
        // Collects the ids of composition entries flagged as ingredients and passes them to the
        // helper; entries not flagged as ingredients are left out.
        var noIngredientExtraIngredients = _product.Composition.Where(x => x.IsIngredient).Select(x => x.Id).ToList();
        _extraIngredientsViewModelHelper = new ExtraIngredientsViewModelHelper(ProductMaster, this, true, noIngredientExtraIngredients, typeof(TFormula) == typeof(Ration));
        await _extraIngredientsViewModelHelper.Initialize();
        ActionFormContext = _extraIngredientsViewModelHelper.CreateActionFormContext();
        RoundAgainFormContext = CreateRoundAgainFormContext();
        // The helper may return no plus button, and in that case Buttons is set to an empty
        // collection rather than null.
        Buttons = _extraIngredientsViewModelHelper.CreatePlusButton() is { } plusButton ? [plusButton] : [];
        IngredientsGridContext = await _extraIngredientsViewModelHelper.CreateIngredientsGridContext();
    }


    /// <summary>
    /// Set only in CreateDummyProductMaster. Like the other properties here, its setter raises no
    /// notification when the value is unchanged.
    /// </summary>
    public ProductMaster ProductMaster
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelImage Image => BestmixImage.PostProcessing;
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ExtraIngredients;
    public NorrorelFormContext<ProductMaster> ActionFormContext
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelFormContext<ExtraIngredientsViewModel<TFormula>> RoundAgainFormContext
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelMenuItemCollection Buttons
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged();
        }
    }

    public INorrorelGridContext IngredientsGridContext
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged();
        }
    }

    public string SelectedIngredientActionName
    {
        get;
        set
        {
            // The comparison is ordinal, so names that differ only by case still count as a
            // change.
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }
            field = value;
            OnPropertyChanged();
        }
    }

    public bool RoundAgain
    {
        get => _roundAgain;
        set
        {
            if (_roundAgain == value)
            {
                return;
            }
            _roundAgain = value;
            OnPropertyChanged();
        }
    }

    private async Task CreateDummyProductMaster()
    {
        // Uses the user's stored post-processing action and falls back to
        // AddOnTopBatchWeightIsAdjusted when no value is stored.
        var extraActionName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsPostProcessing_AddExtraIngredientAction.Name) ?? BestmixExtraIngredientAction.AddOnTopBatchWeightIsAdjusted.Name;
        var functions = new ApiFunctionWithArgumentCollection
        {
            new ApiFunctionWithArgument(ApiFunction.ProductMasterSetExtraIngredientAction, new FunctionArgument().WithString(extraActionName)),
            new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument().WithString("SiteId").WithInt(_product.SiteId)),
            new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument().WithString("CustomerId").WithInt(_product.CustomerId))
        };
        // Merges the three calls into one chained argument, so the created ProductMaster comes
        // back with the action and both foreign keys already set.
        var onTopArg = functions.ComposeChainedFunctionArgument();
        ProductMaster = await ApiClient.Create<ProductMaster>(onTopArg);
        SelectedIngredientActionName = ProductMaster.ExtraIngredientActionName;
        // Cleared after creation so the dialog starts with no rows, and ApplyExtraIngredients only
        // sees rows added in this dialog.
        ProductMaster.ExtraIngredientValues = [];
    }

    private NorrorelFormContext<ExtraIngredientsViewModel<TFormula>> CreateRoundAgainFormContext()
    {
        // Built with no entity. DynamicEntity returns this view model, so the checkbox reads and
        // writes RoundAgain here.
        var checkBoxContext = new NorrorelFormContext<ExtraIngredientsViewModel<TFormula>>(null);
        checkBoxContext.AddFieldCheckBox(BestmixToken.Button_RoundAgain, x => x.RoundAgain);
        checkBoxContext.DynamicEntity = () => this;
        return checkBoxContext;
    }

    public bool CanSave
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }
            field = value;
            OnPropertyChanged();
        }
    } = true;

    public async Task Save()
    {
        // Runs first because it fills _product.AddedMaterialTypedIds, which the next check reads.
        await ApplyExtraIngredients();
        if (_product.AddedMaterialTypedIds.Any())
        {
            await _parentViewModel.AddOwnMaterialsAndRebuildComposition(_product.GetTypedId(), _product.AddedMaterialTypedIds);
        }
        if (RoundAgain)
        {
            // Rounding comes after the composition rebuild, so it acts on the composition that
            // already includes the added materials.
            await _parentViewModel.Controller.RoundProduct();
        }
        await CloseDialog(true);
    }

    public async Task ApplyExtraIngredients()
    {
        if (ProductMaster.ExtraIngredientValues.Any())
        {
            // Passes the product, the ProductMaster rows and the default constraint type name to
            // the shared function. Its JSON result is read as a list of typed ids and stored on
            // the product for Save.
            var response = await ExecuteSharedFunction(SharedFunction.ProductAddExtraIngredientsToComposition, _product, new ProductAddExtraIngredientsToCompositionArg(ProductMaster, _defaultConstraintTypeName));
            _product.AddedMaterialTypedIds = response.Result.Json.FromJson<List<NorrorelTypedId>>();
        }
        // Runs whether or not any rows were entered, so the temporary ProductMaster is closed on
        // every save.
        await ApiClient.Close(ProductMaster);
    }
}
