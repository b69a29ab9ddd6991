/*
 * Extends the change-code dialog's uniqueness check for ingredients by running the base check
 * first. For an ingredient whose CustomerId is -1, it then looks up name-system codes that
 * conflict with the proposed code and records a field error if any are found.
 */
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;

using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    [UseViewFrom(typeof(ChangeCodeDialogViewModel<>))]
    public class IngredientChangeCodeDialogViewModel<TEntity> : ChangeCodeDialogViewModel<TEntity>
        where TEntity : class, IDomainObject
    {
        public IngredientChangeCodeDialogViewModel(INorrorelViewModel parent, NorrorelImage overrideImage = null) : base(parent, overrideImage)
        {
        }

        protected override async Task<bool> ValidateUnicity()
        {
            var isValid = await base.ValidateUnicity();
            // A base failure returns immediately, so the helper is never created or initialized in
            // that case.
            if (!isValid)
            {
                return false;
            }

            // The "as" cast yields null for any entity that isn't an Ingredient, and such entities
            // pass with only the base check.
            var domainObject = Entity as Ingredient;
            // Base de client uniquement
            if (domainObject is not null && domainObject.CustomerId == -1)
            {
                var helper = new NameSystemUnicityHelper(SharedBusinessServices);
                // Init is awaited before the helper is queried for conflicts.
                await helper.Init();

                var conflictingNameSystem = helper.GetConflictingNameSystemCodes(NewCode, ((DomainObject)domainObject).Id);
                if (!conflictingNameSystem.IsNullOrEmpty())
                {
                    // The error is attached to NewCode, and the returned false marks the code as
                    // rejected.
                    FieldErrors.AddError(this, nameof(NewCode), helper.GetParametrizedErrorToken(NewCode, false, conflictingNameSystem));
                    return false;
                }
            }

            return true;
        }
    }
}
