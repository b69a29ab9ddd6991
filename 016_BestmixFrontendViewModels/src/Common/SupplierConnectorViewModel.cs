using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Main;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common;

/// <summary>
/// ViewModelPart for creating a supplier connector with a simple supplier / branding form context
/// </summary>
public class SupplierConnectorViewModel<TEntity> : EditViewModelPartBase<TEntity>
      where TEntity : class, IDomainObject, IHasSupplier, new()
{
      #region properties

      public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ContactInfo;

      /// <summary>
      /// Can the user create a new supplier
      /// </summary>
      public bool CanCreateSupplier => Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Supplier, EntityPermission.Create);

      /// <summary>
      /// Can the user update a supplier
      /// </summary>
      public bool CanUpdateSupplier => Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Supplier, EntityPermission.Update);

      /// <summary>
      /// Can the user read a supplier
      /// </summary>
      public bool CanReadSupplier => Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Supplier, EntityPermission.Read);

      private NorrorelFormContext<TEntity> formContext;

      /// <summary>
      /// Formcontext for choosing/updating the supplier - branding for the given entity
      /// </summary>
      public NorrorelFormContext<TEntity> SupplierFormContext
      {
            get => formContext;
            set
            {
                  if (Equals(formContext, value)) { return; }
                  formContext = value;
                  OnPropertyChanged(nameof(SupplierFormContext));
            }
      }

      #endregion

      #region initialize

      /// <summary>
      /// The form context is built after base initialisation, since its delegates read Entity.
      /// </summary>
      public override async Task OnInitialized()
      {
            await base.OnInitialized();

            var supplierFormContext = new NorrorelFormContext<TEntity>(null);

            // Entity is handed in as a delegate so the form always works on the current entity,
            // even if it is replaced after this point.
            CommonFormContexts.ExtendFormContextForSupplier<TEntity>(supplierFormContext, () => Entity, () => false, UpdateWorkingCopy, UpdateWorkingCopy);
            // The dynamic entity is also read lazily for the same reason.
            supplierFormContext.DynamicEntity = () => Entity;

            SupplierFormContext = supplierFormContext;
      }

      #endregion

      #region format methods

      /// <summary>
      /// update the working copy of the entity with new data
      /// </summary>
      public async Task UpdateWorkingCopy(string arg)
      {
            await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
      }

      /// <summary>
      /// update the working copy of the entity with new data
      /// </summary>
      private async Task UpdateWorkingCopy()
      {
            await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
      }

      #endregion

      #region methods

      /// <summary>
      /// Method to execute: Create a new supplier
      /// </summary>
      public async Task CreateSupplier()
      {
            // The working copy is saved first so the dialog starts from the latest edits on
            // Entity.
            await UpdateWorkingCopy();

            var createViewModel = new SupplierCreateDialogViewModel(Entity);
            // The create and update dialogs open as separate windows owned by this panel; choosing
            // a supplier uses a dialog instead.
            await DialogProvider.ShowWindow(createViewModel, true, this);
      }

      /// <summary>
      /// Method to execute: update supplier with the one stored in entity
      /// </summary>
      public async Task UpdateSupplier()
      {
            // Saved first for the same reason as when creating a supplier.
            await UpdateWorkingCopy();

            var updateViewModel = new SupplierUpdateDialogViewModel(Entity);
            await DialogProvider.ShowWindow(updateViewModel, true, this);
      }

      /// <summary>
      /// Method to execute: show list of suppliers to choose from
      /// </summary>
      public async Task LoadSupplier()
      {
            // Unlike create and update, choosing a supplier does not save the working copy first.
            var activeSupplierList = new SupplierLoadDialogViewModel(Entity);
            await DialogProvider.ShowDialog(activeSupplierList, this);
      }

      #endregion
}
