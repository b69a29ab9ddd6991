/*
 * A wizard page where the user builds a list of nutrient deviation rows, each pairing a nutrient
 * with a constraint type, and passes that list on to a shared state object. OnInitialized creates
 * the plus button and the grid context. The plus button's searchable flyout appends one row per
 * picked nutrient. The grid shows the rows, edits each row's type through an enum lookup and
 * removes selected rows after a confirmation. EvaluatePage checks that the list is non-empty and
 * has no repeated nutrient, then copies it into the shared state whatever the outcome. Adding and
 * confirmed removing both raise the pending-changes flag on the page and on the shared state.
 */
using Bestmix.Frontend.ViewModels.Builders;
namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientDeviation;

/// <summary>
/// The type arguments are passed straight through to the row type and the shared state, and
/// TDomainObject also decides which constraint types the grid offers.
/// </summary>
public class SelectFormulaNutrientDeviationToChangeViewModel<TDomainObject, TListObject>
    : Norrorel.Framework.Frontend.ViewModels.Base.WizardPageViewModelBase
    where TDomainObject : class, Norrorel.Framework.DomainObjectInterfaces.IDomainObject
    where TListObject : Norrorel.Framework.ListObjects.ListObjectWithCodeDesc<TDomainObject>,
    Bestmix.Domain.DomainObjectInterfaces.IHasSite,
    Bestmix.Domain.DomainObjectInterfaces.IHasCustomer
{
    /// <summary>
    /// State shared with the wizard. This page writes NutrientSelection in EvaluatePage and
    /// HasPendingChanges whenever rows are added or removed.
    /// </summary>
    private readonly IFormulaNutrientDeviationSharedState<TDomainObject, TListObject> _nutrientDeviationSharedState;
    /// <summary>
    /// Type name given to every row created from the plus button, fixed to OnProduct in the
    /// constructor.
    /// </summary>
    private readonly Bestmix.Domain.NorrorelEnums.BestmixFormulaNutrientValueType _defaultConstraintType;

    private Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection? _actionButtons;
    public Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection? ActionButtons
    {
        get { return _actionButtons; }
        set
        {
            // Assigning the same instance again returns early, so no change notification is
            // raised.
            if (Equals(_actionButtons, value))
            {
                return;
            }

            _actionButtons = value;
            OnPropertyChanged();
        }
    }

    private Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridContext<Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientDeviation.BatchProcessingFormulaNutrientDeviationRow<TDomainObject, TListObject>>? _nutrientDeviationGridContext;
    public Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridContext<Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientDeviation.BatchProcessingFormulaNutrientDeviationRow<TDomainObject, TListObject>>? NutrientDeviationGridContext
    {
        get { return _nutrientDeviationGridContext; }
        set
        {
            if (Equals(_nutrientDeviationGridContext, value))
            {
                return;
            }

            _nutrientDeviationGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts as an empty collection rather than null, so EvaluatePage and the grid's DynamicItems
    /// can read it before any nutrient is added.
    /// </summary>
    private Norrorel.Framework.Core.NorrorelObservableCollection<Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientDeviation.BatchProcessingFormulaNutrientDeviationRow<TDomainObject, TListObject>> _nutrientDeviationRows = new();

    public Norrorel.Framework.Core.NorrorelObservableCollection<Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientDeviation.BatchProcessingFormulaNutrientDeviationRow<TDomainObject, TListObject>> NutrientDeviationRows
    {
        get { return _nutrientDeviationRows; }
        set
        {
            if (Equals(_nutrientDeviationRows, value))
            {
                return;
            }

            _nutrientDeviationRows = value;
            OnPropertyChanged();
        }
    }

    public override Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken DisplayToken => Bestmix.Domain.TranslateTokens.BestmixToken.UiLabel_Nutrients;

    /// <summary>
    /// Choices for the grid's Type column, fixed once in the constructor.
    /// </summary>
    public List<Bestmix.Domain.NorrorelEnums.BestmixFormulaNutrientValueType> PossibleNutrientConstraintTypes { get; }

    public SelectFormulaNutrientDeviationToChangeViewModel(
        IFormulaNutrientDeviationSharedState<TDomainObject, TListObject> nutrientDeviationSharedState)
    {
        _nutrientDeviationSharedState = nutrientDeviationSharedState;
        _defaultConstraintType = Bestmix.Domain.NorrorelEnums.BestmixFormulaNutrientValueType.OnProduct;
        Header = Bestmix.Domain.TranslateTokens.BestmixToken.UILabel_SelectTheItems.WithParamsToLower(Bestmix.Domain.TranslateTokens.BestmixToken.UiLabel_Nutrients);
        // A Recipe gets the non-concentrate set (with argument true), and every other domain type
        // gets the full set (with argument false).
        PossibleNutrientConstraintTypes =
            typeof(TDomainObject) == typeof(Bestmix.Domain.DomainObjects.Formulas.Recipe)
                ? Bestmix.Domain.Helpers.FormulaNutrientConstraintHelper.GetAllNonConcentrate(true)
                : Bestmix.Domain.Helpers.FormulaNutrientConstraintHelper.GetAll(false);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The plus button and its flyout view model are built here, once per initialization, not
        // in the constructor.
        ActionButtons = new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection
        {
            CreatePlusButton()
        };

        CreateNutrientDeviationGridContext();
    }

    public override Task<bool> EvaluatePage()
    {
        Errors.Clear();

        var isSelectionFilledOut = NutrientDeviationRows.Any();
        // Rows are grouped by DomainKeyForSelection, and any group of two or more means a repeat.
        // For example, keys A, B, A give a group A of count 2, so the duplicate error is added. An
        // empty list forms no groups, so only the at-least-one error appears.
        var hasDuplicateMaterials = NutrientDeviationRows.GroupBy(r => r.DomainKeyForSelection).Any(g => g.ToList().Count > 1);
        if (!isSelectionFilledOut)
        {
            Errors.Add(Bestmix.Domain.TranslateTokens.BestmixToken.UILabel_NeedsAtLeastOneNutrient);
        }

        if (hasDuplicateMaterials)
        {
            Errors.Add(Bestmix.Domain.TranslateTokens.BestmixToken.UILabel_CannotSelectSameNutrientMoreThanOnce);
        }

        // A new list is stored even when validation fails, so the shared state always reflects the
        // page's latest rows. The row objects themselves are the same instances the grid edits.
        _nutrientDeviationSharedState.NutrientSelection = NutrientDeviationRows.ToList();

        // True only when there is at least one row and no repeated key. Both errors can be present
        // at once.
        return Task.FromResult(isSelectionFilledOut && !hasDuplicateMaterials);
    }

    private Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuFlyoutButton CreatePlusButton()
    {
        var button = Bestmix.Frontend.ViewModels.Builders.NorrorelPlusButtonBuilder.Create(Bestmix.Domain.TranslateTokens.BestmixToken.UiLabel_AddNutrient, CreateSelectNutrientsViewModel());
        return button;
    }

    private Norrorel.Framework.Frontend.ViewModels.CommonControls.ISelectModelsFromSearchableFlyoutViewModel CreateSelectNutrientsViewModel()
    {
        var selectNutrientVm = Bestmix.Frontend.ViewModels.Builders.SelectModelsFromSearchableFlyoutViewModelBuilder.Create<Bestmix.Domain.ListObjects.ListNutrient>();

        // Only nutrients with read permission are offered in the flyout.
        selectNutrientVm.Filter = new Norrorel.Framework.DynamicQueries.NorrorelFilter<Bestmix.Domain.ListObjects.ListNutrient>(x => x.HasReadPermission, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.Equals, true);

        // Each selection in the flyout runs PlusButtonEntitiesSelected, which adds rows.
        selectNutrientVm.EntitiesSelected += async (_, args) => await PlusButtonEntitiesSelected(args);
        return selectNutrientVm;
    }

    private Task PlusButtonEntitiesSelected(Norrorel.Framework.Frontend.ViewModels.CommonControls.EntitiesSelectedEventArgs args)
    {
        // Every picked id becomes a new row, even if that nutrient is already listed. Repeats are
        // only reported later, by EvaluatePage.
        var selectedIds = args.Entities.Select(x => x.Id).ToList();
        foreach (var materialId in selectedIds)
        {
            NutrientDeviationRows.Add(new Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientDeviation.BatchProcessingFormulaNutrientDeviationRow<TDomainObject, TListObject>(materialId, _defaultConstraintType.Name));
        }

        // The chained assignment sets the same flag on the shared state and on this page.
        _nutrientDeviationSharedState.HasPendingChanges = HasPendingChanges = true;

        return Task.CompletedTask;
    }

    private void CreateNutrientDeviationGridContext()
    {
        var context = new Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridContext<Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientDeviation.BatchProcessingFormulaNutrientDeviationRow<TDomainObject, TListObject>>();

        context.AddFieldLabel(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        context.AddFieldLabel(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionOrNoDescription);
        // The extended description column exists but is hidden at first.
        context.AddFieldLabel(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText)
               .WithIsVisible(false);
        context.AddFieldLabel(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_Sequence, x => (System.IComparable?)x.Nutrient.Sequence);
        context.AddFieldLabel(Bestmix.Domain.TranslateTokens.BestmixToken.Field_Unit, x => x.Nutrient.WeightBaseUnit.DescriptionOrNoDescription);

        var filter = new Norrorel.Framework.DynamicQueries.NorrorelFilter<Bestmix.Domain.NorrorelEnums.BestmixFormulaNutrientValueType>(x => x.FilterCharacter, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.Contains);
        // The Type column edits each row's ConstraintType, drawing its choices from
        // PossibleNutrientConstraintTypes. The filter matches an option's FilterCharacter with
        // Contains against the row's PossibleConstraintTypesFilterValue.
        context.AddFieldEnumLookup(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_Type, x => x.ConstraintType, () => PossibleNutrientConstraintTypes, filter, x => x.PossibleConstraintTypesFilterValue);

        // A lambda rather than the collection itself, so the grid reads whatever
        // NutrientDeviationRows holds at that moment, even after the property is replaced.
        context.DynamicItems = () => NutrientDeviationRows;

        context.ContextMenuItems = new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection
        {
            new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(
                Bestmix.Domain.TranslateTokens.BestmixToken.Button_RemoveNutrients,
                Norrorel.Framework.NorrorelEnums.NorrorelImage.Delete,
                CommandBuilder.Create(_ => RemoveNutrients(NutrientDeviationGridContext?.SelectedItems), null, System.Windows.Input.Key.Delete),
                () => true)
        };

        NutrientDeviationGridContext = context;
    }

    private void RemoveNutrients(IList<Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientDeviation.BatchProcessingFormulaNutrientDeviationRow<TDomainObject, TListObject>>? rowsToRemove)
    {
        // With a null or empty selection nothing happens and no dialog is shown.
        if (rowsToRemove is not null && rowsToRemove.Any())
        {
            // GetValueOrDefault turns a null dialog result into false, so only an explicit Yes
            // removes rows.
            var confirmDeleteQuestion = DialogProvider.ShowMessageBox(
                this,
                Bestmix.Domain.TranslateTokens.BestmixToken.MsgBox_RemoveMaterialsInBatchProcessing,
                Bestmix.Domain.TranslateTokens.BestmixToken.MsgBox_RemoveMaterialsTitle,
                Norrorel.Framework.Frontend.Enums.MsgBoxButton.YesNo,
                Norrorel.Framework.Frontend.Enums.MsgBoxImage.Warning,
                false,
                false,
                Norrorel.Framework.Frontend.Enums.MsgBoxResult.Yes).GetValueOrDefault();

            if (confirmDeleteQuestion)
            {
                NutrientDeviationRows.RemoveRange(rowsToRemove);
                // The selection is cleared so the grid does not keep references to rows that are
                // gone.
                NutrientDeviationGridContext?.SelectedItems.Clear();
                // Pending changes are flagged only after a confirmed removal. Declining leaves
                // both flags untouched.
                _nutrientDeviationSharedState.HasPendingChanges = HasPendingChanges = true;
            }
        }
    }
}
