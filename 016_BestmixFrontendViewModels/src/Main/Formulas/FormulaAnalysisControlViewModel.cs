/*
 * Holds the bindable state behind a formula's analysis panel: grid contexts, row collections, grid
 * template settings, filter and form contexts, tab selection and the chosen analysis and nutrient
 * views. Almost every setter compares the incoming value with the current one and returns early,
 * so PropertyChanged fires only on a real change. Some setters also raise notifications for
 * computed properties that depend on them, because those properties have no setter of their own.
 * Computed properties read Formula, Controller and permissions on every get rather than caching.
 * The class is generic over the formula type and declares handlers for two swing-helper messages
 * through IHandle.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Jaldatia.Shared.Environment;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaAnalysisControlViewModel<TFormula> :
    ViewModelBase,
    IFormulaAnalysisControlViewModel,
    IHasEntity,
    IHasNutrientSelectionTable,
    IHandle<RecipeSwingHelper.SwingConstraintsChanged>,
    IHandle<RecipeSwingHelper.SwingUseConstraintsChanged> where TFormula : Formula
{
    #region Fields

    /// <summary>
    /// Readonly per-instance number that AnalysisViewGroupName appends, so two panels built for the
    /// same template type still get different group names.
    /// </summary>
    private readonly int _instanceId;
    private readonly ISharedFormula _sharedFormula;
    /// <summary>
    /// Compared in HasEnoughPermissionForFormulaProject. Only the UsageInProject value makes read
    /// access a requirement for the project-related analyses.
    /// </summary>
    private readonly FormulaOpenedFrom _formulaOpenedFrom;
    private readonly bool _isOpenedFromMultiblend;
    private readonly bool _isReadOnly;
    private readonly bool _isUsedInProject;
    private bool _hasProjectSelectedFormula;
    private int _priceValuesDecimals;
    private readonly bool _buildReferenceColumns;
    private readonly bool _buildPreviousSolutionColumns;
    private readonly bool _buildPreviousSolutionCalculatedValueColumns;
    private int? _defaultNutrientSelectionTableId;
    private Task<NutrientSelectionTable> _getNutrientSelectionTableTask;
    private int? _nutrientSelectionTableId;
    private NorrorelGridField _subOptimalGridFieldAnalysis;
    private NorrorelGridField _subOptimalGridFieldConcentrateRatioAnalysis;
    private NutrientSelectionValueCollection _nutrientSelectionValueCollection;
    private readonly RecipeSwingHelper _recipeSwingHelper;
    private UnitConverterNutrient? _unitSystemNutrientConverter;
    private bool _hasWeightFeedingRateValue;
    private bool _isRecipe;
    private bool _isRecipeBase;
    private OptimizationType _solverModelOptimizationType;
    /// <summary>
    /// Wrapped in Lazy so the DelayHelper is built on first use instead of at construction.
    /// </summary>
    private Lazy<DelayHelper> _delayHelper;
    #endregion Fields

    /// <summary>
    /// The first read creates the helper, and later reads return that same instance. _delayHelper
    /// must be assigned before this is read, or the .Value access throws a NullReferenceException.
    /// </summary>
    private DelayHelper DelayHelper => _delayHelper.Value;

    /// <summary>
    /// The equality guard stops a binding that writes back the same index from raising a second
    /// PropertyChanged.
    /// </summary>
    public int SelectedTabIndex
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    /// <summary>
    /// These are fixed tab positions. ConcentrateRatio, ServingOnProduct, PerServing and PerDay all
    /// share index 4, so when SelectedTabIndex is 4 a comparison against any of those four is true.
    /// </summary>
    private int IngoingTabIndex => 1;
    private int BasisTabIndex => 2;
    private int ConcentrateTabIndex => 3;
    private int ConcentrateRatioTabIndex => 4;
    private int ServingOnProductTabIndex => 4;
    private int PerServingTabIndex => 4;
    private int PerDayTabIndex => 4;
    private int NutritionalChartIndex => 9;
    public IFormulaCompositionController Controller { get; }

    /// <summary>
    /// Equals on a List compares references. Assigning a new list with identical contents still
    /// raises PropertyChanged, while adding to or removing from the current list raises nothing.
    /// The three template-setting lists that follow behave the same way.
    /// </summary>
    protected List<NorrorelGridTemplateSetting> AnalysisGridTemplateSettings
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(AnalysisGridTemplateSettings));
        }
    }

    protected List<NorrorelGridTemplateSetting> AnalysisGridTemplateSettingsBasis
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(AnalysisGridTemplateSettingsBasis));
        }
    }

    protected List<NorrorelGridTemplateSetting> AnalysisGridTemplateSettingsConcentrate
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(AnalysisGridTemplateSettingsConcentrate));
        }
    }

    protected List<NorrorelGridTemplateSetting> IngoingAnalysisGridTemplateSettings
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(IngoingAnalysisGridTemplateSettings));
        }
    }

    /// <summary>
    /// Uses the null-conditional operator, so the result is null while Formula is null instead of
    /// throwing.
    /// </summary>
    protected NorrorelTypedId TemplateTypedId => Formula?.GetTemplateTypedId();

    protected ApplicationSettings ApplicationSettings
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ApplicationSettings));
        }
    }

    /// <summary>
    /// Also raises ShowSwingConstraints, so views bound to it re-read that value whenever the
    /// working data set is replaced.
    /// </summary>
    protected WorkingDataSet WorkingDataSet
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ShowSwingConstraints));
            OnPropertyChanged(nameof(WorkingDataSet));
        }
    }

    /// <summary>
    /// Reads Formula without a null check, so it may only be read once Formula has been set.
    /// </summary>
    protected bool AllowManualAnalysis => Formula.AllowManualAnalysis;

    public FormulaChartViewModel<TFormula> ChartViewModel
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ChartViewModel));
        }
    }

    public bool ChartViewVisible
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ChartViewVisible));
        }
    }
    
    /// <summary>
    /// A fixed token that does not depend on instance state.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Analysis;
    public NorrorelTranslateToken AnalysisContextToken
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(AnalysisContextToken));
        }
    }

    /// <summary>
    /// The private setter means only this class can flip the flag; outside code observes the change
    /// through PropertyChanged.
    /// </summary>
    public bool Initialized
    {
        get => field;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(Initialized));
        }
    }

    public bool ShowReferenceFields
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ShowReferenceFields));
        }
    }

    /// <summary>
    /// Falls back to false when Formula is null, which lets the visibility properties below read it
    /// safely.
    /// </summary>
    public bool FormulateAsConcentrate => Formula?.FormulateAsConcentrate ?? false;
    
    /// <summary>
    /// Needs all three conditions. For example, a concentrate formula shown in any view other than
    /// AnalysisViewTbc stays hidden. The AnalysisViewName setter raises this property's
    /// notification, but changing Formula or permissions does not raise it in these setters.
    /// </summary>
    public bool BasisConcentrateAnalysisVisible =>
        FormulateAsConcentrate &&
        AnalysisViewName == BestmixFormulaAnalysisView.AnalysisViewTbc.Name
        && HasEnoughPermissionForFormulaProject;

    /// <summary>
    /// False when Formula is null, when it has no ConcentrateRatioConstraints, or when that
    /// collection is empty. Only a non-empty constraint list together with permission makes the tab
    /// visible.
    /// </summary>
    public bool ConcentrateRatioAnalysisVisible => Formula?.ConcentrateRatioConstraints != null && Formula.ConcentrateRatioConstraints.Any() && HasEnoughPermissionForFormulaProject;

    /// <summary>
    /// True for every opening context except UsageInProject. For UsageInProject the result equals
    /// HasAccessRead, so a formula opened from project usage without read access hides both
    /// project-related analyses above.
    /// </summary>
    public bool HasEnoughPermissionForFormulaProject => _formulaOpenedFrom != FormulaOpenedFrom.UsageInProject || HasAccessRead;

    private bool _ingoingAnalysisVisible;

    public bool IngoingAnalysisVisible
    {
        get => _ingoingAnalysisVisible;
        set
        {
            if (_ingoingAnalysisVisible == value)
            {
                return;
            }

            _ingoingAnalysisVisible = value;
            OnPropertyChanged(nameof(IngoingAnalysisVisible));
        }
    }

    /// <summary>
    /// Re-evaluated on every get, so a change of feature permissions shows up the next time the
    /// binding reads it.
    /// </summary>
    public bool IsSubscriptionPlanFood
        =>  Permissions.HasFeature(BestmixFeature.Food, false);

    public NorrorelFilterDropdownContext AnalysisFilterDropdownContext
    {
        get => field;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(AnalysisFilterDropdownContext));
        }
    }

    public INorrorelFormContext NutrientSelectionTableFormContext
    {
        get => field;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
        }
    }

    public INorrorelFormContext ServingsFormContext
    {
        get => field;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ServingsFormContext));
        }
    }

    /// <summary>
    /// Guarded by reference equality, so the caller must assign a new list for the change to be
    /// announced.
    /// </summary>
    public List<BestmixFormulaNutrientValueType> UserSelectedAnalysisBaseValues
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(UserSelectedAnalysisBaseValues));
        }
    }

    private string _nutrientViewName;
    /// <summary>
    /// The comparison is ordinal and case-sensitive. Changing "Dm" to "DM" therefore counts as a
    /// change and raises PropertyChanged.
    /// </summary>
    public string NutrientViewName
    {
        get => _nutrientViewName;
        set
        {
            if (string.Equals(_nutrientViewName, value, StringComparison.Ordinal))
            {
                return;
            }

            _nutrientViewName = value;
            OnPropertyChanged(nameof(NutrientViewName));
        }
    }

    private List<BestmixFormulaNutrientValueType> _selectedNutrientTypeValues;
    public List<BestmixFormulaNutrientValueType> SelectedNutrientTypeValues
    {
        get => _selectedNutrientTypeValues;
        private set
        {
            if (Equals(_selectedNutrientTypeValues, value))
            {
                return;
            }

            _selectedNutrientTypeValues = value;
            OnPropertyChanged(nameof(SelectedNutrientTypeValues));
        }
    }

    public NorrorelEnum NutrientViewToken
    {
        get => field;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(NutrientViewToken));
        }
    }

    public NorrorelEnum NutrientTypeToken
    {
        get => field;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(NutrientTypeToken));
        }
    }

    private string _analysisViewName;
    /// <summary>
    /// Raises BasisConcentrateAnalysisVisible and AnalysisView before itself, because both are
    /// computed from this name and cannot announce their own changes.
    /// </summary>
    public string AnalysisViewName
    {
        get => _analysisViewName;
        set
        {
            if (string.Equals(_analysisViewName, value, StringComparison.Ordinal))
            {
                return;
            }

            _analysisViewName = value;
            OnPropertyChanged(nameof(BasisConcentrateAnalysisVisible));
            OnPropertyChanged(nameof(AnalysisView));
            OnPropertyChanged(nameof(AnalysisViewName));
        }
    }

    /// <summary>
    /// Looked up by name on each read. Its notification comes only from the AnalysisViewName
    /// setter.
    /// </summary>
    public BestmixFormulaAnalysisView AnalysisView => BestmixFormulaAnalysisView.GetByName(AnalysisViewName);

    /// <summary>
    /// Builds a grid group name from the template's runtime type name and _instanceId. A template
    /// of type X in instance 3 gives "AnalysisView_X_3". With no template, the middle part is
    /// empty, giving "AnalysisView__3".
    /// </summary>
    public string AnalysisViewGroupName => $"AnalysisView_{FormulaRelatedTemplate?.GetType().Name}_{_instanceId}";

    /// <summary>
    /// Delegates to the controller on each read, so the value follows whatever template the
    /// controller currently holds.
    /// </summary>
    public IFormulaRelatedTemplate FormulaRelatedTemplate => Controller.FormulaRelatedTemplate;

    public NorrorelMenuItemCollection AnalysisButtons
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(AnalysisButtons));
        }
    }

    /// <summary>
    /// The row collection for the main analysis grid. BasisAnalysis and ConcentrateAnalysis below
    /// hold the same row type for the basis and concentrate tabs.
    /// </summary>
    public AnalysisRowCollection Analysis
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(Analysis));
        }
    }

    public AnalysisRowCollection BasisAnalysis
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(BasisAnalysis));
        }
    }

    public AnalysisRowCollection ConcentrateAnalysis
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ConcentrateAnalysis));
        }
    }

    public IngoingAnalysisRowCollection IngoingAnalysis
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(IngoingAnalysis));
        }
    }

    /// <summary>
    /// Has a public setter, unlike the basis and concentrate contexts, which only this class can
    /// replace.
    /// </summary>
    public NorrorelGridContext<AnalysisRow> AnalysisContext
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(AnalysisContext));
        }
    }

    /// <summary>
    /// The getter returns the same compiler-backed field that the guarded setter writes, so reads
    /// always see the last value assigned.
    /// </summary>
    public NorrorelGridContext<AnalysisRow> BasisAnalysisContext
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(BasisAnalysisContext));
        }
    }

    public NorrorelGridContext<AnalysisRow> ConcentrateAnalysisContext
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ConcentrateAnalysisContext));
        }
    }

    /// <summary>
    /// Typed to IngoingAnalysisRow, which matches the IngoingAnalysis collection rather than the
    /// AnalysisRow grids.
    /// </summary>
    public NorrorelGridContext<IngoingAnalysisRow> IngoingAnalysisContext
    {
        get => field;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(IngoingAnalysisContext));
        }
    }

    /// <summary>
    /// Its rows are the ConcentrateRatioConstraint objects themselves, the same type as the entries
    /// ConcentrateRatioAnalysisVisible checks on Formula.
    /// </summary>
    public NorrorelGridContext<ConcentrateRatioConstraint> ConcentrateRatioAnalysisContext
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(ConcentrateRatioAnalysisContext));
        }
    }

    #region Fields

    /// <summary>
    /// Plain ints, so they stay 0 until assigned.
    /// </summary>
    private int _dryMatterNutrientId;
    private int _moistureNutrientId;

    #endregion Fields
}
