/*
 * Adds one color editor to the AlternativeSet edit screen's header form, bound to the entity's
 * ColorObject at normal width.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Management;

public class AlternativeSetEditViewModel : EditViewModelBase<AlternativeSet>
{
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<AlternativeSet> formContext)
    {
        formContext.AddFieldColorEdit(
            BestmixToken.UILabel_Color,
            x => x.ColorObject,
            DisplayWidth.Normal300,
            null,
            null);
        // Awaiting an already completed task only satisfies the async signature, since adding the
        // field involves no asynchronous work.
        await Task.FromResult(true);
    }
}
