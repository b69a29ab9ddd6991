/*
 * Creates a new templated entity through a create-dialog view model on behalf of an overview view
 * model. The overview supplies the template id, current folder, customer flags, wait cursor, busy
 * state and dialog provider. The helper builds the dialog model and lets it prepare the entity
 * while the overview is busy. It then shows the dialog and hands back the entity only when the
 * window reports success.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Main.IngredientPricelists;
using System.Linq.Dynamic.Core;

namespace Bestmix.Frontend.ViewModels.Main
{
    public class HasTemplateOverviewViewModelHelper<TListEntity, TEntity, TListEntityTemplate, TEntityCreateDialogViewModel>
        where TListEntity : class, IListObject, new()
        where TEntity : DomainObjectWithCodeDescFolder, IHasTemplate, new ()
        where TListEntityTemplate : class, IListObjectWithCodeDesc, new()
        where TEntityCreateDialogViewModel : class, IEntityCreateDialogViewModel<TEntity>, new()

    {
        private HasTemplateOverviewViewModel<TListEntity, TEntity, TListEntityTemplate> _baseOverviewModel;
        /// <summary>
        /// Keeps the overview it serves. Each create call reads that overview's state at call time,
        /// so the helper follows later changes to the template, folder or customer flags.
        /// </summary>
        public HasTemplateOverviewViewModelHelper(HasTemplateOverviewViewModel<TListEntity, TEntity, TListEntityTemplate> baseOverviewModel)
        {
            _baseOverviewModel = baseOverviewModel;
        }

        public async Task<TEntity> CreateNewEntity(NorrorelDomainSubType subtype)
        {
          
            TEntityCreateDialogViewModel createDialog;
            // The dialog model is prepared inside the wait cursor and busy indicator. Both are
            // disposed before the window is shown, so the overview is not left busy while the
            // dialog is open.
            using (_baseOverviewModel.WaitCursor.CreateWaitCursor())
            {
                using (new BusyIndicator(_baseOverviewModel))
                {
                    createDialog = new ();
                    await createDialog.CreateNew(subtype, _baseOverviewModel.TemplateId, _baseOverviewModel.CurrentFolderId, _baseOverviewModel.IsCustomerSpecific, _baseOverviewModel.IsCustomerEnabled);
                }
              
            }

            // Returns the dialog's entity when ShowWindow yields true. Any other result gives
            // default, which is null because TEntity is a class.
            return await _baseOverviewModel.DialogProvider.ShowWindow(createDialog, true, _baseOverviewModel) ? createDialog.Entity : default;
        }


    }
}
