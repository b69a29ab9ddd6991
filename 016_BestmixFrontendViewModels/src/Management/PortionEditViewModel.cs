using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Validators;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Management
{
    /// <summary>
    /// Edit screen for a Portion whose quantity is defined by exactly one of three options: an
    /// explicit weight with a unit, the total weight of the recipe, or the quantity of the
    /// reference nutrient. Three computed flags derive from the entity which inputs are enabled.
    /// The form fields read these flags dynamically. Each change handler sets its own value, clears
    /// the competing options, and then re-raises all three flags so the form re-evaluates. Opening
    /// an entity resets the tab, and the validator is created only after the base opening has
    /// finished.
    /// </summary>
    public class PortionEditViewModel : EditViewModelBase<Portion>
    {
        /// <summary>
        /// Tab selected whenever an entity is opened.
        /// </summary>
        public const int TabIndexGeneral = 0;

        private int _selectedTabIndex;

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value)
                    return;

                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Weight input is enabled only while neither checkbox is ticked.
        /// </summary>
        public bool IsPortionWeightEnabled => !Entity.UseQuantityOfReferenceNutrient && !Entity.UseTotalWeight;
        /// <summary>
        /// Disabled as soon as any weight is entered, e.g. PortionWeight 250 disables this checkbox
        /// until the weight is cleared to null.
        /// </summary>
        public bool IsUseTotalWeightOfRecipeEnabled => Entity.PortionWeight is null && !Entity.UseQuantityOfReferenceNutrient;
        public bool IsUseQuantityOfRefNutrientEnabled => Entity.PortionWeight is null && !Entity.UseTotalWeight;

        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Portion> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);

            // All units are fetched; the filter below limits the lookup to weight or volume units
            // by joining two equality conditions with Or.
            IList<ListUnit> units = await ApiClient.GetListObjects<ListUnit>();

            NorrorelFilter<ListUnit> unitFilter = new(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixUnitType.WeightUnit.Name);
            unitFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixUnitType.VolumeUnit.Name);

            formContext
                .AddFieldNumeric(BestmixToken.Field_Weight, x => x.PortionWeight, DisplayWidth.Width150, OnPortionWeightChanged)
                .WithDynamicIsEnabled(() => IsPortionWeightEnabled)
                .WithDynamicIsRequired(() => IsPortionWeightEnabled);

            // Unit follows exactly the same enabled and required rule as the weight, so the two
            // are always required together.
            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Unit, x => x.Unit, units, unitFilter)
                .WithDynamicIsEnabled(() => IsPortionWeightEnabled)
                .WithDynamicIsRequired(() => IsPortionWeightEnabled);

            formContext
                .AddFieldCheckBox(BestmixToken.UiLabel_UseTotalQuantityOfRecipe, x => x.UseTotalWeight, OnUseTotalQuantityOfRecipeChanged)
                .WithDynamicIsEnabled(() => IsUseTotalWeightOfRecipeEnabled);

            formContext
                .AddFieldCheckBox(BestmixToken.UiLabel_UseQuantityOfRefNutrient, x => x.UseQuantityOfReferenceNutrient, OnUseQuantityOfRefNutrientChanged)
                .WithDynamicIsEnabled(() => IsUseQuantityOfRefNutrientEnabled);
        }

        public override async Task OnAfterEntityOpened()
        {
            // Raised before base opening so bound enabled states reflect the newly loaded entity.
            NotifyPropertiesChanged();
            SelectedTabIndex = TabIndexGeneral;

            await base.OnAfterEntityOpened();

            // Created after base opening finishes, replacing any validator from a previously
            // opened entity.
            Validator = new PortionValidator(this);
        }

        private async Task OnPortionWeightChanged(double? portionWeight)
        {
            Entity.PortionWeight = portionWeight;
            // Any weight edit unticks both checkboxes, including clearing it to null, which
            // re-enables both of them.
            Entity.UseQuantityOfReferenceNutrient = false;
            Entity.UseTotalWeight = false;

            NotifyPropertiesChanged();

            await Task.CompletedTask;
        }

        private async Task OnUseTotalQuantityOfRecipeChanged(bool useTotalQuantity)
        {
            Entity.UseTotalWeight = useTotalQuantity;

            // Unticking changes nothing else; weight and unit stay empty, so the weight field
            // becomes enabled again unless the reference-nutrient option is ticked.
            if (useTotalQuantity)
            {
                Entity.UseQuantityOfReferenceNutrient = false;
                Entity.PortionWeight = null;
                // Unit is cleared through the framework's SetForeignKey function, passing the
                // UnitId property name and a null id.
                await ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithString(nameof(Entity.UnitId)).WithInt(null));
            }

            NotifyPropertiesChanged();
            await Task.CompletedTask;
        }

        private async Task OnUseQuantityOfRefNutrientChanged(bool useRefNutrientQuantity)
        {
            Entity.UseQuantityOfReferenceNutrient = useRefNutrientQuantity;

            if (useRefNutrientQuantity)
            {
                Entity.UseTotalWeight = false;
                Entity.PortionWeight = null;
                // Same unit clearing as for the total-weight option, keeping the weight and its
                // unit empty while this option is ticked.
                await ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithString(nameof(Entity.UnitId)).WithInt(null));
            }

            NotifyPropertiesChanged();
            await Task.CompletedTask;
        }

        /// <summary>
        /// All three flags are raised together because each depends on two entity fields that the
        /// handlers change jointly.
        /// </summary>
        private void NotifyPropertiesChanged()
        {
            NotifyOfPropertyChange(nameof(IsUseTotalWeightOfRecipeEnabled));
            NotifyOfPropertyChange(nameof(IsPortionWeightEnabled));
            NotifyOfPropertyChange(nameof(IsUseQuantityOfRefNutrientEnabled));
        }
    }
}
