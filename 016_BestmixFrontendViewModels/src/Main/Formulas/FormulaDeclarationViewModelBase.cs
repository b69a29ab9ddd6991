/*
 * Backs a formula's ingredient-declaration screen. A tree of label definitions picks a labeling
 * component, and a hierarchical grid shows that component's detail rows with their values, limits,
 * priorities and print, split and remove flags. CreateDetailRow turns stored labeling rows into
 * grid rows, and CreateDetailsGridContext builds the columns for the component's QUID rule. The
 * Apply methods set each row's flags from a stored choice or a declaration default and pass
 * removal and split state down to child rows. Edit callbacks write changes back into the stored
 * rows, which are found through SelectedTreeViewRow, and mark the formula dirty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Helpers;
using BestmixEnum = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract class FormulaDeclarationViewModelBase<TFormula> : FormulaEditViewModelPartBase<TFormula> where TFormula : Formula
{
    /// <summary>
    /// Highest priority id found when the grid was last built. Only the rehydrated and
    /// ingoing-over-total cases of CreateDetailsGridContext reset and set it, and
    /// AddDefaultPriorities counts down from it, so it stays 0 until one of those cases has run.
    /// </summary>
    protected int _maxPriorityId;
    /// <summary>
    /// Band for the rehydrated columns. It is assigned only in the rehydrated case of
    /// CreateDetailsGridContext and is protected, so derived classes can read it after that.
    /// </summary>
    protected NorrorelGridBand _rehydratedGridBand;
    private NorrorelGridContext<ListIngredientsSettingsLabelDefinitionTreeViewRow> _listIngredientNavigationContext;
    private List<ListIngredientsSettingsLabelDefinitionTreeViewRow> _treeViewRows;
    private ListIngredientsSettingsLabelDefinitionTreeViewRow _selectedTreeViewRow;
    private LabelingComponentDto _selectedLabelingComponent;
    private NorrorelGridContext<ListOfIngredientDetailRow> _detailsGridContext;
    private NorrorelGridContext<ListOfIngredientDetailRow> _detailsGridContextWithGridBands;
    private bool _isDetailsVisible;
    private bool _isUseForOptimizationChecked;
    private double? _currentVisualTotal;
    private double? _currentActualTotal;
    private double? _currentActualTotalForNonWaterHydrated;
    private double? _currentActualTotalForNonWater;
    /// <summary>
    /// Starts as an empty collection rather than null, so the totals, the child-row lookups and the
    /// grid's item callback all work before any rows are loaded.
    /// </summary>
    private NorrorelObservableCollection<ListOfIngredientDetailRow> _listOfIngredientDetailRows = new NorrorelObservableCollection<ListOfIngredientDetailRow>();


    #region Public

    public NorrorelGridContext<ListIngredientsSettingsLabelDefinitionTreeViewRow> ListIngredientNavigationContext
    {
        get => _listIngredientNavigationContext;
        set
        {
            if (Equals(_listIngredientNavigationContext, value))
            {
                return;
            }

            _listIngredientNavigationContext = value;
            OnPropertyChanged(nameof(ListIngredientNavigationContext));
        }
    }

    public List<ListIngredientsSettingsLabelDefinitionTreeViewRow> TreeViewRows
    {
        get => _treeViewRows;
        set
        {
            if (Equals(_treeViewRows, value))
            {
                return;
            }

            _treeViewRows = value;
            // NoDetailsToken depends on whether tree rows exist, so its binding is refreshed
            // whenever the list is replaced.
            OnPropertyChanged(nameof(NoDetailsToken));
            OnPropertyChanged(nameof(TreeViewRows));
        }
    }

    public ListIngredientsSettingsLabelDefinitionTreeViewRow SelectedTreeViewRow
    {
        get => _selectedTreeViewRow;
        set
        {
            if (Equals(_selectedTreeViewRow, value))
            {
                return;
            }

            _selectedTreeViewRow = value;
            OnPropertyChanged(nameof(SelectedTreeViewRow));
        }
    }

    public LabelingComponentDto SelectedLabelingComponent
    {
        get => _selectedLabelingComponent;
        set
        {
            if (Equals(_selectedLabelingComponent, value))
            {
                return;
            }

            // A different component can carry a different QUID rule. That flips
            // IsDefaultGridContext and therefore the active grid and every restore flag read from
            // it, so all of these are raised before the property itself.
            _selectedLabelingComponent = value;
            OnPropertyChanged(nameof(IsDefaultGridContext));
            OnPropertyChanged(nameof(ActiveGridContext));
            OnPropertyChanged(nameof(IsRestoreSettingPrintValueAvailable));
            OnPropertyChanged(nameof(IsRestoreSettingSplitCategoryAvailable));
            OnPropertyChanged(nameof(IsRestoreSettingRemoveAvailable));
            OnPropertyChanged(nameof(SelectedLabelingComponent));
        }
    }

    public NorrorelGridContext<ListOfIngredientDetailRow> DetailsGridContext
    {
        get => _detailsGridContext;
        set
        {
            if (Equals(_detailsGridContext, value))
            {
                return;
            }

            _detailsGridContext = value;
            // Each restore flag reads the selected item of the active grid, and this context may
            // be the active one, so replacing it raises those flags again.
            OnPropertyChanged(nameof(ActiveGridContext));
            OnPropertyChanged(nameof(IsRestoreSettingPrintValueAvailable));
            OnPropertyChanged(nameof(IsRestoreSettingSplitCategoryAvailable));
            OnPropertyChanged(nameof(IsRestoreSettingRemoveAvailable));
            OnPropertyChanged(nameof(DetailsGridContext));
        }
    }

    public NorrorelGridContext<ListOfIngredientDetailRow> DetailsGridContextWithGridBands
    {
        get => _detailsGridContextWithGridBands;
        set
        {
            if (Equals(_detailsGridContextWithGridBands, value))
            {
                return;
            }

            // Raises the same dependents as DetailsGridContext, because ActiveGridContext returns
            // this context under the rehydrated rule.
            _detailsGridContextWithGridBands = value;
            OnPropertyChanged(nameof(ActiveGridContext));
            OnPropertyChanged(nameof(IsRestoreSettingPrintValueAvailable));
            OnPropertyChanged(nameof(IsRestoreSettingSplitCategoryAvailable));
            OnPropertyChanged(nameof(IsRestoreSettingRemoveAvailable));
            OnPropertyChanged(nameof(DetailsGridContextWithGridBands));
        }
    }

    public virtual NorrorelTranslateToken NoDetailsToken
    {
        get
        {
            // The hint to click a composition component is shown only when tree rows exist. With a
            // null or empty list, an empty token leaves the details area blank.
            if (!TreeViewRows.IsNullOrEmpty())
            {
                return BestmixToken.Field_ProcisionClickInTheLeftPaneOnCompositionComponent;
            }

            return NorrorelTranslateToken.Empty;
        }
    }

    public NorrorelGridContext<ListOfIngredientDetailRow> ActiveGridContext
    {
        get
        {
            // The banded context is used only under the rehydrated-weight rule. Every other rule,
            // and the case with no component selected, uses the plain context.
            if (!IsDefaultGridContext)
            {
                return DetailsGridContextWithGridBands;
            }

            return DetailsGridContext;
        }
    }

    public NorrorelObservableCollection<Domain.Dtos.Formulas.ListOfIngredientDetailRow> ListOfIngredientDetailRows
    {
        get => _listOfIngredientDetailRows;
        set
        {
            if (Equals(_listOfIngredientDetailRows, value))
            {
                return;
            }

            _listOfIngredientDetailRows = value;
            OnPropertyChanged(nameof(ListOfIngredientDetailRows));
        }
    }

    public bool IsDetailsVisible
    {
        get => _isDetailsVisible;
        set
        {
            if (_isDetailsVisible == value)
            {
                return;
            }

            _isDetailsVisible = value;
            OnPropertyChanged(nameof(IsDetailsVisible));
        }
    }

    public bool IsUseForOptimizationChecked
    {
        get => _isUseForOptimizationChecked;
        set
        {
            if (_isUseForOptimizationChecked == value)
            {
                return;
            }

            _isUseForOptimizationChecked = value;
            OnPropertyChanged(nameof(IsUseForOptimizationChecked));
        }
    }

    /// <summary>
    /// A null component gives a null rule, which never equals the rehydrated name, so the plain
    /// grid context applies until a component is chosen.
    /// </summary>
    public bool IsDefaultGridContext => SelectedLabelingComponent?.QuidRule != BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name;

    public virtual double? CurrentVisualTotal
    {
        get => _currentVisualTotal;
        set
        {
            if (_currentVisualTotal == value)
            {
                return;
            }

            _currentVisualTotal = value;
            // The total label and a warning-image flag are both derived from this value, so they
            // are refreshed along with it.
            OnPropertyChanged(nameof(CurrentTotalToken));
            OnPropertyChanged("WarningImageIsVisible");
            OnPropertyChanged(nameof(CurrentVisualTotal));
        }
    }

    protected double? CurrentActualTotal
    {
        get => _currentActualTotal;
        set
        {
            if (_currentActualTotal == value)
            {
                return;
            }

            _currentActualTotal = value;
            OnPropertyChanged(nameof(CurrentActualTotal));
        }
    }

    public double? CurrentActualTotalForNonWaterHydrated
    {
        get => _currentActualTotalForNonWaterHydrated;
        protected set
        {
            if (_currentActualTotalForNonWaterHydrated == value)
            {
                return;
            }

            _currentActualTotalForNonWaterHydrated = value;
            OnPropertyChanged(nameof(CurrentActualTotalForNonWaterHydrated));
        }
    }

    public double? CurrentActualTotalForNonWater
    {
        get => _currentActualTotalForNonWater;
        protected set
        {
            if (_currentActualTotalForNonWater == value)
            {
                return;
            }

            _currentActualTotalForNonWater = value;
            OnPropertyChanged(nameof(CurrentActualTotalForNonWater));
        }
    }

    public virtual NorrorelTranslateToken CurrentTotalToken
    {
        get
        {
            // A null total also takes this branch, because null is not equal to 100, and it shows
            // 0 as a percentage. Only exactly 100 uses the plain total label.
            if (CurrentVisualTotal != 100)
            {
                return BestmixToken.UiLabel_TotalPercentage.WithParams(CurrentVisualTotal.GetValueOrDefault());
            }

            return BestmixToken.UiLabel_Total.WithParams(CurrentVisualTotal.GetValueOrDefault());
        }
    }

    /// <summary>
    /// Each flag is false when nothing is selected, because a null from the ?. chain does not equal
    /// false. Otherwise it mirrors the selected row's own disable flag for that column.
    /// </summary>
    public bool IsRestoreSettingPrintValueAvailable => ActiveGridContext.SelectedItem?.IsDisabled == false;
    public bool IsRestoreSettingSplitCategoryAvailable => ActiveGridContext.SelectedItem?.DisableSplitCategory == false;
    public bool IsRestoreSettingRemoveAvailable => ActiveGridContext.SelectedItem?.IsReadOnlyChild == false;

    public void CalculateCurrentVisualTotal()
    {
        // Sums the visual values of top-level rows whose Remove is explicitly false; rows with a
        // null Remove are left out, since null == false is false. Example: 33.33333 and 66.66666
        // sum to 99.99999, which rounds to 100.0000, so CurrentTotalToken switches to the plain
        // total label.
        CurrentVisualTotal = ListOfIngredientDetailRows.Where(x => x.ParentHierarchicalKey == null && x.Remove == false)
            .Sum(x => x.VisualValue).Round(4, MidpointRounding.AwayFromZero);
    }

    protected void CalculateCurrentActualTotal()
    {
        // The same rows as the visual total, summed from their stored (unscaled) values; these
        // totals are the divisors that scale the visual values to 100.
        var rows = ListOfIngredientDetailRows.Where(x => x.ParentHierarchicalKey == null && x.Remove == false).ToList();
        // Summing nullable doubles skips nulls and yields 0 for an empty set, so after this call
        // none of the three totals is null.
        CurrentActualTotal = rows.Sum(x => x.Value);
        CurrentActualTotalForNonWaterHydrated = rows.Sum(x => x.NonWaterHydratedValue);
        CurrentActualTotalForNonWater = rows.Sum(x => x.NonWaterValue);
    }

    protected void CheckPriorityViolations()
    {
        // Runs the shared priority check over the whole row list, child rows included.
        DeclarationViewModelHelper.CheckPriorityViolations(ListOfIngredientDetailRows);
    }

    #endregion


    #region Private and Protected

    /// <summary>
    /// Maps one stored labeling row to a grid row. Each Visual value starts equal to its stored
    /// value, and stored minimum and maximum fractions are multiplied by 100, so 0.25 shows as 25
    /// and null stays null. priorityIds must contain every id the stored row carries, because the
    /// stored values are written through the indexer into entries created from that set.
    /// </summary>
    protected Domain.Dtos.Formulas.ListOfIngredientDetailRow CreateDetailRow(LabelingListOfIngredientDetailRow labelingListOfIngredientDetailRow, HashSet<int> priorityIds)
    {
        Domain.Dtos.Formulas.ListOfIngredientDetailRow listOfIngredientDetailRow = new Domain.Dtos.Formulas.ListOfIngredientDetailRow
        {
            MaterialId = labelingListOfIngredientDetailRow.MaterialId,
            MaterialTypeName = labelingListOfIngredientDetailRow.MaterialTypeName,
            ParentHierarchicalKey = labelingListOfIngredientDetailRow.Parent?.LogicalHierarchicalId,
            Parent = labelingListOfIngredientDetailRow.Parent,
            VisualMaterialId = labelingListOfIngredientDetailRow.VisualMaterialId,
            DeclarationCategoryId = labelingListOfIngredientDetailRow.DeclarationCategoryId,
            Value = labelingListOfIngredientDetailRow.Value,
            VisualValue = labelingListOfIngredientDetailRow.Value,
            NonHydratedValue = labelingListOfIngredientDetailRow.NonHydratedValue,
            VisualNonHydratedValue = labelingListOfIngredientDetailRow.NonHydratedValue,
            NonWaterHydratedValue = labelingListOfIngredientDetailRow.NonWaterHydratedValue,
            VisualNonWaterHydratedValue = labelingListOfIngredientDetailRow.NonWaterHydratedValue,
            NonWaterValue = labelingListOfIngredientDetailRow.NonWaterValue,
            AlternativeSetDescription = labelingListOfIngredientDetailRow.AlternativeSetDescription,
            PrintValue = labelingListOfIngredientDetailRow.PrintValue,
            TargetValue = labelingListOfIngredientDetailRow.TargetValue,
            SplitCategory = labelingListOfIngredientDetailRow.SplitCategory,
            Remove = labelingListOfIngredientDetailRow.Remove,
            VisualMinimum = labelingListOfIngredientDetailRow.Minimum * 100,
            VisualMaximum = labelingListOfIngredientDetailRow.Maximum * 100,
            VisualNonWaterMinimum = labelingListOfIngredientDetailRow.NonWaterMinimum * 100,
            VisualNonWaterMaximum = labelingListOfIngredientDetailRow.NonWaterMaximum * 100,
            FullAllergenHighlight = labelingListOfIngredientDetailRow.FullAllergenHighlight,
            AllergensDisplayValue = labelingListOfIngredientDetailRow.AllergenDisplayValue,
            DeclaredAsProductRow = labelingListOfIngredientDetailRow.DeclaredAsProductRow,
            ProcessingAid = labelingListOfIngredientDetailRow.ProcessingAid,
            HasAllergens = labelingListOfIngredientDetailRow.HasAllergens,
            Water = labelingListOfIngredientDetailRow.Water,
            ValueDerivedFromNutrient = labelingListOfIngredientDetailRow.ValueDerivedFromNutrient
        };

        // The key is built from the fields set above, parent included. Child lookups elsewhere
        // compare ParentHierarchicalKey with this key, so the call must come after the copy.
        listOfIngredientDetailRow.SetHierarchicalKey();

        // Every row gets an editable whole-number cell for each known priority id, even ids it
        // holds no value for, so that all rows line up under the same priority columns.
        foreach (int priorityId in priorityIds)
        {
            listOfIngredientDetailRow.Priorities.Add(priorityId, new PriorityData
            {
                DataType = NorrorelDataType.NumericInt,
                NumberOfDecimals = 0,
                IsReadOnly = false
            });
        }

        // Fills in only the priorities the stored row actually has. Example: with ids {1, 2, 3}
        // and a stored row holding only priority 2, cells 1 and 3 stay empty.
        foreach (LabelingListOfIngredientDetailPriorityRow row in labelingListOfIngredientDetailRow.Priorities)
        {
            listOfIngredientDetailRow.Priorities[row.Id].Value = row.Priority;
        }

        return listOfIngredientDetailRow;
    }

    /// <summary>
    /// Builds the detail grid for SelectedLabelingComponent, which must be set because its members
    /// are read directly. Common columns come first, then the switch adds the columns, bands and
    /// priority columns for the QUID rule and picks the saved column layout; an unknown rule
    /// throws. isEditable controls whether the edit columns and their header checkboxes accept
    /// input.
    /// </summary>
    protected NorrorelGridContext<ListOfIngredientDetailRow> CreateDetailsGridContext(bool isEditable = true)
    {
        string compositionDecimals = UserSettingsService.Data.GetValueForKey(BestmixEnum.UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        // Decimal places for composition values come from the user's settings as JSON and fall
        // back to four when the key is unset.
        int decimals = compositionDecimals != null ? compositionDecimals.FromJson<int>() : 4;
        // True for every rule other than rehydrated weight. Under that rule the print value column
        // is added inside the rehydrated band further down instead.
        bool rehydrated = SelectedLabelingComponent.QuidRule != BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name;
        NorrorelGridContext<ListOfIngredientDetailRow> context = new NorrorelGridContext<ListOfIngredientDetailRow>
        {
            GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
        };

        context.CustomSortHandler = new BestmixFixedItemsSortHandler();

        // One shared column list is passed with each minimum, maximum and value decorator, tying
        // those columns to the priority-violation highlighting.
        Expression<Func<ListOfIngredientDetailRow, object>>[] columnsThatShouldHighlightOnPriorityViolations =
        [
            x => x.VisualValue,
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.NonWaterValue,
            x => x.VisualNonWaterMinimum,
            x => x.VisualNonWaterMaximum,
            x => x.PriorityViolation
        ];

        // The description column is bold, read-only through one-way binding, and highlighted for
        // rows flagged with a full allergen highlight.
        context.AddFieldLabelRichText(NorrorelTranslateToken.Field_Description, x => x.Description, NorrorelTextStyle.Bold, null)
            .WithIsOneWayBinding(true)
            .WithIsHighlighted<ListOfIngredientDetailRow>(x => x.FullAllergenHighlight)
            .WithDecorator(x => DeclarationViewModelHelper.DecoratingListOfIngredients(x, nameof(ListOfIngredientDetailRow.Description)));

        // The value column binds by property name: the non-hydrated visual value under the
        // rehydrated rule, and the plain visual value under the other rules.
        string valueFieldBindingPath = GetValueFieldBindingPath(SelectedLabelingComponent.QuidRule);

        NorrorelGridField valueField = context.AddFieldNumeric(NorrorelTranslateToken.Field_Value, valueFieldBindingPath, false, decimals, onGridCellUserEdited: null)
            .WithIsOneWayBinding(true)
            .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.IsRemoved);


        // The target column is editable only when isEditable is true, and it is locked on rows
        // whose value is not printed.
        context.AddFieldNumeric(BestmixToken.Field_Target, x => x.TargetValue, isEditable, decimals, OnTargetValueEdited)
            .WithIsOneWayBinding(true)
            .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.ValueNotPrinted);

        // Under rules other than rehydrated weight, the value column gets the limit decoration
        // here and the print value column sits in the flat layout.
        if (rehydrated)
        {
            valueField.WithDecorator(x => MinimumMaximumDecorator(x, "PriorityValue1"), columnsThatShouldHighlightOnPriorityViolations);

            context.AddFieldCheckBox(BestmixToken.Field_PrintValue, x => x.PrintValue, isEditable, OnPrintValueEdited, isEditable, OnPrintValueHeaderChanged)
                .WithDecorator(x => DeclarationViewModelHelper.DecoratingListOfIngredients(x, nameof(ListOfIngredientDetailRow.PrintValue)))
                .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.IsDisabled)
                .WithContextMenuItems(GenerateContextMenuItems(nameof(ListOfIngredientDetailRow.PrintValue), () => IsRestoreSettingPrintValueAvailable));
        }

        // The split category column is offered only when the component declares ingredients and
        // categories together.
        if (SelectedLabelingComponent.DeclareAs == LayoutComponentDeclareAs.DeclarationIngredientsAndCategories.Name)
        {
            context.AddFieldCheckBox(BestmixToken.Field_SplitCategory, x => x.SplitCategory, isEditable, OnSplitCategoryEdited, isEditable, OnCategorySplitHeaderChanged)
                .WithDecorator(x => DeclarationViewModelHelper.DecoratingListOfIngredients(x, nameof(ListOfIngredientDetailRow.SplitCategory)))
                .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.DisableSplitCategory)
                .WithContextMenuItems(GenerateContextMenuItems(nameof(ListOfIngredientDetailRow.SplitCategory), () => IsRestoreSettingSplitCategoryAvailable));
        }

        // Remove is locked on rows that are read-only under their parent, which
        // HandleChildRowsRemoveAction and DisableChildRows maintain.
        context.AddFieldCheckBox(BestmixToken.Field_Remove, x => x.Remove, isEditable, OnRemoveEdited, isEditable, OnRemoveHeaderChanged)
            .WithDecorator(x => DeclarationViewModelHelper.DecoratingListOfIngredients(x, nameof(ListOfIngredientDetailRow.Remove)))
            .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.IsReadOnlyChild)
            .WithContextMenuItems(GenerateContextMenuItems(nameof(ListOfIngredientDetailRow.Remove), () => IsRestoreSettingRemoveAvailable));

        // Processing aid and allergen flags are display-only columns.
        context.AddFieldCheckBox(BestmixToken.Field_ProcessingAid, x => x.ProcessingAid, false);
        context.AddFieldCheckBox(BestmixToken.Field_Allergens, x => x.HasAllergens, false);

        switch (SelectedLabelingComponent.QuidRule)
        {
            // Rehydrated layout: every column added so far is moved into an unnamed leading band,
            // then three named bands follow for rehydrated values, non-water rehydrated values and
            // non-water values, and each later column is placed in one of them.
            case nameof(BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight):
                NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken).WithAllowMoving(true);

                context.GridFields.ForEach(x => x.Band = emptyBand);

                context.GridBands.Add(emptyBand);

                _rehydratedGridBand = new NorrorelGridBand(BestmixToken.Field_Rehydrated).WithAllowMoving(true);
                context.GridBands.Add(_rehydratedGridBand);
                NorrorelGridBand _nonWaterRehydratedGridBand = new NorrorelGridBand(BestmixToken.Field_NonWaterRehydrated).WithAllowMoving(true);
                context.GridBands.Add(_nonWaterRehydratedGridBand);
                NorrorelGridBand nonWaterValueGridBand = new NorrorelGridBand(BestmixToken.Field_NonWaterValue).WithAllowMoving(true);
                context.GridBands.Add(nonWaterValueGridBand);

                context.AddFieldNumeric(BestmixToken.Field_PercentRehydrated, x => x.VisualValue, false, decimals)
                    .WithDecorator(x => MinimumMaximumDecorator(x, "PriorityValue2"), columnsThatShouldHighlightOnPriorityViolations)
                    .WithIsOneWayBinding(true)
                    .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.IsRemoved)
                    .WithBand(_rehydratedGridBand)
                    ;

                context.AddFieldCheckBox(BestmixToken.Field_PrintValue, x => x.PrintValue, isEditable, OnPrintValueEdited, isEditable, OnPrintValueHeaderChanged, null)
                    .WithDecorator(x => DeclarationViewModelHelper.DecoratingListOfIngredients(x, nameof(ListOfIngredientDetailRow.PrintValue)))
                    .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.IsDisabled)
                    .WithContextMenuItems(GenerateContextMenuItems(nameof(ListOfIngredientDetailRow.PrintValue), () => IsRestoreSettingPrintValueAvailable))
                    .WithBand(_rehydratedGridBand);

                context.AddFieldNumeric(BestmixToken.Field_Threshold, x => x.Threshold, false, numberOfDecimals: 2)
                    .WithBand(_rehydratedGridBand);

                context.AddFieldLabel(BestmixToken.Field_ActionForThreshold, x => x.ActionForThreshold)
                    .WithBand(_rehydratedGridBand);

                // Reset before scanning, so the maximum reflects only the stored priorities of the
                // current component.
                _maxPriorityId = 0;

                // With no stored details for the selection, no priority columns are created, no
                // cleanup runs and _maxPriorityId stays 0.
                LabelingListOfIngredientsDetails? labelingDetailRows = GetDetailsSelectedRowFromBlob();
                List<int>? distinctPriorityIdsForRehydrated = null;

                if (labelingDetailRows != null)
                {
                    //De volgorde moet hetzelfde blijven als in GetListOfIngredientsDetails (eerst alle ingredients dan alle categories(indien je declareert met ingredients en categories)) (specifiek de volgorde van de priority)
                    distinctPriorityIdsForRehydrated = labelingDetailRows.DetailRows.SelectMany(x => x.Priorities).Select(x => x.Id).Distinct().OrderBy(x => x).ToList();

                    foreach (int priorityId in distinctPriorityIdsForRehydrated)
                    {
                        // Priority columns are created here, between the rehydrated band columns
                        // and the non-water columns that follow.
                        CreatePriorityColumn(context, priorityId);

                        if (priorityId > _maxPriorityId)
                        {
                            _maxPriorityId = priorityId;
                        }
                    }

                    // The cleanup below keeps the stored extra constraints in step with the
                    // priorities that still exist on some detail row.
                    LabelingListOfIngredientsDetails labelingDetailRowsToClean = GetDetailsSelectedRowFromBlob();

                    // With no priorities left at all, every extra constraint is dropped and the
                    // extra-constraint information rows lose their priority cells.
                    if (!distinctPriorityIdsForRehydrated.Any())
                    {
                        labelingDetailRowsToClean.ExtraConstraints.Clear();

                        foreach (var row in ListOfIngredientDetailRows.Where(x => x.IsExtraConstraintInformationRow))
                        {
                            row.Priorities.Clear();
                        }
                    }

                    // Example: with ids [1, 3], extra constraints for priority 2 are removed and
                    // those for priorities 1 and 3 are kept.
                    var priorityIdsHash = distinctPriorityIdsForRehydrated.ToHashSet();
                    labelingDetailRowsToClean.ExtraConstraints.RemoveAll(x => !priorityIdsHash.Contains(x.PriorityId));
                }

                context.AddFieldNumeric(BestmixToken.Field_PercentNonWater, x => x.VisualNonWaterHydratedValue, false, decimals)
                    .WithIsOneWayBinding(true)
                    .WithDecorator(x => MinimumMaximumDecorator(x, "VisualNonWaterHydratedValue"), columnsThatShouldHighlightOnPriorityViolations)
                    .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.IsRemoved)
                    .WithBand(_nonWaterRehydratedGridBand)
                    ;


                // Minimum and maximum edits pass the stored field name, not the visual column
                // name, to OnConstraintEdited. The columns are locked on rows whose limits are
                // disabled.
                context.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.VisualMinimum, isEditable, decimals, x => OnConstraintEdited(x, nameof(LabelingListOfIngredientDetailRow.Minimum)))
                    .WithDecorator(x => MinimumMaximumDecorator(x, nameof(ListOfIngredientDetailRow.VisualMinimum)), columnsThatShouldHighlightOnPriorityViolations)
                    .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.IsMinMaxDisabled)
                    .WithBand(_nonWaterRehydratedGridBand);

                context.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.VisualMaximum, isEditable, decimals, x => OnConstraintEdited(x, nameof(LabelingListOfIngredientDetailRow.Maximum)))
                    .WithDecorator(x => MinimumMaximumDecorator(x, nameof(ListOfIngredientDetailRow.VisualMaximum)), columnsThatShouldHighlightOnPriorityViolations)
                    .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.IsMinMaxDisabled)
                    .WithBand(_nonWaterRehydratedGridBand);

                // The non-water value is bound to the unscaled stored value and is display-only.
                context.AddFieldNumeric(BestmixToken.Field_PercentNonWaterValue, x => x.NonWaterValue, false, decimals)
                    .WithIsOneWayBinding(true)
                    .WithDecorator(x => MinimumMaximumDecorator(x, nameof(ListOfIngredientDetailRow.NonWaterValue)), columnsThatShouldHighlightOnPriorityViolations)
                    .WithBand(nonWaterValueGridBand);

                context.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.VisualNonWaterMinimum, isEditable, decimals, x => OnConstraintEdited(x, nameof(LabelingListOfIngredientDetailRow.NonWaterMinimum)))
                    .WithDecorator(x => MinimumMaximumDecorator(x, nameof(ListOfIngredientDetailRow.VisualNonWaterMinimum)), columnsThatShouldHighlightOnPriorityViolations)
                    .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.IsMinMaxDisabled)
                    .WithBand(nonWaterValueGridBand);

                context.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.VisualNonWaterMaximum, isEditable, decimals, x => OnConstraintEdited(x, nameof(LabelingListOfIngredientDetailRow.NonWaterMaximum)))
                    .WithDecorator(x => MinimumMaximumDecorator(x, nameof(ListOfIngredientDetailRow.VisualNonWaterMaximum)), columnsThatShouldHighlightOnPriorityViolations)
                    .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.IsMinMaxDisabled)
                    .WithBand(nonWaterValueGridBand);

                // The rehydrated layout keeps its own saved column settings, separate from the
                // flat layout that the other two rules share.
                context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(BestmixEnum.UserSettingKey.Formula_ListOfIngredientDetailsGridWithRehydration);

                break;
            // Ingoing weight over total weight uses a flat layout: threshold columns, editable
            // minimum and maximum, then priority columns, with no bands.
            case nameof(BestmixQuidRule.IngoingWeightOverTotalWeight):
                context.AddFieldNumeric(BestmixToken.Field_Threshold, x => x.Threshold, false, numberOfDecimals: 2);
                context.AddFieldLabel(BestmixToken.Field_ActionForThreshold, x => x.ActionForThreshold);
                context.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.VisualMinimum, isEditable, decimals, x => OnConstraintEdited(x, nameof(LabelingListOfIngredientDetailRow.Minimum)))
                    .WithDecorator(x => MinimumMaximumDecorator(x, nameof(ListOfIngredientDetailRow.VisualMinimum)), columnsThatShouldHighlightOnPriorityViolations)
                    .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.IsMinMaxDisabled);
                context.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.VisualMaximum, isEditable, decimals, x => OnConstraintEdited(x, nameof(LabelingListOfIngredientDetailRow.Maximum)))
                    .WithDecorator(x => MinimumMaximumDecorator(x, nameof(ListOfIngredientDetailRow.VisualMaximum)), columnsThatShouldHighlightOnPriorityViolations)
                    .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.IsMinMaxDisabled);

                _maxPriorityId = 0;

                // Runs the same priority scan and extra-constraint cleanup as the rehydrated case,
                // with the priority columns appended after the maximum column.
                LabelingListOfIngredientsDetails? labelingDetailRows2 = GetDetailsSelectedRowFromBlob();
                List<int>? distinctPriorityIds = null;

                if (labelingDetailRows2 != null)
                {
                    //De volgorde moet hetzelfde blijven als in GetListOfIngredientsDetails (eerst alle ingredients dan alle categories(indien je declareert met ingredients en categories)) (specifiek de volgorde van de priority)
                    distinctPriorityIds = labelingDetailRows2.DetailRows.SelectMany(x => x.Priorities).Select(x => x.Id).Distinct().OrderBy(x => x).ToList();

                    foreach (int priorityId in distinctPriorityIds)
                    {
                        CreatePriorityColumn(context, priorityId);

                        if (priorityId > _maxPriorityId)
                        {
                            _maxPriorityId = priorityId;
                        }
                    }

                    LabelingListOfIngredientsDetails labelingDetailRows3 = GetDetailsSelectedRowFromBlob();

                    if (!distinctPriorityIds.Any())
                    {
                        labelingDetailRows3.ExtraConstraints.Clear();

                        foreach (var row in ListOfIngredientDetailRows.Where(x => x.IsExtraConstraintInformationRow))
                        {
                            row.Priorities.Clear();
                        }
                    }

                    var priorityIdsHash = distinctPriorityIds.ToHashSet();
                    labelingDetailRows3.ExtraConstraints.RemoveAll(x => !priorityIdsHash.Contains(x.PriorityId));
                }

                context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(BestmixEnum.UserSettingKey.Formula_ListOfIngredientDetailsGrid);

                break;
            // Ingoing weight over evaporated weight shows only the threshold columns. It adds no
            // limit or priority columns and leaves _maxPriorityId as it was.
            case nameof(BestmixQuidRule.IngoingWeightOverEvaporatedWeight):
                context.AddFieldNumeric(BestmixToken.Field_Threshold, x => x.Threshold, false, numberOfDecimals: 2);
                context.AddFieldLabel(BestmixToken.Field_ActionForThreshold, x => x.ActionForThreshold);

                context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(BestmixEnum.UserSettingKey.Formula_ListOfIngredientDetailsGrid);

                break;
            default:
                throw new NotImplementedException($"QUID Rule: {SelectedLabelingComponent.QuidRule} does not exist. Did you forget to add the QUID-Rule in the RecipeDeclarationViewModel_ListOfIngredients?");
        }

        // The grid reads the property each time it asks for items, so it follows a replaced
        // ListOfIngredientDetailRows collection without the context being rebuilt.
        context.DynamicItems = () => ListOfIngredientDetailRows;

        context.ShowAutoFilterRow = false;
        context.AllowColumnFiltering = false;
        context.EnableCustomRowColoring = true;
        // Rows are shown as a tree, with child rows nested under their parent through the
        // hierarchical keys.
        context.IsHierarchical = true;

        // DetermineCurrentEmptyStateCallback decides which empty state the grid shows when it has
        // no rows.
        context.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback,
            EEmptyStatesViewSize.BigObviousFloating));

        return context;
    }

    /// <summary>
    /// Offers no context menu entries by default. Overrides receive the field name and an access
    /// expression that gates each restore action.
    /// </summary>
    protected virtual NorrorelMenuItemCollection GenerateContextMenuItems(string fieldName, Expression<Func<bool>> hasAccess)
    {
        NorrorelMenuItemCollection collection = new NorrorelMenuItemCollection();
        return collection;
    }

    protected abstract void RecalculateToHundred();

    /// <summary>
    /// Called once for each distinct priority id, in ascending order, while the grid is built.
    /// </summary>
    protected abstract void CreatePriorityColumn(NorrorelGridContext<ListOfIngredientDetailRow> ctx, int priorityId);

    /// <summary>
    /// Called after a minimum or maximum edit, with the stored constraint field name. The default
    /// does nothing and completes at once.
    /// </summary>
    protected virtual async Task OnConstraintEdited(RowCellValue arg, string constraintType)
    {
        await Task.CompletedTask;
    }

    /// <summary>
    /// Called after a print value cell edit. The default does nothing.
    /// </summary>
    protected virtual async Task OnPrintValueEdited(RowCellValue arg)
    {
        await Task.CompletedTask;
    }

    /// <summary>
    /// Called after a target value edit. The default does nothing.
    /// </summary>
    protected virtual async Task OnTargetValueEdited(RowCellValue arg)
    {
        await Task.CompletedTask;
    }

    /// <summary>
    /// Called when the print value header checkbox is toggled. The default ignores it.
    /// </summary>
    protected virtual void OnPrintValueHeaderChanged(bool printValue)
    {
    }

    /// <summary>
    /// Called when the split category header checkbox is toggled. The default ignores it.
    /// </summary>
    protected virtual void OnCategorySplitHeaderChanged(bool splitCategory)
    {
    }

    /// <summary>
    /// Called after a remove cell edit. The default does nothing.
    /// </summary>
    protected virtual async Task OnRemoveEdited(RowCellValue arg)
    {
        await Task.CompletedTask;
    }

    /// <summary>
    /// Called when the remove header checkbox is toggled. The default ignores it.
    /// </summary>
    protected virtual void OnRemoveHeaderChanged(bool remove)
    {
    }

    /// <summary>
    /// Finds the stored settings and details for the layout component of the selected tree row. It
    /// returns null when the formula has no list-ingredient settings. Otherwise the selected row
    /// and its label definition, declaration set and layout component ids must be set, since .Value
    /// is read on each of them.
    /// </summary>
    protected LabelingComponentSettingsIngredientDetailsValue GetSelectedLayoutComponentRowFromBlob()
    {
        if (Entity.ListIngredientsSettings.Count > 0)
        {
            return Entity.ListIngredientsSettings.GetLabelingComponentSettingsIngredientDetailsValue(SelectedTreeViewRow.LabelDefinitionId.Value, SelectedTreeViewRow.DeclarationSetId.Value, SelectedTreeViewRow.AlternativeSetId, SelectedTreeViewRow.LayoutComponentId.Value);
        }

        return null;
    }

    /// <summary>
    /// Narrows the component lookup to its details part. A null at either step yields null.
    /// </summary>
    protected LabelingListOfIngredientsDetails? GetDetailsSelectedRowFromBlob()
    {
        LabelingComponentSettingsIngredientDetailsValue? result = GetSelectedLayoutComponentRowFromBlob();

        return result?.Details;
    }

    /// <summary>
    /// Finds the stored setting one level up, matched without a layout component id. It needs the
    /// same selected-row ids as the component lookup.
    /// </summary>
    protected ListIngredientsSettingValue GetSelectedParentRowFromBlob()
    {
        if (Entity.ListIngredientsSettings.Count > 0)
        {
            return Entity.ListIngredientsSettings.GetListIngredientSettingValue(SelectedTreeViewRow.LabelDefinitionId.Value, SelectedTreeViewRow.DeclarationSetId.Value, SelectedTreeViewRow.AlternativeSetId);
        }

        return null;
    }

    /// <summary>
    /// Narrows the component lookup to its settings part. A null at either step yields null.
    /// </summary>
    protected LabelingComponentSettings? GetSettingsSelectedRowFromBlob()
    {
        LabelingComponentSettingsIngredientDetailsValue? result = GetSelectedLayoutComponentRowFromBlob();

        return result?.Settings;
    }

    /// <summary>
    /// Maps a QUID rule name to the property the value column binds to. Both ingoing-weight rules
    /// share the plain visual value, and an unknown rule throws.
    /// </summary>
    protected string GetValueFieldBindingPath(string quidRuleName)
    {
        switch (quidRuleName)
        {
            case nameof(BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight):
                return nameof(Domain.Dtos.Formulas.ListOfIngredientDetailRow.VisualNonHydratedValue);
            case nameof(BestmixQuidRule.IngoingWeightOverTotalWeight):
            case nameof(BestmixQuidRule.IngoingWeightOverEvaporatedWeight):
                return nameof(Domain.Dtos.Formulas.ListOfIngredientDetailRow.VisualValue);
            default:
                throw new NotImplementedException($"QUID Rule: {quidRuleName} does not exist. Did you forget to add the QUID-Rule in the ProductDeclarationViewModel?");
        }
    }

    /// <summary>
    /// Builds the cell decoration for a limit or priority column from the row's visual limits.
    /// Under the rehydrated rule the amount checked against the limits is the non-water hydrated
    /// value; under other rules it is the visual value. For the non-water hydrated column and the
    /// "PriorityValue1" key, the text is greyed when the row is read-only under its parent or
    /// removed.
    /// </summary>
    protected NorrorelGridCellDecoration MinimumMaximumDecorator(RowCellValue x, string fieldName)
    {
        ListOfIngredientDetailRow currentRow = (ListOfIngredientDetailRow)x.CurrentRow;
        double? maximum = currentRow.VisualMaximum;
        double? minimum = currentRow.VisualMinimum;
        double? totalOfIngredients;

        if (SelectedLabelingComponent.QuidRule == BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name)
        {
            totalOfIngredients = currentRow.VisualNonWaterHydratedValue;
        }
        else
        {
            totalOfIngredients = currentRow.VisualValue;
        }

        double? minimumNonWater = currentRow.VisualNonWaterMinimum;
        double? maximumNonWater = currentRow.VisualNonWaterMaximum;
        double? hydratedValue2 = currentRow.NonWaterValue;
        NorrorelGridCellDecoration decorator = DeclarationViewModelHelper.RestrictionsDecoratorListOfIngredients(currentRow, fieldName, totalOfIngredients, hydratedValue2, minimum, maximum, minimumNonWater, maximumNonWater);

        if (fieldName is nameof(ListOfIngredientDetailRow.VisualNonWaterHydratedValue) or "PriorityValue1")
        {
            if (currentRow.IsReadOnlyChild || currentRow.IsRemoved)
            {
                decorator.TextColor = NorrorelColor.DisabledReadOnlyText;
            }
        }

        return decorator;
    }

    /// <summary>
    /// Chooses the empty state in a fixed order: a held state is kept, missing read access blocks
    /// the grid, active filters mean no results, and anything else counts as plain empty.
    /// </summary>
    public void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        if (ctx.EmptyStatesManager.HoldCurrentState)
        {
            return;
        }

        if (!HasAccessRead)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
            return;
        }

        if (gridFiltersActive)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            return;
        }


        ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
    }

    /// <summary>
    /// Makes the direct children of a row read-only when its split flag is explicitly false, and
    /// editable otherwise, a null flag included. Deeper levels are not touched.
    /// </summary>
    protected void DisableChildRows(ListOfIngredientDetailRow listOfIngredientDetailRow)
    {
        foreach (ListOfIngredientDetailRow childRow in ListOfIngredientDetailRows.Where(x => x.ParentHierarchicalKey == listOfIngredientDetailRow.HierarchicalKey))
        {
            _ = GetLabelingListOfIngredientDetailRow(childRow);

            childRow.IsReadOnlyChild = listOfIngredientDetailRow.SplitCategory == false;
        }
    }

    protected abstract void ApplyOverlays();

    protected abstract void ApplyOverlaysForDeclarationIngredients();

    protected abstract void ApplyOverlaysForDeclarationCategories();

    protected abstract void ApplyOverlaysForCompositionRows();
    protected abstract void ApplyDefaultSplitCategory(IEnumerable<Domain.Dtos.Formulas.ListOfIngredientDetailRow> rows);

    protected void ApplyPrintValue(ListOfIngredientDetailRow ingredientRow, IHasPrintValue hasPrintValue)
    {
        // A null PrintValue means there is no stored choice. The value is then taken from the
        // component's default combined with the source's flag, where a null source counts as
        // false, and marked as not explicitly set.
        if (!ingredientRow.PrintValue.HasValue)
        {
            ingredientRow.PrintValue = SelectedLabelingComponent.PrintValue && hasPrintValue?.PrintValue == true;
            ingredientRow.HasSetPrintValue = false;
        }
        else
        {
            ingredientRow.HasSetPrintValue = true;
        }
    }

    /// <summary>
    /// Copies the threshold and the translated text of the threshold action from the declaration
    /// ingredient. A null source gives a null threshold.
    /// </summary>
    protected static void ApplyThresholdAndActionForIngredient(ListOfIngredientDetailRow row, IHasThreshold declarationIngredient)
    {
        row.Threshold = declarationIngredient?.Threshold;
        row.ActionForThreshold = NorrorelEnum.GetByName<DeclarationIngredientActionForThreshold>(declarationIngredient?.ActionForThresholdName)?.TranslateToken.TokenTranslatedValue;
    }

    /// <summary>
    /// Same as the ingredient version, but resolves the action against the category action list.
    /// </summary>
    protected static void ApplyThresholdAndActionForCategory(ListOfIngredientDetailRow row, IHasThreshold declarationCategory)
    {
        row.Threshold = declarationCategory?.Threshold;
        row.ActionForThreshold = NorrorelEnum.GetByName<DeclarationCategoryActionForThreshold>(declarationCategory?.ActionForThresholdName)?.TranslateToken.TokenTranslatedValue;
    }

    /// <summary>
    /// Clears priorities and all four limits on both the grid row and its stored row, so that the
    /// two stay consistent. labelDetailRow must not be null, because its members are written.
    /// </summary>
    protected static void ClearConstraintValues(ListOfIngredientDetailRow detailRow, LabelingListOfIngredientDetailRow labelDetailRow)
    {
        detailRow.Priorities.Clear();
        labelDetailRow.Priorities.Clear();
        detailRow.Minimum = detailRow.VisualMinimum = labelDetailRow.Minimum = null;
        detailRow.Maximum = detailRow.VisualMaximum = labelDetailRow.Maximum = null;
        detailRow.NonWaterMinimum = detailRow.VisualNonWaterMinimum = labelDetailRow.NonWaterMinimum = null;
        detailRow.NonWaterMaximum = detailRow.VisualNonWaterMaximum = labelDetailRow.NonWaterMaximum = null;
    }

    /// <summary>
    /// An unset Remove takes its default from GetRemoveValue. A removed row loses its constraints,
    /// and when the component splits categories and does not declare ingredients alone, the removal
    /// is passed on to its children.
    /// </summary>
    protected void ApplyRemoveForDeclarationIngredient(ListOfIngredientDetailRow ingredientRow, DeclarationIngredient declarationIngredient, AlternativeSetOverlaysValue alternativeSet = null)
    {
        if (!ingredientRow.Remove.HasValue)
        {
            ingredientRow.Remove = GetRemoveValue(ingredientRow, declarationIngredient, alternativeSet);
            ingredientRow.HasSetRemove = false;
        }
        else
        {
            ingredientRow.HasSetRemove = true;
        }

        if (ingredientRow.Remove == true)
        {
            LabelingListOfIngredientDetailRow labelDetailRow = GetLabelingListOfIngredientDetailRow(ingredientRow);

            ClearConstraintValues(ingredientRow, labelDetailRow);

            if (SelectedLabelingComponent.SplitCategory && SelectedLabelingComponent.DeclareAs != LayoutComponentDeclareAs.DeclarationIngredients.Name)
            {
                HandleChildRowsRemoveAction(ingredientRow);
            }
        }
    }

    /// <summary>
    /// An unset Remove on a category defaults to the declaration's own flag, or false when there is
    /// no declaration. A removed category loses its constraints but does not pass removal to its
    /// children here.
    /// </summary>
    protected void ApplyRemoveForDeclarationCategory(ListOfIngredientDetailRow categoryRow, DeclarationCategory declarationCategory)
    {
        if (!categoryRow.Remove.HasValue)
        {
            categoryRow.Remove = declarationCategory?.Remove ?? false;
            categoryRow.HasSetRemove = false;
        }
        else
        {
            categoryRow.HasSetRemove = true;
        }

        if (categoryRow.Remove == true)
        {
            LabelingListOfIngredientDetailRow labelDetailRow = GetLabelingListOfIngredientDetailRow(categoryRow);

            ClearConstraintValues(categoryRow, labelDetailRow);
        }
    }

    protected void ApplySplitCategoryForDeclarationIngredient(ListOfIngredientDetailRow ingredientRow)
    {
        // Only rows with at least one child can split. Childless rows are forced to false, marked
        // as default and locked; unset rows with children take their default from
        // ApplyDefaultSplitCategory, called with a one-row list.
        if (ListOfIngredientDetailRows.Where(x => x.ParentHierarchicalKey == ingredientRow.HierarchicalKey).Any())
        {
            ingredientRow.DisableSplitCategory = false;

            if (!ingredientRow.SplitCategory.HasValue)
            {
                ApplyDefaultSplitCategory(new List<ListOfIngredientDetailRow> { ingredientRow });
            }
            else
            {
                ingredientRow.HasSetSplitCategory = true;
            }
        }
        else
        {
            ingredientRow.SplitCategory = false;
            ingredientRow.HasSetSplitCategory = false;
            ingredientRow.DisableSplitCategory = true;
        }
    }

    /// <summary>
    /// Handles a split category edit. It writes the stored row first, marks the choice as explicit
    /// and the formula dirty, then updates the children's read-only state. When no stored row is
    /// found, nothing changes.
    /// </summary>
    protected async Task OnSplitCategoryEdited(RowCellValue arg)
    {
        ListOfIngredientDetailRow x = arg.CurrentRow as ListOfIngredientDetailRow;
        LabelingListOfIngredientDetailRow labelDetailRow = GetLabelingListOfIngredientDetailRow(x);

        if (labelDetailRow == null)
        {
            return;
        }

        labelDetailRow.SplitCategory = (bool?)arg.CellValue;

        x.HasSetSplitCategory = true;

        Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);

        DisableChildRows(x);

        // Turning the split off clears the children's constraints, since DisableChildRows has just
        // made them read-only.
        if (labelDetailRow.SplitCategory == false)
        {
            RemoveChildRowConstraints(x);
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Clears constraints on the direct children of a row only. Each child must have a stored row,
    /// because ClearConstraintValues writes to it.
    /// </summary>
    protected void RemoveChildRowConstraints(ListOfIngredientDetailRow listOfIngredientDetailRow)
    {
        foreach (ListOfIngredientDetailRow childRow in ListOfIngredientDetailRows.Where(x => x.ParentHierarchicalKey == listOfIngredientDetailRow.HierarchicalKey))
        {
            LabelingListOfIngredientDetailRow labelDetailRow = GetLabelingListOfIngredientDetailRow(childRow);

            ClearConstraintValues(childRow, labelDetailRow);
        }
    }

    /// <summary>
    /// An unset split flag on a category is derived by GetSplitCategoryValue. Children are made
    /// read-only when the split is off, and the category's own checkbox always stays enabled.
    /// </summary>
    protected void ApplySplitCategoryForDeclarationCategory(ListOfIngredientDetailRow categoryRow, DeclarationCategory declarationCategory, AlternativeSetOverlaysValue alternativeSet = null)
    {
        if (!categoryRow.SplitCategory.HasValue)
        {
            categoryRow.SplitCategory = GetSplitCategoryValue(categoryRow, declarationCategory, alternativeSet);
            categoryRow.HasSetSplitCategory = false;
        }
        else
        {
            categoryRow.HasSetSplitCategory = true;
        }

        if (categoryRow.SplitCategory == false)
        {
            DisableChildRows(categoryRow);
        }

        categoryRow.DisableSplitCategory = false;
    }

    /// <summary>
    /// Decides the default for Remove in this order: the alternative set's remove action, then the
    /// declaration's remove action, then the declaration's Remove flag, then false. A remove action
    /// compares its threshold with the stored Value: a threshold of 2 and a value of 1.5 remove the
    /// row, while 2 and 2 keep it. A null on either side compares false.
    /// </summary>
    protected static bool GetRemoveValue(ListOfIngredientDetailRow row, DeclarationIngredient declarationIngredient, AlternativeSetOverlaysValue alternativeSet = null)
    {
        if (alternativeSet?.ActionForThresholdName == nameof(DeclarationIngredientActionForThreshold.Remove))
        {
            return alternativeSet.Threshold > row.Value;
        }

        if (declarationIngredient?.ActionForThresholdName == nameof(DeclarationIngredientActionForThreshold.Remove))
        {
            return declarationIngredient.Threshold > row.Value;
        }

        return declarationIngredient?.Remove ?? false;
    }

    /// <summary>
    /// Returns false whenever the component does not split categories. Otherwise it sums the stored
    /// values of the direct children, skipping nulls, and turns the split off when a NoSplit action
    /// has a threshold above that sum. Example: children at 0.5 and 0.3 total 0.8, so a NoSplit
    /// threshold of 1 gives false; checks by the alternative set come first.
    /// </summary>
    protected bool? GetSplitCategoryValue(ListOfIngredientDetailRow row, DeclarationCategory declarationCategory, AlternativeSetOverlaysValue alternativeSet = null)
    {
        bool splitCategory = SelectedLabelingComponent.SplitCategory;

        if (splitCategory)
        {
            double? totalAmountOfIngredientsInCategory = ListOfIngredientDetailRows.Where(x => x.ParentHierarchicalKey == row.HierarchicalKey).Sum(x => x.Value);

            if (alternativeSet?.ActionForThresholdName == nameof(DeclarationCategoryActionForThreshold.NoSplit) && alternativeSet?.Threshold > totalAmountOfIngredientsInCategory)
            {
                return false;
            }

            if (declarationCategory?.ActionForThresholdName == nameof(DeclarationCategoryActionForThreshold.NoSplit) && declarationCategory?.Threshold > totalAmountOfIngredientsInCategory)
            {
                return false;
            }
        }

        return splitCategory;
    }

    protected void HandleChildRowsRemoveAction(ListOfIngredientDetailRow listOfIngredientDetailRow)
    {
        // A row whose Remove is explicitly false takes the un-remove path. Every other case,
        // including a false default, copies the parent's value down.
        bool newValue = listOfIngredientDetailRow.Remove == false && listOfIngredientDetailRow.HasSetRemove;

        if (newValue)
        {
            HandleChildRowsForUnRemoveAction(listOfIngredientDetailRow);
        }
        else
        {
            // The parent's Remove must have a value here, because .Value is read on it for every
            // child below.
            bool? remove = listOfIngredientDetailRow.Remove;

            foreach (ListOfIngredientDetailRow childRow in ListOfIngredientDetailRows.Where(x => x.ParentHierarchicalKey == listOfIngredientDetailRow.HierarchicalKey))
            {
                // Every child must have a stored row, because its Remove is written on both the
                // stored row and the grid row together.
                LabelingListOfIngredientDetailRow labelDetailRow = GetLabelingListOfIngredientDetailRow(childRow);

                if (childRow.Remove != remove)
                {
                    labelDetailRow.Remove = childRow.Remove = remove;
                    childRow.HasSetRemove = false;
                    childRow.NotifyOfPropertyChange(nameof(ListOfIngredientDetailRow.Remove));

                    // Recursion only follows children whose value changed, so subtrees that
                    // already agree are left as they are.
                    HandleChildRowsRemoveAction(childRow);

                    if (childRow.Remove == true)
                    {
                        childRow.Priorities.Clear();
                    }
                    else
                    {
                        // A child that is kept again gets an empty cell for each missing priority
                        // up to _maxPriorityId.
                        AddDefaultPriorities(remove, childRow);
                    }
                }

                // Children of a removed row are locked; children of a kept row are editable.
                childRow.IsReadOnlyChild = listOfIngredientDetailRow.Remove.Value;
            }
        }
    }

    /// <summary>
    /// Finds the stored row for a grid row by DomainKey. It builds a throwaway row with the four
    /// identity fields so that the same key computation applies. It returns null when there are no
    /// stored details or no match, and the first match when there are several.
    /// </summary>
    protected LabelingListOfIngredientDetailRow GetLabelingListOfIngredientDetailRow(ListOfIngredientDetailRow listOfIngredientRow)
    {
        LabelingListOfIngredientsDetails labelingListOfIngredientsDetails = GetDetailsSelectedRowFromBlob();
        if (labelingListOfIngredientsDetails == null)
        {
            return null;
        }
        LabelingListOfIngredientDetailRow mockRow = new LabelingListOfIngredientDetailRow
        {
            MaterialId = listOfIngredientRow.MaterialId,
            MaterialTypeName = listOfIngredientRow.MaterialTypeName,
            VisualMaterialId = listOfIngredientRow.VisualMaterialId,
            Parent = listOfIngredientRow.Parent
        };

        return labelingListOfIngredientsDetails.DetailRows.FirstOrDefault(x => x.DomainKey == mockRow.DomainKey);
    }

    /// <summary>
    /// Walks the whole subtree under an explicitly kept row. Each descendant is marked as
    /// explicitly set and made editable, and its Remove value is kept.
    /// </summary>
    protected void HandleChildRowsForUnRemoveAction(ListOfIngredientDetailRow listOfIngredientDetailRow)
    {
        foreach (ListOfIngredientDetailRow childRow in ListOfIngredientDetailRows
                     .Where(x => x.ParentHierarchicalKey == listOfIngredientDetailRow.HierarchicalKey))
        {
            childRow.HasSetRemove = true;
            childRow.IsReadOnlyChild = false;

            // Raised even though Remove is unchanged, so that the checkbox redraws with its new
            // editable state.
            childRow.NotifyOfPropertyChange(nameof(ListOfIngredientDetailRow.Remove));

            HandleChildRowsForUnRemoveAction(childRow);
        }
    }

    /// <summary>
    /// Acts only when remove is false. For each id from _maxPriorityId down to 1 that the row
    /// lacks, it adds an empty editable priority that points back to the row and marks the formula
    /// dirty. Example: with _maxPriorityId 3 and a row holding {2}, priorities 3 and 1 are added;
    /// with 0 nothing is added.
    /// </summary>
    protected void AddDefaultPriorities(bool? remove, ListOfIngredientDetailRow listOfIngredientRow)
    {
        if (remove == false)
        {
            for (int i = _maxPriorityId; i > 0; i--)
            {
                if (!listOfIngredientRow.Priorities.ContainsKey(i))
                {
                    listOfIngredientRow.Priorities.Add(i, new PriorityData
                    {
                        DataType = NorrorelDataType.NumericInt,
                        NumberOfDecimals = 0,
                        IsReadOnly = false,
                        ReferencedRow = listOfIngredientRow
                    });

                    listOfIngredientRow.NotifyOfPropertyChange(nameof(ListOfIngredientDetailRow.Priorities));
                    
                    Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);
                }
            }
        }
    }

    #endregion
}
