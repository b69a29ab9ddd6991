/*
 * Drives the page of a copy wizard where the user edits the fields and parameters of a packaging
 * material being copied. OnInitialized fetches the template by the target's template id and builds
 * a validator from it and the working data set's data language. OnActivated rebuilds the
 * intermediate view model, which drives the parameter grid, only while HasPendingChanges is set,
 * and then clears the flag. EvaluatePage fails while changes are pending or before that rebuild
 * has happened; otherwise it validates the intermediate view model and checks the target's field
 * errors.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Business.Validators;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Packaging;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Packaging;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Packagings;

public class ChangePackagingMaterialFieldsViewModel : CopyWizardFinisherPageViewModelBase<PackagingMaterial>
{
    private PackagingMaterialIntermediateViewModel _intermediateViewModel;

    public PackagingMaterialIntermediateViewModel IntermediateViewModel
    {
        get => _intermediateViewModel;
        set
        {
            if (Equals(_intermediateViewModel, value)) return;
            _intermediateViewModel = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixDomainType.PackagingMaterial.TranslateToken;

    /// <summary>
    /// Hidden while the intermediate view model is rebuilt, then copied from the new parameter
    /// grid's visibility.
    /// </summary>
    private bool _isParametersVisible;

    public bool IsParametersVisible
    {
        get => _isParametersVisible;
        private set
        {
            if (_isParametersVisible == value) return;
            _isParametersVisible = value;
            OnPropertyChanged();
        }
    }

    public ChangePackagingMaterialFieldsViewModel(CopyContext<PackagingMaterial> copyContext) : base(copyContext)
    {
        // The header is chosen the same way as on the other copy pages; any method other than
        // CopyToNew or CopyToExisting leaves it null.
        Header = copyContext.CopyMethod == CopyMethod.CopyToNew
            ? BestmixToken.UILabel_NewEntity.WithParamsToLower(DisplayToken)
            : copyContext.CopyMethod == CopyMethod.CopyToExisting
                ? BestmixToken.UILabel_ExistingEntity.WithParamsToLower(DisplayToken)
                : null;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Only the Id of the entity's template is used here; the validator receives the template
        // fetched from the API.
        var template = await LoadTemplate();

        // WorkingDataSet is needed only to supply DataLanguageId to the validator.
        var workingDataSet = new WorkingDataSet(ClientContext);
        Validator = new PackagingMaterialValidator(this, template, workingDataSet.DataLanguageId);
        Validator.Subscribe(CopyContext.TargetEntity);
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // Clearing the flag at the end means later activations reuse the same intermediate view
        // model until pending changes are raised again.
        if (HasPendingChanges)
        {
            IsParametersVisible = false;
            IntermediateViewModel = new PackagingMaterialIntermediateViewModel(CopyContext.TargetEntity);
            // The argument is true only for CopyToExisting; a null CopyContext yields false
            // through the ?. operator.
            await IntermediateViewModel.Initialize(CopyContext?.CopyMethod == CopyMethod.CopyToExisting);
            // The grid stays hidden until Initialize completes, so the visibility read here comes
            // from the fully initialized grid.
            IsParametersVisible = IntermediateViewModel.IntermediateParameterGridViewModel.ParameterGridVisible;
            HasPendingChanges = false;
        }
    }

    private async Task<PackagingMaterialTemplate> LoadTemplate()
    {
        var template = CopyContext.TargetEntity.PackagingMaterialTemplate;

        var fullTemplate = await ApiClient.Get<PackagingMaterialTemplate>(template.Id);

        return fullTemplate;
    }

    public override async Task<bool> EvaluatePage()
    {
        // The page cannot be passed while a rebuild is pending, or before the first activation has
        // created the intermediate view model.
        if (HasPendingChanges || IntermediateViewModel == null) return false;

        // Before initialization the page passes without validating anything.
        if (IsInitialized)
        {
            Errors.Clear();

            await IntermediateViewModel.Validate();

            // After the intermediate view model validates, any field error on the target adds a
            // single required-fields message.
            if (CopyContext.TargetEntity.FieldErrors.HasErrors())
                Errors.Add(BestmixToken.UILabel_FillInRequiredFields);

            return !Errors.Any();
        }

        return true;
    }
}
