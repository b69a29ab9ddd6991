/*
 * Adapts the generic entity-set editor to allergen sets by supplying allergen-specific setting
 * keys, shared functions and UI tokens. Its per-animal-type grid lists allergen code, description
 * and a hidden extended description. Each refresh reloads those rows from the edited set for the
 * animal type selected in the other grid, ordered by Sequence, before the base class sequences
 * them.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public class AllergenSetEditViewModel : EntitySetEditViewModelWrapper<AllergenSet, ListAllergen,
        AllergenPerSelectedAnimalTypeValue>
    {
        /// <summary>
        /// Each key is fetched or created on access, so the layout and both grids save their state
        /// under allergen-set keys rather than sharing them with other set editors.
        /// </summary>
        protected override NorrorelUserSettingKey SelectionsLayoutControlSettingKey =>
            GetOrCreateSettingsKey(UserSettingKey.AllergenSet_Edit_SelectionsLayout);

        protected override NorrorelUserSettingKey SelectionsAnimalTypesGridControlSettingKey =>
            GetOrCreateSettingsKey(UserSettingKey.AllergenSet_AnimalTypesGrid);

        protected override NorrorelUserSettingKey SelectionsPerSelectedAnimalTypesGridControlSettingKey =>
            GetOrCreateSettingsKey(UserSettingKey.AllergenSet_PerSelectedAnimalTypesGrid);

        /// <summary>
        /// Supplied to the base class, which uses them for its add, remove and copy actions on
        /// allergen values.
        /// </summary>
        protected override NorrorelSharedFunction AddPerSelectedAnimalTypeValuesFunction =>
            SharedFunction.AddPerSelectedAnimalTypeValuesForAllergenSet;

        protected override NorrorelSharedFunction RemovePerSelectedAnimalTypeValuesFunction =>
            SharedFunction.RemovePerSelectedAnimalTypeValuesForAllergenSet;

        protected override NorrorelSharedFunction CopyEntitiesToSelectedAnimalTypesFunction =>
            SharedFunction.CopyAllergensToSelectedAnimalTypes;

        /// <summary>
        /// Token order follows the EntitySetWrapperData parameters: add label, remove button,
        /// remove prompt text and title, copy button, copy-from label, then move up and move down
        /// buttons.
        /// </summary>
        public AllergenSetEditViewModel() : base(new EntitySetWrapperData(
            BestmixToken.UiLabel_AddAllergen,
            BestmixToken.Button_RemoveAllergens,
            BestmixToken.MsgBox_RemoveSelectedAllergens,
            BestmixToken.MsgBox_RemoveSelectedAllergensTitle,
            BestmixToken.Button_CopyAllergens,
            BestmixToken.UiLabel_CopyAllergensFromAnimalType,
            BestmixToken.Button_MoveAllergensUp,
            BestmixToken.Button_MoveAllergensDown))
        {
        }

        protected override Task SetPerSelectedAnimalTypesContextFields(NorrorelGridContext<AllergenPerSelectedAnimalTypeValue> ctx)
        {
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Allergen.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Allergen.DescriptionText);
            // Registered like the other columns but hidden by default.
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Allergen.ExtendedDescriptionText)
                .WithIsVisible(false);
            // Fields are added synchronously, so an already completed task is returned.
            return Task.CompletedTask;
        }

        protected override void RefreshPerSelectedAnimalTypesGridCtx()
        {
            // An animal type must be selected, because SelectedItem.Id is read for each value
            // while the collection constructor runs the query. Example: values with Sequence 3, 1
            // and 2 for that type end up in the order 1, 2, 3.
            PerSelectedAnimalTypeValues = new NorrorelObservableCollection<AllergenPerSelectedAnimalTypeValue>(Entity
                .AllergenPerSelectedAnimalTypeValues
                .Where(x => x.AnimalTypeId == AnimalTypesGridContext.SelectedItem.Id)
                .OrderBy(x => x.Sequence));
            // Called only after the new collection is assigned, so the base class orders and
            // sequences the rows that were just loaded.
            OrderCtxItemsAndSetSequencer();
        }
    }
}
