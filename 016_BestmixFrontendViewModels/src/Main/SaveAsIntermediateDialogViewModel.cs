/*
 * Offers saving an edited entity either as new or as new customer-specific. The domain type of the
 * parent's entity is resolved once in the constructor. Both buttons lead to CreateNewSaveAsWizard.
 * That method looks up the working data set's customer and checks permissions only in the
 * customer-specific case. It then either closes the dialog and runs the callback, dropping its
 * references, or shows a warning and keeps the dialog open.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.DomainObjects;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main
{
  /// <summary>The save as intermediate dialog view model (as new / as customer specific)</summary>
  /// <seealso cref="ButtonBarDialogViewModelBase" />
  public class SaveAsIntermediateDialogViewModel<T> : ButtonBarDialogViewModelBase where T: class, IEditViewModel
  {
    /// <summary>
    /// Serves as the owner of the permission warning box and is set to null once the save callback
    /// has run.
    /// </summary>
    private T? _parentViewModel;
    private readonly NorrorelDomainType _domainType;
    /// <summary>
    /// Set to null after its single successful run.
    /// </summary>
    private Func<bool, Task>? _saveAsCallback;

    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.UILabel_Save;

    public bool CanSaveAsNew { get; }

    public bool CanSaveAsNewCustomerSpecific { get; }

    public SaveAsIntermediateDialogViewModel(T parentViewModel, Func<bool, Task>? saveAsCallback, bool canSaveAsNew, bool canSaveAsNewCustomerSpecific)
    {
      _saveAsCallback = saveAsCallback;
      Icon = NorrorelImage.SaveAs;
      _parentViewModel = parentViewModel;
      // The parent must implement IHasEntity and its Entity must implement IMapsToDomainType;
      // otherwise the casts throw InvalidCastException during construction.
      _domainType = ((IMapsToDomainType)((IHasEntity)parentViewModel).Entity).GetMappedDomainType();
      CanSaveAsNew = canSaveAsNew;
      CanSaveAsNewCustomerSpecific = canSaveAsNewCustomerSpecific;
      Buttons = CreateButtons();
    }
    
    private NorrorelMenuItemCollection CreateButtons()
    {
      var buttons = new NorrorelMenuItemCollection();
      
      // Both buttons call the same method and differ only in the customer-specific flag; their
      // availability follows the Can* flags fixed at construction.
      buttons.Add(new NorrorelMenuButton(
        token: NorrorelTranslateToken.UILabel_AsNew,
        image: NorrorelImage.CreateNew,
        CommandBuilder.CreateAsync(() => CreateNewSaveAsWizard(false)),
        () => CanSaveAsNew));

      buttons.Add(new NorrorelMenuButton(
        NorrorelTranslateToken.UILabel_AsCustomerSpecific,
        BestmixImage.CreateCustomerSpecific,
        CommandBuilder.CreateAsync(() => CreateNewSaveAsWizard(true)),
        () => CanSaveAsNewCustomerSpecific));

      return buttons;
    }

    /// <summary>
    /// Can user create entity with specific customer.
    /// </summary>
    /// <param name="listCustomer">The list customer.</param>
    /// <returns>True if and only if can user create entity with specific customer.</returns>
    private bool CanUserCreateEntityWithSpecificCustomer(ListCustomer listCustomer)
    {
      // Ids of -1 or below count as no customer and pass without a check. For example, Id -1
      // returns true, while Id 0 goes through the permission query.
      if (listCustomer.Id > -1)
      {
        // The customer id is matched as a string against the CustomerId security property of the
        // resolved domain type.
        return Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(
          foreignObject: listCustomer,
          domainType: _domainType,
          securityPropertyName: nameof(Norrorel.Framework.DomainObjectInterfaces.IHasCustomerId.CustomerId),
          securityPropertyValue: listCustomer.Id.ToString(),
          minimumRequiredPermission: EntityPermission.Update,
          specificVersionsToCheck:
            [
              PermissionVersions.HasCustomerPermissionVersion.Customer.Name
            ]);
      }
      else
      {
        return true;
      }
    }

    /// <summary>Create new save as wizard.</summary>
    /// <param name="isCustomerSpecific">if set to <c>true</c> [is customer specific].</param>
    /// <returns>A <see cref="Task" /> representing the asynchronous operation.</returns>
    private async Task CreateNewSaveAsWizard(bool isCustomerSpecific)
    {
      // The customer comes from a working data set built on the client context, not from the
      // parent's entity.
      var workData = new WorkingDataSet(ClientContext);
      var listCustomer = ApiClient.ListObjectCache.Get<ListCustomer>(id: workData.CustomerId);

      // Because of short-circuiting, a plain save-as-new never runs the customer permission check.
      if (!isCustomerSpecific || CanUserCreateEntityWithSpecificCustomer(listCustomer))
      {
        await TryCloseAsync(null);
        // The dialog is already closed when the callback starts, so the callback runs outside it.
        await _saveAsCallback!(isCustomerSpecific);
        _parentViewModel = null;
        _saveAsCallback = null;
      }
      else
      {
        // On denial the dialog stays open, so the user can pick the other option or cancel.
        DialogProvider.ShowMessageBox(
          _parentViewModel,
          BestmixToken.MsgBox_NoCreatePermissionsForSpecificCustomer.WithParams(listCustomer.Code, listCustomer.DescriptionOrNoDescription),
          BestmixToken.MsgBox_NoPermissions,
          MsgBoxButton.OK,
          MsgBoxImage.Warning);
      }
    }
  }
}
