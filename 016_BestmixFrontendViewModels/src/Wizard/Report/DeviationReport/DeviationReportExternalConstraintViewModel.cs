/*
 * Base for the deviation-report tabs that list one type of external material constraint, comparing
 * a source formula with a target formula. The constructor gathers shared configuration, display
 * decimals, composition unit and display type, which subclasses read when they build their grid.
 * BuildExternalConstraintRows first recalculates constraint values on both formulas, then makes
 * one colored row per source constraint of the requested type, paired with the target constraint
 * that has the same Id. InitializeGrid runs base initialization, then RebuildGrid, then
 * RepopulateRowsForGrid, and each activation calls the repopulate step again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas.Deviation;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.Report.DeviationReport;
public abstract class DeviationReportExternalConstraintViewModel : DeviationReportTabViewModelBase
{
    /// <summary>
    /// Created once in the constructor from ClientContext; it provides the unit system and
    /// composition display type.
    /// </summary>
    protected readonly WorkingDataSet _wds;

    #region Fields & Properties
    private Formula _sourceFormula;
    public Formula SourceFormula
    {
        get => _sourceFormula;
        private set
        {
            if (Equals(_sourceFormula, value))
            {
                return;
            }
            _sourceFormula = value;
            OnPropertyChanged(nameof(SourceFormula));
        }
    }

    private Formula _targetFormula;
    public Formula TargetFormula
    {
        get => _targetFormula;
        private set
        {
            if (Equals(_targetFormula, value))
            {
                return;
            }
            _targetFormula = value;
            OnPropertyChanged(nameof(TargetFormula));
        }
    }

    private FormulaTranslatedEnumHelper _formulaTranslatedEnumHelper;
    public FormulaTranslatedEnumHelper FormulaTranslatedEnumHelper
    {
        get => _formulaTranslatedEnumHelper;
        private set
        {
            if (Equals(_formulaTranslatedEnumHelper, value))
            {
                return;
            }
            _formulaTranslatedEnumHelper = value;
            OnPropertyChanged(nameof(FormulaTranslatedEnumHelper));
        }
    }

    private int _compositionDecimals;
    public int CompositionDecimals
    {
        get => _compositionDecimals;
        private set
        {
            if (_compositionDecimals == value)
            {
                return;
            }
            _compositionDecimals = value;
            OnPropertyChanged(nameof(CompositionDecimals));
        }
    }

    private ISharedConfiguration _sharedState;
    public ISharedConfiguration SharedState
    {
        get => _sharedState;
        private set
        {
            if (Equals(_sharedState, value))
            {
                return;
            }
            _sharedState = value;
            OnPropertyChanged(nameof(SharedState));
        }
    }

    private string _compositionDisplayTypeName;
    public string CompositionDisplayTypeName
    {
        get => _compositionDisplayTypeName;
        private set
        {
            if (string.Equals(_compositionDisplayTypeName, value))
            {
                return;
            }
            _compositionDisplayTypeName = value;
            OnPropertyChanged(nameof(CompositionDisplayTypeName));
        }
    }

    /// <summary>
    /// Starts as the All option; unlike the other properties here, it can be set from outside.
    /// </summary>
    private string _materialViewName = BestmixDeviationReportFilter.All.Name;
    public string MaterialViewName
    {
        get => _materialViewName;
        set
        {
            if (string.Equals(_materialViewName, value))
            {
                return;
            }
            _materialViewName = value;
            OnPropertyChanged(nameof(MaterialViewName));
        }
    }
    #endregion  Fields & Properties

    /// <summary>
    /// SourceFormula must be set before the FormulaTranslatedEnumHelper is built, because the
    /// helper is built from that property.
    /// </summary>
    protected DeviationReportExternalConstraintViewModel(ISharedConfiguration sharedstate, Formula sourceFormula, Formula targetFormula)
    {
        SharedState = sharedstate;
        // Falls back to 4 decimals when there is no stored value for the key.
        CompositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
        _wds = new WorkingDataSet(ClientContext);
        SourceFormula = sourceFormula;
        TargetFormula = targetFormula;
        // An empty string is used when the unit system or its composition unit is missing.
        var compositionUnit = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        FormulaTranslatedEnumHelper = new FormulaTranslatedEnumHelper(SourceFormula, compositionUnit);
        CompositionDisplayTypeName = _wds.CompositionDisplayTypeName;
    }

    /// <summary>
    /// Rows come only from source constraints, so a constraint that exists only on the target gets
    /// no row. If the source has no constraints of the type, the collection is empty.
    /// </summary>
    protected async Task<DeviationRecipeExternalConstraintRowCollection> BuildExternalConstraintRows(Formula sourceFormula, Formula targetFormula, BestmixExternalMaterialConstraintType constraintType, FormulaTranslatedEnumHelper formulaTranslatedEnumHelper, bool isMinMaxVisible = false, bool isLowerUpperVisible = false, bool isSwingMinMaxVisible = false)
    {
        var externalConstraintRows = new DeviationRecipeExternalConstraintRowCollection();

        var sharedbus = new BestmixSharedBusinessServices(SharedBusinessServices);
        var compareRecipe = new CompareRecipeHelper(sharedbus);
        var formulaCalculateExternalConstraintValuesHelper = new FormulaCalculateExternalConstraintValuesHelper(sharedbus);
        // Ratio and Sum get their own tokens; every other type, such as Comb, uses the general
        // Token.
        var translatedEnumKey = constraintType.Name == BestmixExternalMaterialConstraintType.Ratio.Name ? formulaTranslatedEnumHelper.RatioConstraintToken :
            constraintType.Name == BestmixExternalMaterialConstraintType.Sum.Name ? formulaTranslatedEnumHelper.SumConstraintToken :
            formulaTranslatedEnumHelper.Token;

        // Each formula is calculated against itself before its constraints are read, so the rows
        // use current values.
        await formulaCalculateExternalConstraintValuesHelper.Calculate(sourceFormula, sourceFormula);
        await formulaCalculateExternalConstraintValuesHelper.Calculate(targetFormula, targetFormula);

        // Keeps only constraints whose external constraint has the requested subtype.
        var sourceExternalConstraintCollection = sourceFormula.ExternalMaterialConstraints.Where(x => x.ExternalConstraint.DomainSubType == constraintType);
        var targetExternalConstraintCollection = targetFormula.ExternalMaterialConstraints.Where(x => x.ExternalConstraint.DomainSubType == constraintType);

        var allSwingExternalConstraints = new List<SwingExternalMaterialConstraint>();
        // Swing limits are fetched only for Sum constraints on a target that is a Recipe;
        // otherwise the list stays empty and no swing match is found.
        if (constraintType == BestmixExternalMaterialConstraintType.Sum && targetFormula is Recipe targetFormulaIsRecipe)
        {
            allSwingExternalConstraints = await compareRecipe.ExtractSwingExternalConstraints(targetFormulaIsRecipe);
        }

        foreach (var sourceExtMaterialConstraint in sourceExternalConstraintCollection)
        {
            var externalConstraint = sourceExtMaterialConstraint.ExternalConstraint;
            // Matched by Id; null when the target has no such constraint, and the row is still
            // built.
            var targetExtMaterialConstraint = targetExternalConstraintCollection.FirstOrDefault(x => x.Id == sourceExtMaterialConstraint.Id);

            if (constraintType == BestmixExternalMaterialConstraintType.Sum && targetExtMaterialConstraint != null)
            {
                // Copies swing limits onto the target constraint, matched by external constraint
                // Id; both become null when there is no swing entry.
                targetExtMaterialConstraint.VisualSwingMinimum = allSwingExternalConstraints.FirstOrDefault(x => x.ExternalConstraintId == targetExtMaterialConstraint.ExternalConstraint.Id)?.Minimum;
                targetExtMaterialConstraint.VisualSwingMaximum = allSwingExternalConstraints.FirstOrDefault(x => x.ExternalConstraintId == targetExtMaterialConstraint.ExternalConstraint.Id)?.Maximum;
            }

            var externalConstraintRow = new DeviationRecipeExternalConstraintRow(
                externalConstraint,
                sourceExtMaterialConstraint,
                targetExtMaterialConstraint,
                constraintType,
                translatedEnumKey
                );
            // Each visibility flag goes with the deviation it gates, so only deviations in visible
            // columns should affect the row color.
            SetRowColors(externalConstraintRow,
                         isMinMaxVisible, externalConstraintRow.AbsoluteDeviationMinMax,
                         isLowerUpperVisible, externalConstraintRow.AbsoluteDeviationLowerUpper,
                         isSwingMinMaxVisible, externalConstraintRow.AbsoluteDeviationSwing
            );
            externalConstraintRows.Add(externalConstraintRow);
        }
        return externalConstraintRows;
    }

    /// <summary>
    /// Rows are rebuilt on every activation, but the grid context is not rebuilt.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
        await RepopulateRowsForGrid();
    }

    /// <summary>
    /// Base initialization runs before the grid context is built, and the context is built before
    /// rows are fetched, because the subclass row fetch relies on flags set while building the
    /// context.
    /// </summary>
    public async Task InitializeGrid()
    {
        await base.OnInitialized();
        RebuildGrid();
        await RepopulateRowsForGrid();
    }
}
