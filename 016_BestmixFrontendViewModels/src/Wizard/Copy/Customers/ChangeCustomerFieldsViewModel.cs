/*
 * Wizard page for copying a customer. On activation with pending changes, it builds and
 * initializes a customer intermediate view model around the copy's target entity, then clears the
 * pending flag. EvaluatePage blocks the wizard until that model exists. Once the page is
 * initialized, it validates the model and fails on any field error on the target entity.
 */
using System.Windows;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums.Customer;
using Bestmix.Frontend.ViewModels.Main.Customers;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Customers;

public class ChangeCustomerFieldsViewModel : WizardPageViewModelBase
{
    private CustomerIntermediateViewModel _intermediateViewModel;
    public CopyContext<Customer> CopyContext { get; }
    
    public CustomerIntermediateViewModel IntermediateViewModel
    {
        get => _intermediateViewModel;
        set
        {
            if (Equals(_intermediateViewModel, value))
                return;

            _intermediateViewModel = value;
            OnPropertyChanged();
        }
    }
    
    public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Customer.TranslateToken;

    public ChangeCustomerFieldsViewModel(CopyContext<Customer> copyContext)
    {
        Header = BestmixToken.UILabel_NewEntity.WithParamsToLower(BestmixDomainType.Customer.TranslateToken.TokenTranslatedValue);
        CopyContext = copyContext;
    }
    
    public override async Task OnActivated()
    {
        await base.OnActivated();
        
        if (HasPendingChanges)
        {
            // Only CopyToNew is mapped, so any other copy method throws here.
            var customerFormOrigin = CopyContext.CopyMethod switch
            {
                CopyMethod.CopyToNew => CustomerFormOrigin.CopyToNew,
                _ => throw new ArgumentOutOfRangeException()
            };
            // The model is rebuilt only while HasPendingChanges is set, so a later activation
            // without pending changes reuses the existing model.
            IntermediateViewModel = new CustomerIntermediateViewModel(CopyContext.TargetEntity, customerFormOrigin);
            await IntermediateViewModel.Initialize();
            HasPendingChanges = false;
        }
    }

    public override async Task<bool> EvaluatePage()
    {
        // Before activation has built the model, the page cannot pass.
        if (HasPendingChanges || IntermediateViewModel is null)
            return false;
        
        // If the page was never initialized, validation is skipped and the page passes.
        if (IsInitialized)
        {
            // Messages from an earlier evaluation are cleared first so they don't block this one.
            Errors.Clear();
            await IntermediateViewModel.Validate();
            // The outcome is read from the target entity's FieldErrors, not from the return of
            // Validate.
            if (CopyContext.TargetEntity.FieldErrors.HasErrors())
                Errors.Add(BestmixToken.UILabel_FillInRequiredFields);

            return !Errors.Any();
        }
        
        return true;
    }
}
