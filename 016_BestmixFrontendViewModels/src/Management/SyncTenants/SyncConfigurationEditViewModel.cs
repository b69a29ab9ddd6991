/*
 * Edits a sync configuration whose subtype decides which child selection view model it hosts. When
 * the entity opens, a field-selection child or a filter-selection child is created to match the
 * subtype. The change flags of these children feed pending-change detection. Saving first runs the
 * child's own step, either sending the field rows to a shared function or preparing the filters,
 * and aborts before the base save if that step fails. After the entity is saved the children's
 * change flags are cleared. On close the filter child is notified.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.SyncTenants;
using Bestmix.Domain.SharedFunctions;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management.SyncTenants;

public class SyncConfigurationEditViewModel : EditViewModelBase<SyncConfiguration>
{
    /// <summary>
    /// True only when the loaded entity's subtype name equals the Field subtype name; with no
    /// entity the null-conditional yields null, so the result is false.
    /// </summary>
    public bool FieldSelectionEnabled
    {
        get => Entity?.DomainSubTypeName == BestmixSyncConfigurationSubType.Field.Name;
    }

    public bool FilterSelectionEnabled
    {
        get => Entity?.DomainSubTypeName == BestmixSyncConfigurationSubType.Filter.Name;
    }

    /// <summary>
    /// Stays null unless the entity opened with the Field subtype, which is why the members below
    /// reach it through null-conditional access.
    /// </summary>
    private ISyncConfigurationFieldSelectionViewModel _fieldSelectionViewModel;
    public ISyncConfigurationFieldSelectionViewModel FieldSelectionViewModel
    {
        get => _fieldSelectionViewModel;
        set
        {
            if (Equals(_fieldSelectionViewModel, value))
            {
                return;
            }

            _fieldSelectionViewModel = value;
            OnPropertyChanged(nameof(FieldSelectionViewModel));
        }
    }

    private ISyncConfigurationFilterSelectionViewModel _filterSelectionViewModel;
    public ISyncConfigurationFilterSelectionViewModel FilterSelectionViewModel
    {
        get => _filterSelectionViewModel;
        set
        {
            if (Equals(_filterSelectionViewModel, value))
            {
                return;
            }

            _filterSelectionViewModel = value;
            OnPropertyChanged(nameof(FilterSelectionViewModel));
        }
    }

    /// <summary>
    /// The children are built here rather than in the constructor because they need the opened
    /// Entity, and each subtype flag is checked on its own.
    /// </summary>
    public override Task OnAfterEntityOpened()
    {
        if (FieldSelectionEnabled)
        {
            FieldSelectionViewModel = new SyncConfigurationFieldSelectionViewModel(Entity);
        }

        if (FilterSelectionEnabled)
        {
            FilterSelectionViewModel = new SyncConfigurationFilterSelectionViewModel(Entity);
        }

        return base.OnAfterEntityOpened();
    }

    /// <summary>
    /// A child edit counts as pending even when the entity itself is unchanged; the base check runs
    /// only when neither child reports changes.
    /// </summary>
    public override async Task<bool> HasPendingChanges()
    {
        if ((FieldSelectionViewModel?.HasChanges ?? false) ||
            (FilterSelectionViewModel?.HasChanges ?? false))
        {
            return true;
        }
        
        return await base.HasPendingChanges();
    }

    /// <summary>
    /// Success starts false, so a configuration of neither subtype never reaches base.Save and the
    /// method returns false.
    /// </summary>
    public override async Task<bool> Save()
    {
        var success = false;

        if (FieldSelectionEnabled)
        {
            // Sends a list snapshot of all selection rows, not only the visible ones, as a
            // pass-through object; the base save runs only if the response reports Success.
            var createSyncConfigurationExclusionsResponse = await ExecuteSharedFunction(SharedFunction.CreateSyncConfigurationExclusions,
                Entity,
                new FunctionArgument().WithPassThroughObject(FieldSelectionViewModel.SyncConfigurationSelectionRows.ToList()));

            success = createSyncConfigurationExclusionsResponse.Success;
        }
        else if (FilterSelectionEnabled)
        {
            // The filter child decides whether its filters can be saved; returning false stops the
            // save.
            success = FilterSelectionViewModel.SetupFiltersForSave();
        }

        if (!success)
        {
            return false;
        }

        return await base.Save();
    }

    public override Task OnAfterEntitySaved()
    {
        FieldSelectionViewModel?.ResetChanges();
        FilterSelectionViewModel?.ResetChanges();

        return base.OnAfterEntitySaved();
    }

    /// <summary>
    /// Only the filter child gets a close notification; the field child has no such hook.
    /// </summary>
    public override Task OnBeforeEntityClosed()
    {
        FilterSelectionViewModel?.OnViewClosed();

        return base.OnBeforeEntityClosed();
    }

    public override Task CustomizeHeaderFormContext(NorrorelFormContext<SyncConfiguration> formContext)
    {
        // The field is looked up through the property expression and then removed from FormFields,
        // so the header form does not show the extended description.
        var extendedInfoField = formContext.GetField(x => x.ExtendedDescription);

        formContext.FormFields.Remove(extendedInfoField);

        formContext.AddFieldText(
            NorrorelTranslateToken.Field_Type,
            r => r.DomainSubType.DisplayValue,
            displayWidth: DisplayWidth.Medium)
            .WithIsReadOnly(true).WithIsOneWayBinding(true);

        // The visibility lambda re-reads FieldSelectionEnabled, so the checkbox follows the
        // current entity's subtype rather than a value fixed when the form was built.
        formContext.AddFieldCheckBox(NorrorelTranslateToken.Field_SyncModifiedOnly, r => r.SyncModifiedOnly)
            .WithDynamicIsVisible(() => FieldSelectionEnabled);

        return Task.CompletedTask;
    }
}
