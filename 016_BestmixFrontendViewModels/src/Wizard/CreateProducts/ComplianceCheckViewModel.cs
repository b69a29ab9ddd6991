/*
 * Shows the products that failed compliance checks and stops the wizard from moving forward while
 * any error-level failure remains. Initialization builds the grid definition once and sets a flag
 * on the shared wizard state. Each activation then rebuilds the rows from that shared state's
 * compliance records, giving one row per non-compliant clause or setting. The grid reads the
 * current rows through a delegate, so assigning a new collection is enough to refresh it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Dtos.PostProcessing;
using Bestmix.Frontend.ViewModels.Wizard.CreateLabels;
using Bestmix.Domain.TranslateTokens;


namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public class ComplianceCheckViewModel : WizardExPageViewModelBase
{
    /// <summary>
    /// Fixed at Forward by the constructor; EvaluatePage rejects any other direction.
    /// </summary>
    private readonly WizardExPageDirection _pageDirection;
    /// <summary>
    /// Supplies the compliance records and holds the initialized flag that OnActivated and
    /// EvaluatePage check.
    /// </summary>
    private readonly ICommonCreateProductOrLabels _sharedState;

    public NorrorelGridContext<PostProcessingComplianceRow> ComplianceGridContext
    {
        get => field;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelObservableCollection<PostProcessingComplianceRow> ComplianceRows
    {
        get => field;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ComplianceCheck;


    public ComplianceCheckViewModel(ICommonCreateProductOrLabels sharedState)
    {
        Header = BestmixToken.UiLabel_ComplianceCheck;
        _sharedState = sharedState;
        _pageDirection = WizardExPageDirection.Forward;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        ComplianceGridContext = CreateComplianceGridContext();
        _sharedState.ComplianceIsInitialized = true;
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        if (_sharedState.ComplianceIsInitialized)
        {
            // Setting null first leaves the grid empty while the new rows are built across the
            // await. EvaluatePage counts a null collection as having no errors.
            ComplianceRows = null;
            ComplianceRows = await CreateComplianceRows();
            // The old selection belongs to the discarded collection, so it is cleared.
            ComplianceGridContext.SelectedItem = null;
        }
    }


    private NorrorelGridContext<PostProcessingComplianceRow> CreateComplianceGridContext()
    {
        var gridContext = new NorrorelGridContext<PostProcessingComplianceRow>();

        gridContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Result, x => x.ComplianceLevel, x => x.Image);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.ProductDescription);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ProductExtendedDescription).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);
        gridContext.AddFieldLabel(BestmixToken.Field_ComplianceFramework, x => x.ComplianceDescription);
        gridContext.AddFieldLabel(BestmixToken.UiLabel_ComplianceCheck, x => x.ComplianceCheck);

        gridContext.EnableCustomRowColoring = true;
        // The delegate reads the property each time it is called, so the grid always sees the
        // latest assigned collection.
        gridContext.DynamicItems = () => ComplianceRows;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.CP_ComplianceCheckStep_ComplianceGrid);
        gridContext.ShowAutoFilterRow = true;

        return gridContext;
    }

    private async Task<NorrorelObservableCollection<PostProcessingComplianceRow>> CreateComplianceRows()
    {
        var rows = new NorrorelObservableCollection<PostProcessingComplianceRow>();

        var unitNutrientConverter = await UnitConverterFactory.BuildUnitNutrientConverter(new BestmixSharedBusinessServices(SharedBusinessServices));

        foreach (var record in _sharedState.ProductComplianceRecords)
        {
            // Only error-level records get a colour; a null colour leaves the row at its default.
            var rowColor = record.ComplianceLevelName == BestmixComplianceLevel.Error.Name ? BestmixColor.LightRed : null;

            // A record with two failing clauses and one failing setting yields three rows, all
            // sharing its product, level, framework and colour.
            foreach (var clause in record.NonCompliantClauses)
            {
                var filterClause = clause.DeserializeClause();
                // A blocked framework shows the blocked token in place of the formatted clause
                // value, and the clause value is then not computed.
                var clauseValue = record.ComplianceFrameworkIsBlocked ? NorrorelTranslateToken.Security_Blocked : await CompliancyHelper.ToFormattedValue(filterClause, SharedBusinessServices, unitNutrientConverter);
                var row = new PostProcessingComplianceRow(record.Product, record.ComplianceLevelName, record.ComplianceFrameworkDescription, clauseValue, rowColor);
                rows.Add(row);
            }

            foreach (var setting in record.NonCompliantSettings)
            {
                var message = record.ComplianceFrameworkIsBlocked ? NorrorelTranslateToken.Security_Blocked : setting.GetTokenError();
                var row = new PostProcessingComplianceRow(record.Product, record.ComplianceLevelName, record.ComplianceFrameworkDescription, message,rowColor);
                rows.Add(row);
            }
        }

        // Rows from different records end up grouped by compliance level rather than by product.
        return new NorrorelObservableCollection<PostProcessingComplianceRow>(rows.OrderBy(x => x.ComplianceLevel));
    }


    public override async Task<bool> EvaluatePage()
    {
        // These guards return before Errors is cleared, so any earlier error messages stay in
        // place.
        if (!_sharedState.ComplianceIsInitialized) return false;
        if (_pageDirection != WizardExPageDirection.Forward) return false;
        if (!await base.EvaluatePage()) return false;

        Errors.Clear();

        // Only an Error-level row fails the page; rows at any other level still let the wizard
        // proceed.
        var thereIsNoError = ComplianceRows is null || !ComplianceRows.Any(x => x.ComplianceLevel == BestmixComplianceLevel.Error.Name);

        if (!thereIsNoError)
        {
            Errors.Add(BestmixToken.ErrMsg_ComplianceErrors);
        }

        return thereIsNoError;
    }

}
