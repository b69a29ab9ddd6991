/*
 * Builds and solves a linear program that decides how much of a fixed basis mix and of each
 * feeding-sheet balance material a ration should use, so that selected nutrients meet weighted
 * targets or stay within their minima and maximums. Initialize must be awaited first. It analyses
 * the basis mix and each balance material once, caches their nutrient contents in fields, and
 * clears the ration's limits on the selected nutrients. Each CalculateNextStep call reads whatever
 * targets and limits the ration holds at that moment and turns ratio limits into linear rows. It
 * penalises deviations from targets and from current amounts, solves with lp_solve, and returns
 * the basis amount, new composition values and per-nutrient results. Both methods temporarily turn
 * a sub-recipe concentrate into material constraints and restore them afterwards.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.RationTemplate;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;
using Bestmix.Optimization.Solvers.LpSolve55;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers
{
    /// <summary>
    /// Holds per-ration state filled once by Initialize and reused by every later CalculateNextStep
    /// call on the same instance.
    /// </summary>
    public class FeedingSheetModelStandard
    {
        #region Data

        private SharedFunctionExecutors.IBestmixSharedBusinessServices _services;

        /// <summary>
        /// Set by Initialize and read by CalculateNextStep and its helpers, so Initialize has to
        /// run first.
        /// </summary>
        private Ration _ration;

        /// <summary>
        /// Nutrient ids from the feeding-sheet selection; filterAnalysis and
        /// InitializeNutrientConstraints limit their work to these.
        /// </summary>
        private HashSet<int> _nutrientIds;
        /// <summary>
        /// One entry per selected nutrient and weighting: Value is the objective weight of a target
        /// row, or 0 for a minimum/maximum row.
        /// </summary>
        private List<(int NutrientId, double Value, bool Show)> _nutrientsFeedingSheet;
        private int? _systemNutrientDryMatterId;

        private FormulaCache _formulaCache;

        /// <summary>
        /// Nutrient contents of the basis mix, analysed on its composition rebased to a total of 1.
        /// </summary>
        private Dictionary<int, double> _basisAnalysis;
        /// <summary>
        /// Nutrient contents per balance material, keyed by the same typed id as
        /// MaterialConstraint.MaterialTypedId.
        /// </summary>
        private Dictionary<NorrorelTypedId, Dictionary<int, double>> _balanceAnalysis;

        /// <summary>
        /// Total of the unrebased basis composition values; together with _baseBalance it scales
        /// the amount-deviation rows.
        /// </summary>
        private double _baseBasis;
        private double _baseBalance;

        /// <summary>
        /// Collects (nutrient, is-target, constraint type) over every CalculateNextStep call and is
        /// never cleared, so the duplicate check there also spans earlier steps.
        /// </summary>
        private HashSet<Tuple<int, bool, string>> _nutrientConstraints;

        #endregion

        public FeedingSheetModelStandard(SharedFunctionExecutors.IBestmixSharedBusinessServices services)
        {
            _services = services;
        }
        /// <summary>
        /// Order matters here: unmix, optionally convert the concentrate, analyse the basis, then
        /// the balance materials, clear the nutrient limits, and finally restore the constraints.
        /// </summary>
        public async Task Initialize(Bestmix.Domain.DomainObjects.Formulas.Ration ration, NutrientSelectionFeedingSheetValueCollection nutrientSelectionFeedingSheet)
        {
            #region Set constraints of concentrate

            // if (concentrate has recipe) we must set constraints based on sub-recipe
            _ration = ration;

            // Stay null unless the concentrate branch below fills them; they are handed to
            // RestoreConstraints at the end either way.
            MaterialConstraintCollection originalMaterialConstraints = null;
            CompositionValueCollection originalComposition = null;
            CompositionRemarkValueCollection originalCompositionRemark = null;

            FormulaHelper formulaHelper = new FormulaHelper(_services);

            // Taken before the concentrate conversion, so it reflects the ration as passed in;
            // both analysis methods read from this same list.
            List<CompositionValueWithCustomerSite> unmixedComposition = formulaHelper.UnmixComposition(ration, ration);

            // Only a ration formulated as concentrate without its own concentrate recipe id is
            // converted; the three originals are kept so they can be put back.
            if (ration.FormulateAsConcentrate && ration.ConcentrateRecipeId.HasValue == false)
            {
                (originalMaterialConstraints, originalComposition, originalCompositionRemark) = FormulaHelper.ConvertSubRecipe2Concentrate(ration, true);
            }

            #endregion

            _nutrientIds = new HashSet<int>(nutrientSelectionFeedingSheet.Select(x => x.NutrientId));

            // The greedy prefix leaves only the last character for the group, so the group holds
            // the name's final digit; names not ending in a digit fail to match.
            Regex regEx = new Regex("^.*([0-9]+)$");

            // A weighted entry becomes (nutrient, 100000 / 10^digit, Show): a name ending in 2
            // gives 1000, one ending in 4 gives 10. Ordering by the digit text before grouping
            // lets the first entry per nutrient, which carries the largest weight, win.
            // MinimumMaximum entries are appended with weight 0, and null names are dropped. One
            // nutrient can therefore appear twice, once weighted and once with 0.
            _nutrientsFeedingSheet = nutrientSelectionFeedingSheet
                .Where(x => x.BestmixFeedingSheetNutrientConstraintName != null && x.BestmixFeedingSheetNutrientConstraintName != BestmixFeedingSheetNutrientConstraint.MinimumMaximum.Name)
                .Select(x => new { x.NutrientId, Match = regEx.Match(x.BestmixFeedingSheetNutrientConstraintName), x.Show })
                .Where(x => x.Match.Success)
                .OrderBy(x => x.Match.Groups[1].Value)
                .GroupBy(x => x.NutrientId)
                .Select(x => (x.Key, 100000 / Math.Pow(10, int.Parse(x.First().Match.Groups[1].Value)), x.First().Show))
                .Concat(nutrientSelectionFeedingSheet
                    .Where(x => x.BestmixFeedingSheetNutrientConstraintName == BestmixFeedingSheetNutrientConstraint.MinimumMaximum.Name)
                    .GroupBy(x => x.NutrientId)
                    .Select(x => (x.Key, 0.0, x.First().Show)))
                .ToList();

            _nutrientConstraints = new HashSet<Tuple<int, bool, string>>();

            _systemNutrientDryMatterId = _services.ApplicationSettings.SystemNutrientDryMatterId;
            _formulaCache = ration.FormulaRelatedData.FormulaCache;
            // Both analysis steps overwrite ration.Analysis as a side effect; each reads that
            // value right after its own calculator call.
            await CalculateBasisComposition(ration, unmixedComposition);
            await CalculateBalance(ration, unmixedComposition);
            // Runs after both analyses. From here on the selected nutrients have no target or
            // limits until the caller sets them again before a step.
            InitializeNutrientConstraints(ration);

            #region restore constraints on concentrate as sub-recipe

            FormulaHelper.RestoreConstraints(ration, originalMaterialConstraints, originalComposition, originalCompositionRemark);

            #endregion

            // CalculateNextStep uses this converter to turn absolute total limits into base units,
            // so this await must finish before the first step.
            _unitConverterComposition = await Calculation.UnitConverterFactory.BuildUnitCompositionConverter(_services);
        }

        private Helpers.UnitConverter.UnitConverterComposition _unitConverterComposition;

        private async Task CalculateBasisComposition(Ration ration, List<CompositionValueWithCustomerSite> unmixedComposition)
        {
            // Left-joins material constraints to their formula material infos and drops those
            // marked as balance; a constraint without an info is kept. Each survivor is matched to
            // every unmixed entry with the same main id, type name and concentrate flag, and only
            // non-null, non-zero values remain.
            List<CompositionValueWithCustomerSite> basisComposition = ration.MaterialConstraints
                .GroupJoin(ration.FormulaMaterialInfos, basisMaterialConstraint => basisMaterialConstraint.DomainKey, formulaMaterialInfo => formulaMaterialInfo.DomainKey, (basisMaterialConstraint, leftJoined) => new { basisMaterialConstraint, leftJoined })
                .SelectMany(a => a.leftJoined.DefaultIfEmpty(), (a, formulaMaterialInfo) => new { a, formulaMaterialInfo })
                .Where(a => a.formulaMaterialInfo?.Balance != true)
                .Join(unmixedComposition, a => new { a.a.basisMaterialConstraint.Id, a.a.basisMaterialConstraint.MaterialTypeName, a.a.basisMaterialConstraint.IsConcentrate }, compositionValueWithCustomerSite => new { Id = compositionValueWithCustomerSite.MainId, MaterialTypeName = compositionValueWithCustomerSite.MainMaterialTypeName, compositionValueWithCustomerSite.IsConcentrate }, (a, compositionValueWithCustomerSite) => new { a, compositionValueWithCustomerSite })
                .Where(a => a.compositionValueWithCustomerSite.Value != null && a.compositionValueWithCustomerSite.Value != 0)
                .Select(a => a.compositionValueWithCustomerSite)
                .ToList();
            // Summed before RebaseComposition turns the values into fractions, so it keeps the
            // basis total in the ration's own amounts; a null sum counts as 0.
            _baseBasis = basisComposition.Sum(x => x.Value) ?? 0;

            if (basisComposition.Any())
            {
                // Scales the entries in place, and these are the same objects held in
                // unmixedComposition.
                RebaseComposition(basisComposition);

                var compositionAnalysisCalculator = new CompositionAnalysisCalculator(_services);
                await compositionAnalysisCalculator.CalculateAnalysis(ration, basisComposition, _formulaCache, ration.IngredientOverlays);

                // Reads the calculator's result from ration.Analysis and keeps only values that
                // pass filterAnalysis.
                _basisAnalysis = ration.Analysis
                    .Where(x => filterAnalysis(ration, x))
                    .ToDictionary(x => x.NutrientId, x => x.ValueAbsolute.Value);
            }
            else
            {
                // With no basis entries the dictionary stays empty, and the basis variable gets no
                // nutrient coefficients.
                _basisAnalysis = new Dictionary<int, double>();
            }
        }

        private async Task CalculateBalance(Ration ration, List<CompositionValueWithCustomerSite> unmixedComposition)
        {
            #region Ingredients Analysis

            _balanceAnalysis = new Dictionary<NorrorelTypedId, Dictionary<int, double>>();

            // Balance materials are taken from the feeding-sheet parameter materials and matched
            // to unmixed entries on main id, type name and concentrate flag, just as the basis is.
            IEnumerable<MaterialInfo> materialInfos = ration.FeedingSheetParameterMaterials();
            List<CompositionValueWithCustomerSite> balanceComposition = materialInfos
                .Join(unmixedComposition,
                    formulaMaterialInfo => new { formulaMaterialInfo.Id, formulaMaterialInfo.MaterialTypeName, formulaMaterialInfo.IsConcentrate },
                    compositionValueWithCustomerSite => new { Id = compositionValueWithCustomerSite.MainId, MaterialTypeName = compositionValueWithCustomerSite.MainMaterialTypeName, compositionValueWithCustomerSite.IsConcentrate },
                    (formulaMaterialInfo, compositionValueWithCustomerSite) => compositionValueWithCustomerSite)
                .ToList();
            // Taken before any rebasing, like _baseBasis.
            _baseBalance = balanceComposition.Sum(x => x.Value) ?? 0;

            // Only ingredients go through IngredientAnalysisCalculator; recipe bases are analysed
            // below, and materials of other types get no _balanceAnalysis entry.
            List<CompositionValueWithCustomerSite> ingredients = balanceComposition.Where(x => x.MainMaterialTypeName == BestmixDomainType.Ingredient.Name).ToList();

            IngredientAnalysisCalculator ingredientAnalysisCalculator = new IngredientAnalysisCalculator(_services);

            List<IngredientAnalysisValues> ingredientAnalysisValues = await ingredientAnalysisCalculator.CalculateAnalysisWithPostProcess(ingredients, _formulaCache, false, false, null, null, null, null, ration.IngredientOverlays);

            foreach (IngredientAnalysisValues analysisValues in ingredientAnalysisValues)
            {
                Dictionary<int, double> analysis = analysisValues.Analysis.Where(x => filterAnalysis(ration, x)).ToDictionary(x => x.NutrientId, x => x.ValueAbsolute.Value);
                // Keyed with the ingredient type name so CalculateNextStep can look materials up
                // by MaterialTypedId; a repeated ingredient id would make Add throw.
                _balanceAnalysis.Add(new NorrorelTypedId { Id = analysisValues.IngredientId, DomainTypeName = BestmixDomainType.Ingredient.Name }, analysis);
            }

            #endregion

            #region other compositions (recipe base, etc.)

            // Groups the unmixed parts per recipe base, so that each recipe base gets one analysis
            // of its own composition.
            var other = balanceComposition
                .Where(x => DomainTypeHelper.IsRecipeBase(x.MainMaterialTypeName))
                .GroupBy(x => new { x.MainMaterialTypeName, x.MainId })
                .ToList();

            if (other.Any())
            {
                CompositionAnalysisCalculator compositionAnalysisCalculator = new CompositionAnalysisCalculator(_services);
                foreach (var otherBasisComposition in other)
                {
                    List<CompositionValueWithCustomerSite> tooRemove = otherBasisComposition.Where(x => x.Value != null && x.Value != 0).ToList();

                    // Rebasing to a total of 1 before analysis makes the result a content per unit
                    // of that recipe base.
                    RebaseComposition(tooRemove);

                    await compositionAnalysisCalculator.CalculateAnalysis(ration, tooRemove, _formulaCache, ration.IngredientOverlays);

                    // The analysis just written into ration.Analysis is filtered and stored under
                    // the recipe base's own id and type.
                    _balanceAnalysis.Add(new NorrorelTypedId { Id = otherBasisComposition.Key.MainId, DomainTypeName = otherBasisComposition.Key.MainMaterialTypeName }, ration.Analysis.Where(x => filterAnalysis(ration, x)).ToDictionary(x => x.NutrientId, x => x.ValueAbsolute.Value));
                }
            }

            #endregion
        }

        /// <summary>
        /// Scales Value and ValueOutgoing separately so that each sums to 1: values 30 and 70
        /// become 0.3 and 0.7. A zero total leaves that column unchanged. Every entry needs a
        /// non-null Value and ValueOutgoing, because .Value on a null Nullable throws.
        /// </summary>
        private void RebaseComposition(List<CompositionValueWithCustomerSite> composition)
        {
            double total = composition.Sum(x => x.Value.Value);
            if (total != 0)
                composition.ForEach(x => x.Value = x.Value / total);

            total = composition.Sum(x => x.ValueOutgoing.Value);
            if (total != 0)
                composition.ForEach(x => x.ValueOutgoing = x.ValueOutgoing / total);
        }

        private bool filterAnalysis(Ration ration, AnalysisValue analysisValue)
        {
            // Keeps non-zero values for the dry matter nutrient, the ration's reference nutrient
            // and the selected nutrients; the first two are needed as denominators of OnDM and
            // OnRef ratios.
            return analysisValue.ValueAbsolute != null && analysisValue.ValueAbsolute != 0 && (analysisValue.NutrientId == _systemNutrientDryMatterId || analysisValue.NutrientId == ration.ReferenceNutrientId || _nutrientIds.Contains(analysisValue.NutrientId));
        }

        private void InitializeNutrientConstraints(Ration ration)
        {
            // Clears Target, Minimum, Maximum and both root limits on every ration nutrient
            // constraint whose nutrient is selected; other nutrients keep their limits.
            foreach (var nutrientConstraint in ration.NutrientConstraints.Where(x => _nutrientIds.Contains(x.NutrientId)))
            {
                nutrientConstraint.Target = nutrientConstraint.Minimum = nutrientConstraint.Maximum = nutrientConstraint.RootMinimum = nutrientConstraint.RootMaximum = null;
            }
        }

        /// <summary>
        /// Builds one LP from the ration's current limits, solves it and returns (basis amount,
        /// solved balance composition, per-nutrient results). When the solve is not optimal it
        /// returns 0, an empty composition and an empty list.
        /// </summary>
        public Tuple<double, CompositionValueCollection, List<AnalysisResult>> CalculateNextStep()
        {
            Ration ration = _ration;

            #region Set totals Minimum and Maximum

            // Absolute totals are converted from the user's unit system to base units, and
            // relative totals are percentages: 25 becomes 0.25. A null visual limit stays null and
            // later adds no row.
            double factor;
            if (ration.TotalBalancedConstraintType.IsAbsoluteConstraint() == true)
                factor = _unitConverterComposition.ConvertValueFromUnitSystemToBase(1).Value;
            else
                factor = 1 / 100.0;
            double? balancedMinimum = ration.TotalBalancedVisualMinimum * factor;
            double? balancedMaximum = ration.TotalBalancedVisualMaximum * factor;
            double? balancedRobotMinimum = ration.RobotFeedingVisualTotalMinimum * factor;
            double? balancedRobotMaximum = ration.RobotFeedingVisualTotalMaximum * factor;
            string balancedConstraint = ration.TotalBalancedConstraintType.Name;

            if (ration.TotalNonBalancedConstraintType.IsAbsoluteConstraint() == true)
                factor = _unitConverterComposition.ConvertValueFromUnitSystemToBase(1).Value;
            else
                factor = 1 / 100.0;
            double? nonBalancedMinimum = ration.TotalNonBalancedVisualMinimum * factor;
            double? nonBalancedMaximum = ration.TotalNonBalancedVisualMaximum * factor;
            string nonBalancedConstraint = ration.TotalNonBalancedConstraintType.Name;

            #endregion

            #region concentrate as recipe

            MaterialConstraintCollection originalMaterialConstraints = null;
            CompositionValueCollection originalComposition = null;
            CompositionRemarkValueCollection originalCompositionRemark = null;

            // Repeats the conversion done in Initialize; the originals are restored before
            // returning.
            if (ration.FormulateAsConcentrate && ration.ConcentrateRecipeId.HasValue == false)
            {
                (originalMaterialConstraints, originalComposition, originalCompositionRemark) = FormulaHelper.ConvertSubRecipe2Concentrate(ration, true);
            }

            #endregion

            // The Solver property creates a new lp_solve instance on each access, and this using
            // disposes it when the step ends.
            using (ISolver solver = Solver)
            {
                string solverOptions = _services.ApplicationSettings.SingleblendLinearOptimizationSolverOptions;
                SolverHelper.SetSolverSettings(ref solverOptions, _services.ApplicationSettings, solver);

                solver.CreateModel();

                ISolverMatrix solverMatrix = solver.CreateMatrix();

                #region Create Variables

                int i = 0;
                // Each balance material is matched to its material constraint and composition
                // value by DomainKey, and its analysis is looked up by typed id; a material
                // analysed in CalculateBalance is required, otherwise the indexer throws. A
                // constraint with Use false gets minimum and maximum 0.0, which pins that material
                // to zero. The ++i counter makes variable names unique in list order.
                var balanceMaterials = ration.FeedingSheetParameterMaterials()
                    .Join(ration.MaterialConstraints, materialInfo => materialInfo.DomainKey, materialConstraint => materialConstraint.DomainKey, (materialInfo, materialConstraint) => new { materialInfo, materialConstraint })
                    .Join(ration.Composition, a => a.materialConstraint.DomainKey, compositionValue => compositionValue.DomainKey, (a, compositionValue) => new { a, compositionValue })
                    .Select(a => new { a, anals = _balanceAnalysis[a.a.materialConstraint.MaterialTypedId] })
                    .Select(a => new { a, use = a.a.a.materialConstraint.Use })
                    .Select(a => new
                    {
                        a.a.a.compositionValue,
                        Minimum = a.use ? a.a.a.a.materialInfo.Minimum : 0.0,
                        Maximum = a.use ? a.a.a.a.materialInfo.Maximum : 0.0,
                        ConstraintTypeName = a.a.a.a.materialInfo.ConstraintTypeName,
                        RobotFeeding = a.a.a.a.materialInfo.RobotFeeding,
                        Values = a.a.anals,
                        SolverVariable = new SolverVariable(FixName($"balance|{a.a.a.a.materialConstraint.Id}|{a.a.a.a.materialConstraint.MaterialTypeName}|{a.a.a.a.materialConstraint.IsConcentrate}|{++i}")),
                        CompositionValueFS = new CompositionValue(a.a.a.compositionValue.MaterialTypedId, a.a.a.compositionValue.IsConcentrate)
                    })
                    .ToList();

                i = 0;
                // Left-joins the feeding-sheet entries to the ration's nutrient constraints. A
                // weighted entry with a set Target becomes a target row with its own deviation
                // variable. A weight-0 entry with a minimum or maximum becomes a bound row. Every
                // other combination, including a nutrient without a ration constraint, is dropped.
                var solverVariablesNutrients = _nutrientsFeedingSheet
                    .GroupJoin(ration.NutrientConstraints, nutrientFeedingSheet => nutrientFeedingSheet.NutrientId, nutrientConstraint => nutrientConstraint.NutrientId, (nutrientFeedingSheet, leftJoined) => new { nutrientFeedingSheet, leftJoined })
                    .SelectMany(a => a.leftJoined.DefaultIfEmpty(), (a, nutrientConstraint) => new { a, nutrientConstraint })
                    .Select(a => new { a, nutrientConstraintTarget = a.a.nutrientFeedingSheet.Value != 0 && a.nutrientConstraint?.Target != null ? a.nutrientConstraint : null })
                    .Select(a => new { a, nutrientConstraintConstraint = a.a.a.nutrientFeedingSheet.Value == 0 && (a.a.nutrientConstraint?.Minimum != null || a.a.nutrientConstraint?.Maximum != null) ? a.a.nutrientConstraint : null })
                    .Where(a => a.a.nutrientConstraintTarget != null || a.nutrientConstraintConstraint != null)
                    .Select(a => new { a, solverVariableTarget = a.a.nutrientConstraintTarget != null ? new SolverVariable(FixName($"nutr|{a.a.a.a.nutrientFeedingSheet.NutrientId}|{++i}")) : null })
                    .Select(a => new
                    {
                        a.a.a.a.a.nutrientFeedingSheet.NutrientId,
                        ObjectiveValue = a.a.a.a.a.nutrientFeedingSheet.Value,
                        ConstraintTypeName = a.a.a.nutrientConstraintTarget?.ConstraintTypeName ?? a.a.nutrientConstraintConstraint?.ConstraintTypeName,
                        Target = a.a.a.nutrientConstraintTarget?.Target,
                        Minimum = a.a.nutrientConstraintConstraint?.Minimum,
                        Maximum = a.a.nutrientConstraintConstraint?.Maximum,
                        SolverVariableTarget = a.solverVariableTarget,
                        IsTarget = a.solverVariableTarget != null,
                        a.a.a.a.a.nutrientFeedingSheet.Show
                    })
                    .ToList();

                #region add global restrictions

                // Only shown rows are recorded. If one nutrient is modelled as a target, or as a
                // bound, with two constraint types (also across earlier steps), the step throws.
                _nutrientConstraints.AddRange(solverVariablesNutrients
                    .Where(x => x.Show)
                    .Select(x => new Tuple<int, bool, string>(x.NutrientId, x.SolverVariableTarget != null, x.ConstraintTypeName)));

                if (_nutrientConstraints.GroupBy(x => new { x.Item1, x.Item2 }).Any(x => x.Count() > 1))
                {
                    throw new NorrorelException(NorrorelExceptionCode.Scripting, BestmixToken.ErrMsg_FeedingSheetMultipleTypesSameNutrient.Name);
                }

                #endregion

                // Target-deviation variables join the balance variables; bound rows need no
                // variable of their own.
                solverMatrix.AddVariables(balanceMaterials.Select(x => x.SolverVariable).Union(solverVariablesNutrients.Where(x => x.SolverVariableTarget != null).Select(x => x.SolverVariableTarget)));

                SolverVariable basisVariable = new SolverVariable("basis");
                solverMatrix.AddVariable(basisVariable);

                #endregion

                // Built up through SolverTerm.Add by ref, starting from null; weighted target
                // deviations and amount deviations both end up in it.
                SolverTerm objectiveTerms = null;

                #region Create Constraints

                i = 0;
                // Each nutrient gets a _max and _min row pair for a target, or a row for each set
                // bound. Multiplier +1 writes a row as "≤ rhs", and -1 negates both sides to
                // express "≥ rhs".
                solverVariablesNutrients.ForEach(solverVariablesNutrient =>
                {
                    if (solverVariablesNutrient.SolverVariableTarget != null)
                        SolverTerm.Add(ref objectiveTerms, new SolverTerm(solverVariablesNutrient.ObjectiveValue, solverVariablesNutrient.SolverVariableTarget));

                    bool onProduct = solverVariablesNutrient.ConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name;
                    bool onDryMatter = solverVariablesNutrient.ConstraintTypeName == BestmixFormulaNutrientValueType.OnDM.Name;
                    bool onReference = solverVariablesNutrient.ConstraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name;

                    List<(string Name, double rhs, double Multiplier)> constraints = new List<(string Name, double rhs, double Multiplier)>();
                    if (solverVariablesNutrient.SolverVariableTarget != null)
                    {
                        double value = solverVariablesNutrient.Target.GetValueOrDefault();
                        // An OnRef target is divided by the ration's reference value so it can be
                        // compared with a ratio against the reference nutrient content.
                        if (onReference == true && _ration.HasValidReferenceNutrientAndValue == true)
                        {
                            value = value / _ration.ReferenceNutrientValue.Value;
                        }
                        constraints.Add(new ValueTuple<string, double, double>("_max", value, +1));
                        constraints.Add(new ValueTuple<string, double, double>("_min", value, -1));
                    }
                    else
                    {
                        if (solverVariablesNutrient.Maximum != null)
                        {
                            double? value = solverVariablesNutrient.Maximum;
                            if (onReference == true && _ration.HasValidReferenceNutrientAndValue == true) { value = value / _ration.ReferenceNutrientValue.Value; }
                            constraints.Add(new ValueTuple<string, double, double>("_max", value.Value, +1));
                        }
                        if (solverVariablesNutrient.Minimum != null)
                        {
                            double? value = solverVariablesNutrient.Minimum;
                            if (onReference == true && _ration.HasValidReferenceNutrientAndValue == true) { value = value / _ration.ReferenceNutrientValue.Value; }
                            constraints.Add(new ValueTuple<string, double, double>("_min", value.Value, -1));
                        }
                    }

                    // The counter is shared by all rows of one nutrient, so its _max and _min row
                    // names differ only by suffix.
                    i++;
                    foreach (var constraint in constraints)
                    {
                        double rhs = constraint.rhs;

                        SolverTerm terms = null;
                        // The basis variable is added last, with the per-unit contents of the
                        // basis mix.
                        var anals = balanceMaterials.Select(x => new { x.Values, x.SolverVariable }).ToList();
                        anals.Add(new { Values = _basisAnalysis, SolverVariable = basisVariable });

                        anals.ForEach(x =>
                        {
                            // Ratio limits are made linear: sum(a·x)/sum(x) ≤ r becomes sum((a −
                            // r)·x) ≤ 0. For OnProduct with r = 12 and contents 10 and 15, the
                            // coefficients are −2 and 3. OnDM subtracts r times the dry matter
                            // content and OnRef subtracts r times the reference content.
                            // Coefficients below 1e-6 are left out.
                            double numerator = x.Values.GetValueForKey(solverVariablesNutrient.NutrientId);
                            if (onProduct == true) { numerator -= rhs; }
                            if (onDryMatter == true && _systemNutrientDryMatterId != null) { numerator -= rhs * x.Values.GetValueForKey(_systemNutrientDryMatterId.Value); }
                            if (onReference == true && _ration.HasValidReferenceNutrientAndValue == true) { numerator -= rhs * x.Values.GetValueForKey(_ration.ReferenceNutrientId.Value); }
                            if (Math.Abs(numerator) > 0.000001) { SolverTerm.Add(ref terms, new SolverTerm(constraint.Multiplier * numerator, x.SolverVariable)); }
                        });

                        string solverVariableName = FixName($"nutr|{solverVariablesNutrient.NutrientId}|{i}");

                        // Ratio rows were linearised above, so their right-hand side is 0. Other
                        // rows stay absolute: sum(a·x) compared with the limit.
                        if (onProduct == true || (onDryMatter == true && _systemNutrientDryMatterId != null) || (onReference == true && _ration.HasValidReferenceNutrientAndValue == true))
                        {
                            rhs = 0;
                        }

                        // A target's deviation variable is scaled by |rhs|, so it measures the
                        // deviation relative to the target. A ratio row has rhs 0 and falls back
                        // to 1.
                        double targetFactor = Math.Abs(rhs);
                        if (targetFactor < 0.000001)
                        {
                            targetFactor = 1;
                        }

                        // With the deviation term the max row reads sum ≤ rhs + f·d and the min
                        // row sum + f·d ≥ rhs, so d covers a miss in either direction.
                        if (solverVariablesNutrient.SolverVariableTarget != null)
                            SolverTerm.Add(ref terms, new SolverTerm(-targetFactor, solverVariablesNutrient.SolverVariableTarget));

                        solverMatrix.AddConstraint($"{solverVariableName}{constraint.Name}", terms <= constraint.Multiplier * rhs);
                    }
                });

                // Item1 is the material id and Item5 the current absolute amount. The basis is
                // appended with id 0, and later filters tell it apart by that 0.
                var variables = balanceMaterials
                    .Select(x => (x.compositionValue.Id, x.compositionValue.MaterialTypeName, x.compositionValue.IsConcentrate, x.RobotFeeding, x.compositionValue.AmountAbsolute, x.SolverVariable, x.Values))
                    .ToList();
                variables.Add((0, "", false, false, _baseBasis, basisVariable, _basisAnalysis));

                // Falls back to 1 when both totals are 0, so the deviation rows still have a
                // usable coefficient.
                double baseTotal = _baseBasis + _baseBalance;
                if (baseTotal == 0) { baseTotal = 1; }

                i = 0;
                // For every variable, x − T·d ≤ current and x + T·d ≥ current give |x − current| ≤
                // T·d, and d is charged 0.1 in the objective. With T = 20, current 5 and x = 7, d
                // ≥ 0.1, which adds 0.01. This keeps the solution near the present amounts.
                variables.ForEach(x =>
                {
                    string name = FixName($"ing|{x.Item1}|{x.Item2}|{x.Item3}|{++i}|diff");
                    SolverVariable basisOffsettingVariable = new SolverVariable(name);
                    solverMatrix.AddVariable(basisOffsettingVariable);
                    SolverTerm.Add(ref objectiveTerms, new SolverTerm(.1, basisOffsettingVariable));

                    var terms = new SolverTerm(1, x.Item6);
                    var rhs = new SolverTerm(baseTotal, basisOffsettingVariable);
                    double value = x.Item5.GetValueOrDefault();
                    solverMatrix.AddConstraint($"{name}_max", terms - rhs <= value);
                    solverMatrix.AddConstraint($"{name}_min", terms + rhs >= value);
                });

                balanceMaterials.ForEach(x =>
                {
                    // Per-material limits use only that material in the numerator and every
                    // variable, basis included, in the denominator of share-type constraints. The
                    // minimum uses multiplier −1.
                    AddRestriction(variables.Where(z => z.Item6 == x.SolverVariable), variables, solverMatrix, (true, null, $"BalancedMinimum{x.compositionValue.Id}", x.Minimum, x.ConstraintTypeName, -1));
                    AddRestriction(variables.Where(z => z.Item6 == x.SolverVariable), variables, solverMatrix, (true, null, $"BalancedMaximum{x.compositionValue.Id}", x.Maximum, x.ConstraintTypeName, 1));
                });

                List<(bool IsBasic, bool? RobotFeeding, string ConstraintNutrientCompositionName, double? Max, string ConstraintTypeName, double Multiplier)> otherConstraints = new List<(bool, bool?, string, double?, string, double)>();

                // Rows with IsBasic true apply to balance materials, and IsBasic false applies to
                // the basis. The robot rows further require RobotFeeding true.
                otherConstraints.Add(new ValueTuple<bool, bool?, string, double?, string, double>(true, null, "TotalBalancedMinimum", balancedMinimum, balancedConstraint, -1));
                otherConstraints.Add(new ValueTuple<bool, bool?, string, double?, string, double>(true, null, "TotalBalancedMaximum", balancedMaximum, balancedConstraint, +1));
                otherConstraints.Add(new ValueTuple<bool, bool?, string, double?, string, double>(true, true, "TotalBalancedRobotMinimum", balancedRobotMinimum, balancedConstraint, -1));
                otherConstraints.Add(new ValueTuple<bool, bool?, string, double?, string, double>(true, true, "TotalBalancedRobotMaximum", balancedRobotMaximum, balancedConstraint, +1));
                otherConstraints.Add(new ValueTuple<bool, bool?, string, double?, string, double>(false, null, "TotalNonBalancedMinimum", nonBalancedMinimum, nonBalancedConstraint, -1));
                otherConstraints.Add(new ValueTuple<bool, bool?, string, double?, string, double>(false, null, "TotalNonBalancedMaximum", nonBalancedMaximum, nonBalancedConstraint, +1));

                // ^ binds tighter than &&, so a variable is chosen when (id is 0) differs from
                // IsBasic and the robot condition holds.
                otherConstraints.ForEach(y =>
                        AddRestriction(variables.Where(z => (z.Item1 == 0) ^ y.IsBasic && (y.RobotFeeding == null || z.Item4 == y.RobotFeeding)), variables, solverMatrix, y));

                #endregion

                solver.CommitMatrix(solverMatrix);

                solver.SetObjective("obj", ObjectiveKind.Minimize, objectiveTerms);

                // Sensitivity analysis is switched off, since only the variable values are read.
                SolverSolution solverSolution = solver.Solve(new SolverOptions { GetSensitivity = false, TimeLimit = 10000 });

                solver.Loglp();

                double basisAmount = 0;
                CompositionValueCollection composition = new CompositionValueCollection();
                var analysis = new List<AnalysisResult>();
                // Results are written into new CompositionValue objects, so the ration's own
                // composition values are not changed.
                if (solverSolution.Status == SolverStatus.Optimal)
                {
                    #region Update Amounts

                    basisAmount = solverSolution.VariableValue(basisVariable);

                    balanceMaterials.ForEach(x =>
                    {
                        x.CompositionValueFS.AmountAbsolute = solverSolution.VariableValue(x.SolverVariable);
                        x.CompositionValueFS.Sequence = x.compositionValue.Sequence;
                        composition.Add(x.CompositionValueFS);
                    });

                    solverVariablesNutrients.Where(x => x.Show).ForEach(solverVariablesNutrient =>
                    {
                        bool onProduct = solverVariablesNutrient.ConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name;
                        bool onDryMatter = solverVariablesNutrient.ConstraintTypeName == BestmixFormulaNutrientValueType.OnDM.Name;
                        bool onReference = solverVariablesNutrient.ConstraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name;

                        // Rows with the same nutrient and target flag share one result, for
                        // example when the ration holds several constraints for that nutrient.
                        var analysisResult = analysis.FirstOrDefault(x => x.NutrientId == solverVariablesNutrient.NutrientId && x.IsTarget == solverVariablesNutrient.IsTarget);
                        if (analysisResult == null)
                        {
                            analysisResult = new AnalysisResult
                            {
                                NutrientId = solverVariablesNutrient.NutrientId,
                                IsTarget = solverVariablesNutrient.IsTarget,
                                OnProduct = onProduct,
                                OnDryMatter = onDryMatter,
                                OnReference = onReference
                            };
                            analysis.Add(analysisResult);
                        }

                        if (solverVariablesNutrient.SolverVariableTarget != null)
                        {
                            analysisResult.Target = solverVariablesNutrient.Target;
                        }
                        else
                        {
                            analysisResult.Minimum = solverVariablesNutrient.Minimum;
                            analysisResult.Maximum = solverVariablesNutrient.Maximum;
                        }
                        // The achieved value is recomputed from the solved amounts, using the same
                        // ratio type as the row.
                        analysisResult.Value = CalculateAnalysisValue(solverVariablesNutrient.NutrientId, onProduct, onDryMatter, onReference, basisAmount, balanceMaterials.Select(x => new ValueTuple<NorrorelTypedId, double>(x.compositionValue.MaterialTypedId, x.CompositionValueFS.AmountAbsolute.GetValueOrDefault())), _ration);
                    });

                    #endregion
                }

                #region restore right constraints on concentrate as recipe

                // Runs on both optimal and non-optimal outcomes, before the result is returned.
                FormulaHelper.RestoreConstraints(ration, originalMaterialConstraints, originalComposition, originalCompositionRemark);

                #endregion

                return new Tuple<double, CompositionValueCollection, List<AnalysisResult>>(basisAmount, composition, analysis);
            }
        }

        /// <summary>
        /// Adds one row for a material or total limit, and only when its bound is set. Numerator
        /// terms carry the multiplier. Share-type limits also subtract bound times every
        /// denominator variable and then compare with 0. An Amount maximum of 0.3 on x1 gives x1 −
        /// 0.3·(x1 + x2 + basis) ≤ 0.
        /// </summary>
        private void AddRestriction(IEnumerable<(int, string, bool, bool, double?, SolverVariable, Dictionary<int, double>)> numeratorVariables, IEnumerable<(int, string, bool, bool, double?, SolverVariable, Dictionary<int, double>)> denominatorVariables, ISolverMatrix solverMatrix, (bool isBasic, bool? RobotFeeding, string ConstraintNutrientCompositionName, double? Maximum, string ConstraintTypeName, double Multiplier) restriction)
        {
            if (restriction.Maximum != null)
            {
                SolverTerm terms = null;
                double? restrictionRHS = restriction.Multiplier * restriction.Maximum;

                AddNumeratorTerms(restriction.ConstraintTypeName, numeratorVariables, restriction.Multiplier, ref terms);
                AddDenominatorTerms(restriction.ConstraintTypeName, denominatorVariables, ref restrictionRHS, ref terms);

                solverMatrix.AddConstraint(restriction.ConstraintNutrientCompositionName, terms <= restrictionRHS);
            }
        }

        /// <summary>
        /// Absolute and Amount types weigh each variable by 1. DM types weigh it by its dry matter
        /// content, and Ref types by its reference nutrient content; the weight is 0 when no dry
        /// matter id is set or the reference is invalid.
        /// </summary>
        private void AddNumeratorTerms(string constraintTypeName, IEnumerable<(int, string, bool, bool, double?, SolverVariable, Dictionary<int, double>)> variables, double factor, ref SolverTerm terms)
        {
            foreach (var variable in variables)
            {
                double numeratorFactor = factor;
                switch (constraintTypeName)
                {
                    case nameof(BestmixFormulaMaterialConstraintType.AbsoluteDM):
                    case nameof(BestmixFormulaMaterialConstraintType.AmountDM):
                        numeratorFactor *= _systemNutrientDryMatterId == null ? 0 : variable.Item7.GetValueForKey(_systemNutrientDryMatterId.Value);
                        break;
                    case nameof(BestmixFormulaMaterialConstraintType.AbsoluteRef):
                    case nameof(BestmixFormulaMaterialConstraintType.AmountRef):
                        numeratorFactor *= _ration.HasInvalidReferenceNutrientAndValue ? 0 : variable.Item7.GetValueForKey(_ration.ReferenceNutrientId.Value);
                        break;
                }
                SolverTerm.Add(ref terms, new SolverTerm(numeratorFactor, variable.Item6));
            }
        }

        /// <summary>
        /// Applies only to share types (Amount, AmountDM, AmountRef). restriction already holds
        /// multiplier × bound, so the subtracted terms carry the row's sign, and resetting it to 0
        /// makes the row homogeneous.
        /// </summary>
        private void AddDenominatorTerms(string constraintTypeName, IEnumerable<(int, string, bool, bool, double?, SolverVariable, Dictionary<int, double>)> variables, ref double? restriction, ref SolverTerm terms)
        {
            if (constraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name
                || constraintTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name
                || constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name)
            {
                foreach (var variable in variables)
                {
                    double denumeratorFactor = restriction.Value;
                    switch (constraintTypeName)
                    {
                        case nameof(BestmixFormulaMaterialConstraintType.AmountDM):
                            denumeratorFactor *= _systemNutrientDryMatterId == null ? 0 : variable.Item7.GetValueForKey(_systemNutrientDryMatterId.Value);
                            break;
                        case nameof(BestmixFormulaMaterialConstraintType.AmountRef):
                            denumeratorFactor *= _ration.HasInvalidReferenceNutrientAndValue ? 0 : variable.Item7.GetValueForKey(_ration.ReferenceNutrientId.Value);
                            break;
                    }
                    SolverTerm.Add(ref terms, new SolverTerm(-denumeratorFactor, variable.Item6));
                }
                restriction = 0;
            }
        }

        /// <summary>
        /// Recomputes a nutrient's achieved value from a solution. It sums content × amount over
        /// the basis and every non-zero balance material, then divides by the total amount
        /// (OnProduct) or by the dry matter sum (OnDM), or scales by reference value over reference
        /// sum (OnRef). With basis 10 at content 5 and one material 2 at content 20, OnProduct
        /// gives (50 + 40) / 12 = 7.5.
        /// </summary>
        public double CalculateAnalysisValue(int nutrientId, bool onProduct, bool onDryMatter, bool onReference, double basisAmount, IEnumerable<ValueTuple<NorrorelTypedId, double>> balanceMaterials, Ration ration)
        {
            double value = _basisAnalysis.GetValueForKey(nutrientId);
            // Starts from the basis amount and grows only for OnProduct, the only case that
            // divides by it.
            double amount = basisAmount;
            double DMValue = 0;
            if (onDryMatter == true && _systemNutrientDryMatterId != null) { DMValue = _basisAnalysis.GetValueForKey(_systemNutrientDryMatterId.Value); }
            double RefValue = 0;
            if (onReference == true && ration.HasValidReferenceNutrientAndValue == true) { RefValue = _basisAnalysis.GetValueForKey(ration.ReferenceNutrientId.Value); }
            if (value != 0) { value *= basisAmount; }
            if (DMValue != 0) { DMValue *= basisAmount; }
            if (RefValue != 0) { RefValue *= basisAmount; }

            balanceMaterials.ForEach(x =>
            {
                double? amnt = x.Item2;
                // Zero amounts are skipped, so only materials with a non-zero amount need an entry
                // in _balanceAnalysis.
                if (amnt != 0)
                {
                    var anals = _balanceAnalysis[x.Item1];
                    value += amnt.Value * anals.GetValueForKey(nutrientId);
                    if (onProduct == true) { amount += amnt.Value; }
                    if (onDryMatter == true && _systemNutrientDryMatterId != null) { DMValue += amnt.Value * anals.GetValueForKey(_systemNutrientDryMatterId.Value); }
                    if (onReference == true && ration.HasValidReferenceNutrientAndValue == true) { RefValue += amnt.Value * anals.GetValueForKey(ration.ReferenceNutrientId.Value); }
                }
            });

            // A zero total is returned as is, without dividing.
            if (value != 0)
            {
                if (onProduct == true) { value /= amount; }
                if (onDryMatter == true && _systemNutrientDryMatterId != null) { value /= DMValue; }
                if (onReference == true && ration.HasValidReferenceNutrientAndValue == true) { value *= ration.ReferenceNutrientValue.Value / RefValue; }
            }
            return value;
        }

        /// <summary>
        /// Replaces the '|' separators used when building names with '_': "nutr|12|3" becomes
        /// "nutr_12_3".
        /// </summary>
        private string FixName(string name) { return name.Replace('|', '_'); }

        private static ISolver Solver { get { return new Solver_lpsolve55(); } }

        /// <summary>
        /// One result row per nutrient and target flag; Target is set for target rows, and Minimum
        /// and Maximum for bound rows.
        /// </summary>
        public class AnalysisResult
        {
            public int NutrientId { get; set; }

            public bool IsTarget { get; set; }

            public double? Target { get; set; }
            public double? Minimum { get; set; }
            public double? Maximum { get; set; }

            /// <summary>
            /// Achieved value from CalculateAnalysisValue, expressed by the same ratio type as the
            /// flags below.
            /// </summary>
            public double Value { get; set; }

            public bool OnProduct { get; set; }
            public bool OnDryMatter { get; set; }
            public bool OnReference { get; set; }
        }
    }
}
