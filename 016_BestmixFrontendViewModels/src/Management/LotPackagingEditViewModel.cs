/*
 * Provides the edit form for a lot packaging record. Opening attaches a validator, and the header
 * form gains a required size field with two decimals plus a unit lookup that leaves out currency
 * units. Each size edit runs the SetSize function on the entity, and saving waits for that call
 * while it is still pending.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Management;

public class LotPackagingEditViewModel : EditViewModelBase<LotPackaging>
{
    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();
        Validator = new LotPackagingValidator(this);
    }

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<LotPackaging> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);

        formContext
            .AddFieldNumeric(BestmixToken.Field_Size, x => x.VisualSize, DisplayWidth.Auto,
                onFieldUserEdited: OnVisualSizeEdited)
            .WithIsRequired()
            .WithNumberOfDecimals(2);

        var units = (await ApiClient.GetListObjects<ListUnit>())
            .Where(x => x.UnitType != BestmixUnitType.CurrencyUnit);

        formContext
            .AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Unit, x => x.Unit, units);
    }

    private System.Threading.Tasks.Task? _setSizeTask;

    /// <summary>
    /// The task is kept in a field so OnBeforeEntitySave can tell whether the latest size call is
    /// still running.
    /// </summary>
    private System.Threading.Tasks.Task OnVisualSizeEdited(double? arg)
    {
        _setSizeTask = ExecuteFunction(ApiFunction.SetSize, Entity,
            new FunctionArgument().WithDouble(arg));
        return _setSizeTask;
    }

    public override async Task<bool> OnBeforeEntitySave()
    {
        // Only a task in WaitingForActivation is awaited. A finished task, or null when size was
        // never edited, goes straight to the base save.
        if (_setSizeTask?.Status == TaskStatus.WaitingForActivation)
        {
            await _setSizeTask;
        }

        return await base.OnBeforeEntitySave();
    }

    public override HashSet<string>? ValidationFieldNamesToExclude =>
        new HashSet<string> { "VisualSize" };
}
