/*
 * Builds and maintains the grid rows of a formula analysis view. It turns an analysis into main
 * and ingoing rows, can add swing recipe values, then merges duplicates and sorts. UpdateGridData
 * is the single refresh path: the constructor calls it, setters of AnalysisInfo, Entity,
 * ImportFileText and ShowAllRows call it, and so do FormulaChanged, RoundingChanged and both
 * event-aggregator Handle methods. It needs _logic, _analysisInfo and Entity to be set. Each
 * refresh rebuilds Rows and IngoingRows from _logic.GetAnalysis, using the rounding last passed to
 * RoundingChanged.
 */
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaAnalysisControlViewModel<TFormula> : Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase, IFormulaAnalysisControlViewModel, IHasEntity, IHasNutrientSelectionTable, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged> where TFormula : Formula
    {
        /// <summary>
        /// Gives an energy or processing row its overall limit and remark, each the largest of its
        /// lists. A null row, such as when no energy row exists, is ignored.
        /// </summary>
        private static void UpdateGridNutrientLimitAndRemark(AnalysisRow row)
        {
            if (row == null)
            {
                return;
            }

            // DefaultIfEmpty(null) keeps Max from throwing on an empty list. A lone null entry
            // makes Max return null, so an empty list ends up with the Summary fallback below.
            var limit = row.AnalysisLimitValues.DefaultIfEmpty(null).Max(x => x?.LimitType);

            row.Limit = limit ?? ListLimitType.Summary;
            // With no remark values, the same null step leaves Remark null; unlike Limit, it gets
            // no fallback.
            row.Remark = row.RemarkValues.DefaultIfEmpty(null).Max(x => x?.ResultingRemark);
        }

        /// <summary>
        /// The logic objects are built first, and the recalculation event and event aggregator are
        /// wired up. The AnalysisInfo and Entity setters each trigger a refresh, and the explicit
        /// UpdateGridData call at the end runs once all fields and BottomText are assigned.
        /// </summary>
        public FormulaAnalysisControlViewModel(AnalysisInfoBase analysisInfo, TFormula entity, Action updateEntityAction, ISelectedFormulaObjectChanged analysisTableChangedForRecalculation, Action suffixAction, uint numberOfRecursions)
        {
            _formulaLogic = new FormulaLogic();
            _numberOfRecursions = numberOfRecursions;
            _suffixAction = suffixAction;
            TestFormula = false;
            _logic = new OriginalAnalysisLogic(_formulaLogic.GetAnalysisCalculatorService<TFormula>(), new NutrientSelectionTableLogic(_formulaLogic.GetListService<ListNutrient>()), entity);
            analysisTableChangedForRecalculation.Changed += Recalculate;
            // Subscribing to the aggregator is what routes the two swing constraint messages to
            // the Handle methods below.
            NorrorelBootStrapperBase.Instance.NorrorelWebApplication.GetInstance<IEventAggregator>().Subscribe(this);

            
            AnalysisInfo = analysisInfo;
            Entity = entity;
            _updateEntityAction = updateEntityAction;
            _analysisTableChangedForRecalculation = analysisTableChangedForRecalculation;
            BottomText = FormulaHelperFactory.GetFormulaHelper(typeof(TFormula), entity).BottomText;
            UpdateGridData();
            // IsCuttingDownOrLimitingWithoutFlex is computed from Rows and has no setter, so it is
            // announced after the first rebuild.
            NotifyOfPropertyChange(() => IsCuttingDownOrLimitingWithoutFlex);
        }

        /// <summary>
        /// True when any row carries either infeasibility or cutting-down indication constraints.
        /// It is re-read only when a change notification for it is raised.
        /// </summary>
        public bool IsCuttingDownOrLimitingWithoutFlex
        {
            get
            {
                return Rows
                    .Any(x => x.HasInfeasibilityAnalysisIndicationConstraints
                        || x.HasNonFeasibilityByCuttingDownAnalysisIndicationConstraints);
            }
        }

        private FormulaLogic _formulaLogic;
        private uint _numberOfRecursions;
        private Action _suffixAction;
        private OriginalAnalysisLogic _logic;
        private AnalysisInfoBase _analysisInfo;
        private Action _updateEntityAction;
        private bool? _admin;
        private bool? _showAll;
        private BindableCollection<AnalysisRow> _rows = new BindableCollection<AnalysisRow>();
        private BindableCollection<IngoingAnalysisRow> _ingoingRows;
        private ISelectedFormulaObjectChanged _analysisTableChangedForRecalculation;
        private string _key;
        private TFormula _entity;
        private string _importFileText;
        private ListFormulaBitRounding _rounding;

        public FormulaLogic GetLogic()
        {
            return _formulaLogic;
        }
        
        (List<AnalysisDataCollection> analysis, List<AnalysisDataCollection> ingoingAnalysis) IFormulaAnalysisControlViewModel.GetAnalysisWithoutViewModelFix<TRecipe>(TRecipe recipe, ListFormulaBitRounding rounding)
        {
            // Returns the raw analysis tuple for any recipe and rounding. It skips the row
            // mapping, swing merging and ordering that UpdateGridData performs.
            return _logic.GetAnalysis(recipe, rounding);
        }

        void IFormulaAnalysisControlViewModel.FormulaChanged()
        {
            UpdateGridData();
            // The flag is re-announced after the rebuild because it depends on the new Rows.
            NotifyOfPropertyChange(() => IsCuttingDownOrLimitingWithoutFlex);
        }

        void IFormulaAnalysisControlViewModel.RoundingChanged(ListFormulaBitRounding rounding)
        {
            // Stored before the rebuild so that GetAnalysis uses the new rounding; this is the
            // only place _rounding is set.
            _rounding = rounding;
            UpdateGridData();
        }

        public IFormulaOptimizationControlViewModel FormulaOptimizationControlViewModel { get; }

        public IRecipeSwingControlViewModel RecipeSwingControlViewModel { get; }

        public void AddToView(INutrientSelectionTableControlViewModel viewModel)
        {
            // Runs the suffix callback given to the constructor.
            _suffixAction();
        }

        public void Recalculate(object sender, EventArgs args)
        {
        }

        public bool? Admin
        {
            get
            {
                return _admin;
            }
            set
            {
                _admin = value;
                NotifyOfPropertyChange(() => Admin);
            }
        }

        public BindableCollection<AnalysisRow> Rows
        {
            get
            {
                return _rows;
            }
            set
            {
                _rows = value;
                NotifyOfPropertyChange(() => Rows);
            }
        }

        public BindableCollection<IngoingAnalysisRow> IngoingRows
        {
            get
            {
                return _ingoingRows;
            }
            set
            {
                _ingoingRows = value;
                NotifyOfPropertyChange(() => IngoingRows);
            }
        }

        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
                NotifyOfPropertyChange(() => Key);
            }
        }

        public AnalysisInfoBase AnalysisInfo
        {
            get
            {
                return _analysisInfo;
            }
            set
            {
                _analysisInfo = value;
                NotifyOfPropertyChange(() => AnalysisInfo);
                UpdateGridData();
            }
        }

        public TFormula Entity
        {
            get
            {
                return _entity;
            }
            set
            {
                _entity = value;
                NotifyOfPropertyChange(() => Entity);
                UpdateGridData();
            }
        }

        public string BottomText { get; set; }

        public string ImportFileText
        {
            get
            {
                return _importFileText;
            }
            set
            {
                _importFileText = value;
                NotifyOfPropertyChange(() => ImportFileText);
                UpdateGridData();
            }
        }

        public ListFormulaBitRounding Rounding
        {
            get
            {
                return _rounding;
            }
        }

        public bool Empty
        {
            get
            {
                // True when there are no ingoing rows, and also when there are exactly nine.
                // IngoingRows must already be set; UpdateGridData sets it before anything else.
                return !IngoingRows.Any() || (IngoingRows.Count == 9);
            }
        }

        private bool _testFormula;
        public bool TestFormula
        {
            get
            {
                return _testFormula;
            }
            set
            {
                _testFormula = value;
                NotifyOfPropertyChange(() => TestFormula);
            }
        }

        public bool ShowAdminRows
        {
            get
            {
                // A null Admin counts as false.
                return Admin.GetValueOrDefault();
            }
        }

        public bool? ShowAllRows
        {
            get
            {
                return _showAll;
            }
            set
            {
                _showAll = value;
                UpdateGridData();
                NotifyOfPropertyChange(() => ShowAllRows);
            }
        }

        public bool ShowAnalysisConfigurationRows
        {
            get
            {
                return true;
            }
        }

        public bool ShowIngoingRows
        {
            get
            {
                return true;
            }
        }

        public bool ShowSuffix
        {
            get
            {
                // Shown only when Admin or ShowAll is explicitly true; a null value hides it.
                return Admin == true || _showAll == true;
            }
        }

        public bool ShowUsedRecipes
        {
            get
            {
                return ShowAnalysisConfigurationRows;
            }
        }

        public bool ShowMinByBiggestSwing
        {
            get
            {
                // The min-by-swing and range-by-swing options exclude each other. Since
                // ShowAnalysisConfigurationRows is always true, this returns the opposite of the
                // entity's UseConstraints flag.
                if (ShowRangeByBiggestSwing)
                {
                    return false;
                }
                return ShowAnalysisConfigurationRows;
            }
        }
        
        public bool ShowRangeByBiggestSwing
        {
            get
            {
                // Reads Entity directly, so Entity must be set when this is bound.
                return ShowAnalysisConfigurationRows && Entity.SwingConstraintsCollectionConfigurationData.UseConstraints;
            }
        }

        public bool ShowAnalysisComponentLimitTypes
        {
            get
            {
                return ShowAnalysisConfigurationRows;
            }
        }

        public bool ShowConstraints
        {
            get
            {
                return Admin == true || _showAll == true;
            }
        }

        public bool ShowAllAndAdminRows
        {
            get
            {
                return true;
            }
        }

        private void UpdateGridData()
        {
            UpdateIngoingGridData();

            var entityAsRecipe = Entity as Recipe;

            bool runRecipeUpdateOptimization = entityAsRecipe != null && TestFormula;
            // Unlike ShowSuffix, a null ShowAll counts here. Admin null with ShowAll null gives
            // true, while Admin null with ShowAll false gives false.
            bool updateSelectionSummoningData = Admin == true || _showAll != false;
            
            var mapping = NorrorelBootStrapperBase.Instance.NorrorelWebApplication.GetInstance<IMapping>();

            //This is a fix to maintain the ordering of rows
            Rows.Clear();

            // For a test recipe the optimization runs before GetAnalysis so that the analysis
            // reflects the optimized recipe.
            if (TestFormula && entityAsRecipe != null)
            {
                entityAsRecipe.RunRecipeUpdateOptimization();
            }

            var analysis = _logic.GetAnalysis(Entity, _rounding);

            // Each analysis entry is enriched with selection and swing/suffix data from
            // _analysisInfo, then mapped to an AnalysisRow. The row then sets the visibility of
            // its error-message and incomplete-selection states.
            var gridDataCollection = analysis.analysis
                .Select(x => _analysisInfo.SetSelectionSummoningData(x, updateSelectionSummoningData))
                .Select(x => _analysisInfo.SetRecipeSwingDataAndSuffixColumn(x, Entity, updateSelectionSummoningData, _suffixAction))
                .Select(x =>
                {
                    var analysisRow = mapping.Map<AnalysisRow>(x);

                    analysisRow.SetIsFormulaHasErrorMessageDependentOrIncompleteSelectionRowVisibility();

                    return analysisRow;
                })
                .ToList();

            foreach (var item in gridDataCollection)
            {
                Rows.Add(item);
            }

            // The swing merge runs only when a recipe swing view model exists; otherwise Rows
            // keeps just the main analysis rows.
            if (RecipeSwingControlViewModel != null)
            {
                var mainRecipeSwingHelper = new RecipeSwingHelper();
                // Each selectable swing entry gets its own fresh RecipeSwingHelper, paired with
                // its analysis mapped lazily into AnalysisRows.
                var swingRecipesSwingHelpers = RecipeSwingControlViewModel.SelectableSwingData
                    .Select((x, i) =>
                        new
                        {
                            RecipeSwingHelper = new RecipeSwingHelper(),
                            SwingRecipeNutrientRows = x.Analysis.analysis.Select(row => mapping.Map<AnalysisRow>(row))
                        })
                        .Where(x=>x.SwingRecipeNutrientRows != null)
                        .ToList();

                // Builds the slider rows from the main analysis and each swing recipe's rows, with
                // mainRecipeSwingHelper collecting the main recipe's swings.
                var sliderRowCollection = SwingAnalysisDataCollectionReconstructionHelper.Create(
                    analysis.analysis,
                    swingRecipesSwingHelpers.Select(x => x.SwingRecipeNutrientRows),
                    RecipeSwingHelper.UpdateAllNutrientRowHelperSlider,
                    runRecipeUpdateOptimization,
                    mainRecipeSwingHelper).Select(x=> (AnalysisRow)x);
                
                var sliderCollectionAfterFilter = sliderRowCollection ?? new List<AnalysisRow>();

                // Each swing helper is run against Entity and its result is copied into a list.
                // There is one inner list per swing recipe.
                var swingRows = swingRecipesSwingHelpers.Select(x => RecipeSwingHelper
                        .UpdateAllNutrientRowHelperValue(Entity, x.RecipeSwingHelper)
                        .ToList())
                    .ToList();

                // && binds tighter than ||, so this reads as: test-recipe optimization with
                // recorded main swings, or any swing recipe yielding rows.
                if (runRecipeUpdateOptimization && mainRecipeSwingHelper.Swings.Any() ||
                    swingRows.Any(x=>x.Any()))
                {
                    foreach (var item in sliderCollectionAfterFilter)
                    {
                        // Each slider row gets the main swings whose first item matches its
                        // nutrient id, replacing any earlier values.
                        item.AnalysisSwingLimitValues = mainRecipeSwingHelper.Swings
                            .Where(z => z.Item1 == item.Nutrient.Id)
                            .ToCollection();
                    }


                    // The counter starts at the number of swing entries and is decremented before
                    // each use. With three entries, the increments are read at indexes 2, 1, then
                    // 0.
                    var swingCount = RecipeSwingControlViewModel.SelectableSwingData.Count;
                    foreach (var continerRecipeSwingValueRows in swingRows)
                    {
                        var continerRecipeNutrientRows = continerRecipeSwingValueRows.ToList();
                        var continerSwingValue = RecipeSwingControlViewModel.SwingIncrementValues[--swingCount];
                        foreach (var item in continerRecipeNutrientRows)
                        {
                            // A swing row whose nutrient already has a slider row adds its (Value,
                            // Limit) pair to that row's swing limits. Otherwise it takes this
                            // swing's increment and is added to Rows as a new row.
                            var enumeration = sliderCollectionAfterFilter
                                .FirstOrDefault(x => x.Nutrient.Id == item.Nutrient.Id);
                            
                            if (enumeration != null)
                            {
                                enumeration.AnalysisSwingLimitValues = enumeration.AnalysisSwingLimitValues
                                    .ToList()
                                    .Concat(new[] { new Tuple<double, ListLimitType>(item.Value, item.Limit) })
                                    .ToCollection();
                            }
                            else
                            {
                                item.SwingIncrement.Value = continerSwingValue;
                                Rows.Add(item);
                            }
                        }
                    }
                }
            }

            // These run before the grouping below, so they act on the first energy and processing
            // rows in the current order.
            UpdateGridNutrientLimitAndRemark(Rows.FirstOrDefault(x => x.IsEnergy));
            UpdateGridNutrientLimitAndRemark(Rows.FirstOrDefault(x => x.IsProcessing));

            // Rows sharing a nutrient id collapse into the first one, which collects every row's
            // RecipeValues. For example, two rows for one nutrient with values [a] and [b] become
            // one row holding [a, b].
            Rows = Rows.GroupBy(x => x.Nutrient.Id).Select(x =>
            {
                var row = x.First();
                row.RecipeValues = x.SelectMany(mm => mm.RecipeValues).ToList();
                return row;
            }).ToCollection();

            // OrderBy is stable, so nutrients with equal ImportOrder keep their order from the
            // grouping.
            Rows = Rows.OrderBy(x => x.Nutrient.ImportOrder).ToCollection();
        }

        private void UpdateIngoingGridData()
        {
            var mapping = NorrorelBootStrapperBase.Instance.NorrorelWebApplication.GetInstance<IMapping>();
            // The ingoing rows use their own call to GetAnalysis and read only its ingoingAnalysis
            // part.
            var analysis = _logic.GetAnalysis(Entity, _rounding);
            var gridDataCollection = analysis.ingoingAnalysis
                .Select(x => _analysisInfo.SetSelectionSummoningData(x, false))
                .Select(x => _analysisInfo.SetRecipeSwingDataAndSuffixColumn(x, Entity, false, _suffixAction))
                .Select(x => mapping.Map<IngoingAnalysisRow>(x)).ToList();


            IngoingRows = gridDataCollection.ToCollection();
        }
        

        /// <summary>
        /// Aggregator message for swing constraint changes; it rebuilds the whole grid. "new" hides
        /// any inherited Handle with this signature.
        /// </summary>
        public new void Handle(RecipeSwingHelper.SwingConstraintsChanged constraint)
        {
            UpdateGridData();
        }

        public new void Handle(RecipeSwingHelper.SwingUseConstraintsChanged useConstraint)
        {
            // Aggregator message for a change to whether swing constraints are used, which also
            // flips ShowRangeByBiggestSwing and ShowMinByBiggestSwing. The rebuild refreshes the
            // rows but raises no notification for those two properties.
            UpdateGridData();
        }
    }
}
