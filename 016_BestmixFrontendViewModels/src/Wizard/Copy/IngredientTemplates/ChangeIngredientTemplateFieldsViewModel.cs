/*
 * Validates the edited ingredient template, then runs the copy. When copying onto an existing
 * template whose product source type differs from the source, it first asks the user and queues
 * removal of the target's product sources. Any refusal or failure leaves the wizard on this page
 * by returning false.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.IngredientTemplates;

[UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
public class ChangeIngredientTemplateFieldsViewModel : ChangeEntityFieldsViewModel<IngredientTemplate>
{
    public ChangeIngredientTemplateFieldsViewModel(CopyContext<IngredientTemplate> copyContext) : base(copyContext)
    {
    }

    public override async Task<bool> OnFinish()
    {
        if (!await ValidateEntity())
            return false;

        if (CopyContext.CopyMethod == CopyMethod.CopyToExisting)
        {
            // The source is read as a list object and the target is fetched in full, so their
            // ProductSourceType values can be compared.
            var listResponse = (ListIngredientTemplate)CopyContext.SourceEntity!;
            var templateTo = await ApiClient.Get<IngredientTemplate>(CopyContext.TargetEntity.Id);
            if (listResponse.ProductSourceType != templateTo.ProductSourceType)
            {
                if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_TemplateDifferentTemplateProductSourceSetting) == true)
                {
                    // The removal is only queued on the backend and is not awaited to completion
                    // before the copy runs.
                    await QueuedBackendClient.EnqueueFunction(BestmixDomainType.Ingredient, ApiFunction.IngredientRemoveProductSourcesForTemplate, new FunctionArgument().WithInt(CopyContext.TargetEntity.Id));
                }
                else
                {
                    return false;
                }
            }
        }
        var copyResult = await ExecuteCopy();
        if (!copyResult.Success)
        {
            // A failed copy reports its reason as a translate token on the page's error list.
            Errors.Add((NorrorelTranslateToken)copyResult.ReasonFailure!);
            return false;
        }
        return true;
    }
}
