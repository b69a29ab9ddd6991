/*
 * Provides the general tab of the packaging material editor, holding measure, weight, weight unit,
 * optional status and a read-only template field. The weight the user enters is converted into a
 * base-unit weight on the entity. Initialization runs only once per instance, and it builds the
 * unit converter before the form because the weight setters use it. The form is rebuilt after each
 * entity refresh, and it applies field settings taken from the parent edit view model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.Extensions;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Core;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Packaging
{
  public class PackagingMaterialGeneralViewModel : EditViewModelPartBase<PackagingMaterial>
  {
    private int _initialized;
    private UnitConverter _unitConverter;
    private NorrorelFormContext<PackagingMaterial> _generalFormContext;

    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Navigation_General;

    public PackagingMaterialEditViewModel PackagingMaterialEditViewModel => ParentViewModel as PackagingMaterialEditViewModel;

    public NorrorelFormContext<PackagingMaterial> GeneralFormContext
    {
      get { return _generalFormContext; }
      set
      {
        if (Equals(_generalFormContext, value)) return;
        _generalFormContext = value;
        OnPropertyChanged(nameof(GeneralFormContext));
      }
    }

    public override async Task OnInitialized()
    {
      // Exchange stores 1 and returns the previous value, so any later or concurrent call sees 1
      // and returns. The flag is never reset.
      if (Interlocked.Exchange(ref _initialized, 1) == 1)
        return;

      // The converter must exist before the form is built, because SetWeight uses it whenever the
      // weight or the unit changes.
      _unitConverter = await UnitConverterFactory.BuildUnitConverter(new BestmixSharedBusinessServices(SharedBusinessServices));

      await base.OnInitialized();

      await CreateAndSetGeneralFormContext();
    }

    private async Task CreateAndSetGeneralFormContext()
    {
      var ctx = new NorrorelFormContext<PackagingMaterial>(this);
      var appSettings = new ApplicationSettings(ApplicationServices.ClientContext);

      // Falls back to 4 decimals when the user setting is absent.
      var compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;

      var measures = (await ApiClient.GetListObjects<ListMeasure>()).Where(x => x.HasReadPermission);
      // Only weight units the user can read are offered, because the entered value is converted as
      // a weight.
      var units = (await ApiClient.GetListObjects<ListUnit>()).Where(x => x.DomainSubTypeName == BestmixUnitType.WeightUnit.Name && x.HasReadPermission);

      ctx.AddFieldForeignKeyLookup(this, BestmixDomainType.Measure.TranslateToken, x => x.Measure, measures).WithKey(FormFieldKeys.PackagingMaterialFormFieldKey.Measure);
      
      // The field edits VisualWeight, and each change also writes the converted base-unit value to
      // Weight.
      ctx.AddFieldNumeric(BestmixToken.Field_Weight, x => x.VisualWeight, DisplayWidth.Std, arg => SetWeight(arg)).WithNumberOfDecimals(compositionDecimals).WithKey(FormFieldKeys.PackagingMaterialFormFieldKey.Weight);
      // Changing the unit recomputes Weight from the unchanged VisualWeight, using the entity's
      // WeightUnitId at the time of the call.
      ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_WeightUnit, x => x.WeightUnit, units, additionalOnSelectItemChanged: SetWeightAfterUnitChange).WithKey(FormFieldKeys.PackagingMaterialFormFieldKey.WeightUnit);

      if (appSettings.UseStatuses)
      {
        // Only statuses for the packaging material domain type are listed, ordered by Sequence.
        var statuses = (await ApiClient.GetListObjects<ListStatus>(ApiFilter.ForField("ForDomainTypeName", BestmixDomainType.PackagingMaterial.Name))).OrderBy(x => x.Sequence);
        ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Status, x => x.Status, statuses).WithKey(FormFieldKeys.PackagingMaterialFormFieldKey.Status);
      }

      ctx.AddFieldText(BestmixToken.Field_Template, x => x.PackagingMaterialTemplate, DisplayWidth.Std).WithIsOneWayBinding(true).WithIsReadOnly(true).WithKey(FormFieldKeys.PackagingMaterialFormFieldKey.Template);

      // Settings are applied after every keyed field has been added, so each field can be matched.
      // This call needs the parent's template to be loaded already.
      ctx.ApplyTemplateSettings(PackagingMaterialEditViewModel.GetPropertySettings());
      ctx.Entity = Entity;

      // A new context is assigned each time, and the setter's change notification lets the view
      // bind to it.
      GeneralFormContext = ctx;
    }

    private async Task SetWeightAfterUnitChange(ListUnit unit)
    {
      await SetWeight(Entity.VisualWeight);
    }

    private Task SetWeight(double? arg)
    {
      // Weight holds the value in the base unit, converted from the entered value using the
      // entity's current weight unit.
      Entity.Weight = _unitConverter.ConvertValueFromUnitToBase(arg, Entity.WeightUnitId);
      return Task.CompletedTask;
    }

    protected override async Task OnAfterEntityRefresh()
    {
      await base.OnAfterEntityRefresh();
      // The form is rebuilt so that its lookups and entity binding follow the refreshed entity.
      await CreateAndSetGeneralFormContext();
    }

    /// <summary>
    /// Validates the fields bound in both the parent's header form and this tab's form. The cast
    /// requires the parent to implement IHasHeaderFormContext.
    /// </summary>
    public override List<string> GetFieldsForValidation() => GetBoundFields(((IHasHeaderFormContext)ParentViewModel).HeaderFormContext, GeneralFormContext);
  }
}
