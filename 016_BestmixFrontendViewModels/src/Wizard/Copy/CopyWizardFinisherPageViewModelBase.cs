/*
 * Abstract base for the last page of a copy wizard, which validates the copy target and then calls
 * the SaveCopy API function, collecting any failure messages in Errors. The constructor builds a
 * validator with the default rules and subscribes it to the target entity, so rules run after
 * every property change. OnFinish runs ValidateEntity and then ExecuteCopy, and returns false as
 * soon as either fails. Subclasses can swap the Validator through its protected setter or override
 * either step. Cleanup disposes the current validator.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
namespace Bestmix.Frontend.ViewModels.Wizard.Copy;

public abstract class CopyWizardFinisherPageViewModelBase<TEntity> : WizardPageViewModelBase, IWizardFinisher where TEntity : class, IDomainObject
{
    public CopyContext<TEntity> CopyContext { get; }

    public Norrorel.Framework.Validation.Validator<TEntity> Validator
    {
        get;
        protected set
        {
            // Assigning the same instance again is ignored, so bindings are notified only when a
            // different validator is set.
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged();
        }
    }
    
    protected CopyWizardFinisherPageViewModelBase(CopyContext<TEntity> copyContext)
    {
        CopyContext = copyContext;
        Validator = new Norrorel.Framework.Validation.Validator<TEntity>(this).AddDefaultRules(true);
        Validator.Subscribe(CopyContext.TargetEntity, Norrorel.Framework.Validation.SubscriptionMode.AfterPropertyChanged);
    }

    protected virtual async Task<bool> ValidateEntity()
    {
        // Errors is cleared first so that messages from an earlier finish attempt do not pile up
        // with new ones.
        Errors.Clear();
        await Validator.Validate(CopyContext.TargetEntity);
        // Success is read from the entity's FieldErrors after validation, not from a return value
        // of Validate.
        if (CopyContext.TargetEntity.FieldErrors.HasErrors())
        {
            var errorsToDisplay = Bestmix.Frontend.ViewModels.Wizard.Generic.FieldErrorWizardHelper.GetErrorsToDisplay(CopyContext.TargetEntity);
            Errors.AddRange(errorsToDisplay);
            return false;
        }

        return true;
    }

    public virtual async Task<bool> OnFinish()
    {
        // Validation runs before the copy, so no API call is made while the target still has field
        // errors.
        if (await ValidateEntity() == false)
        {
            return false;
        }

        var copyResult = await ExecuteCopy();
        if (!copyResult.Success)
        {
            Errors.Add(copyResult.ReasonFailure);
            return false;
        }

        return true;
    }
    
    public override Task Cleanup()
    {
        // Disposed before the base cleanup runs, which ends the subscription on the target entity.
        Validator.Dispose();
        return base.Cleanup();
    }

    protected virtual Task<Norrorel.Framework.Core.FunctionResponse> ExecuteCopy()
    {
        // The target entity is sent as the payload, and the source entity's Id goes in as an int
        // argument.
        return ExecuteFunction(Norrorel.Framework.NorrorelEnums.NorrorelApiFunction.SaveCopy, CopyContext.TargetEntity, new Norrorel.Framework.Core.FunctionArgument().WithInt(CopyContext.SourceEntity.Id));
    }

    public Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken GoToFinishButtonText => DisplayToken;
    /// <summary>
    /// For example, SaveAs and SaveAsCustomerSpecific give the Save button label, while any other
    /// method, such as CopyToExisting, gives the Copy label.
    /// </summary>
    public Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken FinishButtonText => CopyContext.CopyMethod.IsIn(CopyMethod.SaveAs, CopyMethod.SaveAsCustomerSpecific) ?  Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Button_Save : Domain.TranslateTokens.BestmixToken.UiLabel_Copy;
    public bool FinishFast => false;
}
