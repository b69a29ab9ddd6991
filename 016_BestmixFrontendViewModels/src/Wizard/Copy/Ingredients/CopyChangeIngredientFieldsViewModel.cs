/*
 * Serves as the last wizard step of a single ingredient copy: it shows the ingredient form for the
 * copy target and, through IWizardFinisher, saves the copy. The constructor turns the copy method
 * into a form origin for the base form. On activation, pending changes lead to the target's
 * template being applied again through the API. OnFinish validates the target, may ask the user to
 * confirm clearing product sources or to give a reason for change, and then sends SaveCopy with
 * the source id and the copy argument. A false return keeps the wizard open and shows what was
 * added to Errors.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Ingredients;

[UseViewFrom(typeof(ChangeNewIngredientFieldsViewModel))]
public class CopyChangeIngredientFieldsViewModel : ChangeNewIngredientFieldsViewModel, IWizardFinisher
{
    /// <summary>
    /// Read in OnFinish to decide whether a reason for change must be asked for.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;
    public CopyContext<Ingredient> CopyContext { get; }

    /// <summary>
    /// The same instance is handed to the reason dialog on every finish attempt; its text is then
    /// copied onto the target entity.
    /// </summary>
    public AuditTrailReasonForChange ReasonForChange = new();

    /// <summary>
    /// CopySampleIngredient shares the CopyToNewCustomerSpecific form origin, and any copy method
    /// not listed gives IngredientFormOrigin.None.
    /// </summary>
    public CopyChangeIngredientFieldsViewModel(
        CopyContext<Ingredient> copyContext,
        NorrorelFilter<ListCustomer> customerFilter,
        NorrorelTranslateToken headerToken,
        bool isCustomerSpecific = false) : base(copyContext,
            customerFilter,
            copyContext.CopyMethod == CopyMethod.CopyToNew ? IngredientFormOrigin.CopyToNew :
            copyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific ? IngredientFormOrigin.CopyToNewCustomerSpecific :
            copyContext.CopyMethod == CopyMethod.CopyToExisting ? IngredientFormOrigin.CopyToExisting :
            copyContext.CopyMethod == CopyMethod.SaveAs ? IngredientFormOrigin.SaveAs :
            copyContext.CopyMethod == CopyMethod.CopySampleIngredient ? IngredientFormOrigin.CopyToNewCustomerSpecific :
            IngredientFormOrigin.None,
            isCustomerSpecific)
    {
        CopyContext = copyContext;

        Header = headerToken;
        _applicationSettings = new ApplicationSettings(ClientContext);
    }

    public override async Task OnActivated()
    {
        // Set IsCustomerSpecific to user choice, as wizard could be repeatedly started for different templates
        IsCustomerSpecific = CopyContext.IsCustomerSpecific;

        // Only set template when user changed from ingredient and when not merging into an existing object
        if (HasPendingChanges && CopyContext.CopyMethod != CopyMethod.CopyToExisting)
        {
            // Passes the target's current TemplateId, so the template it already has is applied
            // again. The flag is true only for a non-customer-specific CopyToNew.
            await ExecuteFunction(ApiFunction.IngredientSetTemplate, CopyContext.TargetEntity, new IngredientSetTemplateArg(
                CopyContext.TargetEntity.TemplateId,
                !IsCustomerSpecific && CopyContext.CopyMethod == CopyMethod.CopyToNew));
        }
        // The base activation runs only after the template call, so it works with the updated
        // target entity.
        await base.OnActivated();
    }
    /// <summary>
    /// Returns true only when the server save succeeds; every earlier exit returns false and leaves
    /// the wizard on this step.
    /// </summary>
    public virtual async Task<bool> OnFinish()
    {
        Errors.Clear();

        // Validation records its results in the target entity's FieldErrors, which are checked
        // next.
        await IngredientIntermediate.Validate();
        if (CopyContext.TargetEntity.FieldErrors.HasErrors())
        {
            var errorsToDisplay =
                FieldErrorWizardHelper.GetErrorsToDisplay(CopyContext.TargetEntity);
            Errors.AddRange(errorsToDisplay);
            return false;
        }

        // Applies only when copying into an existing ingredient that already has product sources.
        if (CopyContext.CopyMethod == CopyMethod.CopyToExisting && CopyContext.TargetEntity.ProductSources.Count > 0)
        {
            //check if template product sources are still the same
            var origTemplate = (CopyContext.SourceEntity as ListIngredient).IngredientTemplate;
            // Reloads the target from the server to compare its template's ProductSourceType with
            // that of the source's template.
            var targetIngredient = await ApiClient.Get<Ingredient>(CopyContext.TargetEntity.Id);
            var newTemplate = targetIngredient.IngredientTemplate;
            if (origTemplate.ProductSourceType != newTemplate.ProductSourceType)
            {
                // Confirming clears the target's product sources before the save, while declining
                // cancels the finish.
                if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_IngredientDifferentTemplateProductSourceSetting) is true)
                {
                    CopyContext.TargetEntity.ProductSources.Clear();
                }
                else
                    return false;
            }
        }

        // A reason for change is asked for only when copying into an existing ingredient, the ask
        // setting is on and at least one of the three audit-trail categories is enabled.
        // Cancelling the dialog cancels the finish.
        if(CopyContext.CopyMethod == CopyMethod.CopyToExisting && _applicationSettings.IngredientAuditTrailAskReasonForChange)
        {
            if(_applicationSettings.IngredientAuditTrailAnalysisValues || _applicationSettings.IngredientAuditTrailParameters || _applicationSettings.IngredientAuditTrailProductionParameters)
            {
                var reasonViewModel = new ReasonForChangeViewModel(ReasonForChange);
                if (!await DialogProvider.ShowDialog(reasonViewModel, this))
                    return false;

                CopyContext.TargetEntity.ReasonForChange = ReasonForChange.ReasonForChange;
            }
        }

        // The source id and a JSON copy argument built from the context's CopyIngredientArgument
        // are sent along with the target entity.
        var response = await ExecuteFunction(NorrorelApiFunction.SaveCopy, CopyContext.TargetEntity,
               new FunctionArgument().WithInt(CopyContext.SourceEntity.Id).WithJsonObject(
                GenericCopyArgument.Create(CopyContext.CopyArgument as CopyIngredientArgument)));

        if (!response.Success)
        {
            // The server's failure reason is shown as a translate token in Errors.
            Errors.Add((NorrorelTranslateToken)response.ReasonFailure);
            return false;
        }


        return true;
    }

    public NorrorelTranslateToken GoToFinishButtonText
    {
        // The button that jumps to this step is labelled with this step's own display token.
        get { return DisplayToken; }
    }

    public NorrorelTranslateToken FinishButtonText
    {
        get
        {
            // Both SaveAs variants show a Save button, and every other copy method shows the Copy
            // label.
            if (CopyContext.CopyMethod.IsIn([CopyMethod.SaveAs, CopyMethod.SaveAsCustomerSpecific]))
                return NorrorelTranslateToken.Button_Save;

            return BestmixToken.UiLabel_Copy;
        }
    }

    /// <summary>
    /// Never lets the wizard finish early; the user has to finish from this step.
    /// </summary>
    public bool FinishFast => false;
}
