/*
 * Backs the dialog shown when a multiblend optimization is infeasible, offering up to four
 * checkbox options: optimize one by one, relax global constraints (SubOptimal), ignore bin
 * allocation and ignore priority rule. The constructor fixes which options are offered and what
 * they start as. OnInitialized later builds the form from those choices, so the form does not
 * exist until the framework calls it. The public setters keep OptimizeOneByOne exclusive of the
 * other three: checking it clears them, and checking any of them clears it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public class RecipeMultiblendOptimizationInfeasibleDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Message text placed as the form's first label; it is only read when CreateFormContext runs.
    /// </summary>
    private NorrorelTranslateToken _infeasibleToken;
    /// <summary>
    /// Whether the one-by-one checkbox is added at all. CreateFormContext also uses it to decide
    /// which checkbox gets default focus.
    /// </summary>
    private bool _proposeOneByOne
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(_proposeOneByOne));
        }
    }

    /// <summary>
    /// Whether the SubOptimal checkbox is shown. The bin-allocation and priority-rule checkboxes
    /// are added inside the same branch, so they can appear only when this is true.
    /// </summary>
    private bool _proposeSubOptimal
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(_proposeSubOptimal));
        }
    }
    
    /// <summary>
    /// Adds the ignore-bin-allocation checkbox, but only together with the SubOptimal one.
    /// </summary>
    private bool _isBinOptimization
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(_isBinOptimization));
        }
    }
    
    /// <summary>
    /// Adds the ignore-priority-rule checkbox, again only together with the SubOptimal one.
    /// </summary>
    private bool _usePriorityRule
    {
        get => field;
        set
        {
            if (field == value)
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(_usePriorityRule));
        }
    }

    public override NorrorelTranslateToken DisplayToken { get; }
    public override NorrorelImage Image => NorrorelImage.Close;

    /// <summary>
    /// Backing fields for the four public option flags, which the setters below clear in one
    /// another.
    /// </summary>
    private bool _optimizeOneByOne;
    private bool _subOptimal;
    private bool _ignoreBinAllocation;
    private bool _ignorePriorityRule;

    /// <summary>
    /// Assigned in OnInitialized, so it is null between construction and initialization.
    /// </summary>
    public NorrorelFormContext2<RecipeMultiblendOptimizationInfeasibleDialogViewModel> FormContext
    {
        get => field;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    /// <summary>
    /// Checking this clears SubOptimal, IgnoreBinAllocation and IgnorePriorityRule. Those setters
    /// touch OptimizeOneByOne only when set to true, so clearing them does not bounce back, and the
    /// equality guard stops repeated notifications.
    /// </summary>
    public bool OptimizeOneByOne
    {
        get => _optimizeOneByOne;
        set
        {
            if (_optimizeOneByOne == value)
            {
                return;
            }

            _optimizeOneByOne = value;
            OnPropertyChanged(nameof(OptimizeOneByOne));

            if (_optimizeOneByOne)
            {
                SubOptimal = IgnoreBinAllocation = IgnorePriorityRule = false;
            }
        }
    }
    
    /// <summary>
    /// Fixed at construction and read by the checkbox through a dynamic IsEnabled, so a disabled
    /// box still shows whatever OptimizeOneByOne was given.
    /// </summary>
    public bool OptimizeOneByOneIsEnabled { get; }

    /// <summary>
    /// Checking this clears OptimizeOneByOne but leaves the two ignore flags as they are;
    /// unchecking it changes nothing else.
    /// </summary>
    public bool SubOptimal
    {
        get => _subOptimal;
        set
        {
            if (_subOptimal == value)
            {
                return;
            }

            _subOptimal = value;
            OnPropertyChanged(nameof(SubOptimal));
            
            if (_subOptimal)
            {
                OptimizeOneByOne = false;
            }
        }
    }

    /// <summary>
    /// Like SubOptimal, checking this only clears OptimizeOneByOne.
    /// </summary>
    public bool IgnoreBinAllocation
    {
        get => _ignoreBinAllocation;
        set
        {
            if (_ignoreBinAllocation == value)
            {
                return;
            }

            _ignoreBinAllocation = value;
            OnPropertyChanged(nameof(IgnoreBinAllocation));
            
            if (_ignoreBinAllocation)
            {
                OptimizeOneByOne = false;
            }
        }
    }
    
    /// <summary>
    /// Like SubOptimal, checking this only clears OptimizeOneByOne.
    /// </summary>
    public bool IgnorePriorityRule
    {
        get => _ignorePriorityRule;
        set
        {
            if (_ignorePriorityRule == value)
            {
                return;
            }

            _ignorePriorityRule = value;
            OnPropertyChanged(nameof(IgnorePriorityRule));
            
            if (_ignorePriorityRule)
            {
                OptimizeOneByOne = false;
            }
        }
    }

    /// <summary>
    /// Each check flag takes effect only when its matching propose flag is true, so an option that
    /// is not offered never starts checked.
    /// </summary>
    public RecipeMultiblendOptimizationInfeasibleDialogViewModel(
        NorrorelTranslateToken titleToken, 
        NorrorelTranslateToken infeasibleToken, 
        bool proposeOneByOne,
        bool checkOneByOne,
        bool enableOneByOne,
        bool proposeSubOptimal,
        bool checkSubOptimal,
        bool isBinOptimization,
        bool usePriorityRule
        )
    {
        DisplayToken = titleToken;
        _infeasibleToken = infeasibleToken;
        _proposeOneByOne = proposeOneByOne;
        _proposeSubOptimal = proposeSubOptimal;
        _isBinOptimization = isBinOptimization;
        _usePriorityRule = usePriorityRule;
        // Order matters. If checkOneByOne, proposeOneByOne, checkSubOptimal and proposeSubOptimal
        // are all true, OptimizeOneByOne becomes true here, then setting SubOptimal clears it,
        // leaving SubOptimal true and OptimizeOneByOne false.
        OptimizeOneByOne = checkOneByOne && proposeOneByOne;
        OptimizeOneByOneIsEnabled = enableOneByOne;
        SubOptimal = checkSubOptimal && proposeSubOptimal;
        // The ignore flags start checked exactly when SubOptimal ended up checked. Setting them
        // true clears OptimizeOneByOne again, which is already false at that point.
        IgnoreBinAllocation = SubOptimal;
        IgnorePriorityRule = SubOptimal;
    }

    public override Task OnInitialized()
    {
        // Loads or creates the stored window setting under this dialog's own key before the form
        // is built.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Multiblend_OptimizationInfeasibleRelax_Dialog, 600, 220);

        FormContext = CreateFormContext();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds the form top-down: the infeasibility message first, then each offered checkbox, each
    /// with an information dialog command.
    /// </summary>
    private NorrorelFormContext2<RecipeMultiblendOptimizationInfeasibleDialogViewModel> CreateFormContext()
    {
        NorrorelFormContext2<RecipeMultiblendOptimizationInfeasibleDialogViewModel> formContext = new NorrorelFormContext2<RecipeMultiblendOptimizationInfeasibleDialogViewModel>(this);

        formContext.AddFieldLabel(_infeasibleToken);
        

        if (_proposeOneByOne)
        {
            // Default focus goes to the first checkbox shown: this one when it is offered,
            // otherwise SubOptimal.
            NorrorelFormField<bool> oneByOneField = formContext
                .AddFieldCheckBox(BestmixToken.ErrMsg_OptimizeSingleblendOneByOne,
                    x => x.OptimizeOneByOne)
                .WithDynamicIsEnabled(() => OptimizeOneByOneIsEnabled)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        BestmixDomainType.RecipeMultiblend.Image,
                        BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.ErrMsg_OptimizeSingleblendOneByOne),
                        BestmixToken.ErrMsg_OptimizeSingleblendOneByOne_Info,
                        this));
            // TriggersOnPropertyChanged is set on every checkbox here, because each setter can
            // change the other options' values.
            oneByOneField.TriggersOnPropertyChanged = true;
            oneByOneField.IsDefaultFocus = true;
        }

        if (_proposeSubOptimal)
        {
            NorrorelFormField<bool> subOptimalField = formContext
                .AddFieldCheckBox(BestmixToken.ErrMsg_OptimizeInfeasibleRelaxGlobalConstraints,
                    x => x.SubOptimal)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        BestmixDomainType.ProductionOrder.Image,
                        BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.ErrMsg_OptimizeInfeasibleRelaxGlobalConstraints),
                        BestmixToken.UiLabel_RelaxGlobalConstraints_Info,
                        this)
                );
            subOptimalField.TriggersOnPropertyChanged = true;
            
            if (!_proposeOneByOne)
            {
                subOptimalField.IsDefaultFocus = true;
            }
            
            // Nested in the SubOptimal branch: with proposeSubOptimal false, these checkboxes are
            // never added, even if isBinOptimization or usePriorityRule is true.
            if (_isBinOptimization)
            {
                formContext
                    .AddFieldCheckBox(BestmixToken.ErrMsg_OptimizeInfeasibleIgnoreBinAllocation,
                        x => x.IgnoreBinAllocation)
                    .WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(
                            BestmixDomainType.ProductionOrder.Image,
                            BestmixToken.Tooltip_FieldInformation.WithParams(
                                BestmixToken.ErrMsg_OptimizeInfeasibleIgnoreBinAllocation),
                            BestmixToken.UiLabel_IgnoreBinAllocation_Info,
                            this))
                    .TriggersOnPropertyChanged = true;
            }
            
            if (_usePriorityRule)
            {
                formContext
                    .AddFieldCheckBox(BestmixToken.ErrMsg_OptimizeInfeasibleIgnorePriorityRule,
                        x => x.IgnorePriorityRule)
                    .WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(
                            BestmixDomainType.ProductionOrder.Image,
                            BestmixToken.Tooltip_FieldInformation.WithParams(
                                BestmixToken.ErrMsg_OptimizeInfeasibleIgnorePriorityRule),
                            BestmixToken.ErrMsg_OptimizeInfeasibleIgnorePriorityRule_Info,
                            this))
                    .TriggersOnPropertyChanged = true;
            }
        }

        return formContext;
    }
}
