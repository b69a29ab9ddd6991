/*
 * Edit screen for Unit entities. It attaches a UnitValidator after an entity opens and builds
 * header fields for unit type, factor, base unit and weight base. Editing the factor pushes the
 * entity through UpdateWorkingCopy.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Business.Validators;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Management
{
  public class UnitEditViewModel : EditViewModelBase<Unit>
  {
    public override async Task OnAfterEntityOpened()
    {
      await base.OnAfterEntityOpened();

      // The validator is set only after the base open step has completed.
      Validator = new UnitValidator(this);
    }

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Unit> formContext)
    {
      await base.CustomizeHeaderFormContext(formContext);

      formContext
        .AddFieldText(BestmixToken.Field_UnitType, u => u.DomainSubType.DisplayValue, DisplayWidth.W4, null, null)
        .WithIsReadOnly(true)
        .WithIsOneWayBinding(true);

      // The factor is required, but it is read-only while the entity is the base unit. The lambda
      // re-reads Entity on each evaluation.
      formContext
        .AddFieldNumeric(NorrorelTranslateToken.Field_Factor, x => x.Factor, DisplayWidth.W4, OnFactorEdited, null)
        .WithIsRequired(true).DynamicIsReadOnly = () => Entity.IsBaseUnit;

      formContext
        .AddFieldCheckBox(BestmixToken.Field_BaseUnit, x => x.IsBaseUnit, null)
        .WithIsReadOnly(true);

      var useWeightBaseDialogCommand = FieldInformationDialogViewModel.CreateDialogCommand(Image, BestmixToken.Use_Weight_BaseInfoTitle, BestmixToken.Use_Weight_Base, this);

      // This read-only flag is computed once, when the form is built, so the weight-base choice is
      // editable only on new units.
      formContext
        .AddFieldCheckBox(BestmixToken.Field_UseWeightBase, x => x.UseWeightBase, null)
        .WithIsReadOnly(!IsNewlyCreatedEntity)
        .WithInformationTokenDialogCommand(useWeightBaseDialogCommand);
    }

    /// <summary>
    /// The edited value is ignored. The whole Entity is sent instead.
    /// </summary>
    private async Task OnFactorEdited(double? arg)
    {
      await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
    }
  }
}
