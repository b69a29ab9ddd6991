/*
 * Applies the same entity-set editor wiring to claim sets, with claim-specific setting keys, add,
 * remove and copy shared functions, and claim tokens for buttons and prompts. The per-animal-type
 * grid shows each claim's code and description, with the extended description hidden. It is
 * rebuilt from the edited set for the selected animal type, ordered by Sequence.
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
    public class ClaimSetEditViewModel : EntitySetEditViewModelWrapper<ClaimSet, ListClaim,
        ClaimPerSelectedAnimalTypeValue>
    {
        /// <summary>
        /// Keys are created on first use, so claim-set layouts persist apart from the allergen-set
        /// editor's.
        /// </summary>
        protected override NorrorelUserSettingKey SelectionsLayoutControlSettingKey =>
            GetOrCreateSettingsKey(UserSettingKey.ClaimSet_Edit_SelectionsLayout);

        protected override NorrorelUserSettingKey SelectionsAnimalTypesGridControlSettingKey =>
            GetOrCreateSettingsKey(UserSettingKey.ClaimSet_AnimalTypesGrid);

        protected override NorrorelUserSettingKey SelectionsPerSelectedAnimalTypesGridControlSettingKey =>
            GetOrCreateSettingsKey(UserSettingKey.ClaimSet_PerSelectedAnimalTypesGrid);

        /// <summary>
        /// Handed to the base class for the add, remove and copy actions on claim values.
        /// </summary>
        protected override NorrorelSharedFunction AddPerSelectedAnimalTypeValuesFunction =>
            SharedFunction.AddPerSelectedAnimalTypeValuesForClaimSet;

        protected override NorrorelSharedFunction RemovePerSelectedAnimalTypeValuesFunction =>
            SharedFunction.RemovePerSelectedAnimalTypeValuesForClaimSet;

        protected override NorrorelSharedFunction CopyEntitiesToSelectedAnimalTypesFunction =>
            SharedFunction.CopyClaimsToSelectedAnimalTypes;

        /// <summary>
        /// Token order matches the wrapper data parameters: add label, remove button, remove prompt
        /// and title, copy button and label, then move up and move down buttons.
        /// </summary>
        public ClaimSetEditViewModel() : base(new EntitySetWrapperData(
            BestmixToken.UiLabel_AddClaim,
            BestmixToken.Button_RemoveClaims,
            BestmixToken.MsgBox_RemoveSelectedClaims,
            BestmixToken.MsgBox_RemoveSelectedClaimsTitle,
            BestmixToken.Button_CopyClaims,
            BestmixToken.UiLabel_CopyClaimsFromAnimalType,
            BestmixToken.Button_MoveClaimsUp,
            BestmixToken.Button_MoveClaimsDown))
        {
        }

        protected override Task SetPerSelectedAnimalTypesContextFields(
            NorrorelGridContext<ClaimPerSelectedAnimalTypeValue> ctx)
        {
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Claim.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Claim.DescriptionText);
            // The extended description column exists but starts hidden.
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Claim.ExtendedDescriptionText)
                .WithIsVisible(false);
            return Task.CompletedTask;
        }

        protected override void RefreshPerSelectedAnimalTypesGridCtx()
        {
            // Requires a selected animal type, since its Id is read while the query is enumerated.
            // Rows keep Sequence order, for example 2, 5, 1 becomes 1, 2, 5.
            PerSelectedAnimalTypeValues = new NorrorelObservableCollection<ClaimPerSelectedAnimalTypeValue>(Entity
                .ClaimPerSelectedAnimalTypeValues
                .Where(x => x.AnimalTypeId == AnimalTypesGridContext.SelectedItem.Id)
                .OrderBy(x => x.Sequence));
            // Must follow the assignment so that ordering and sequencing act on the rebuilt
            // collection.
            OrderCtxItemsAndSetSequencer();
        }
    }
}
