using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Autofac;
using Bestmix.Business.Extensions;
using Bestmix.Business.Validators;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main;


/// <summary>
/// Edit view for an existing or new supplier, with a General tab and a Contact info tab that each
/// report validation errors per tab.
/// </summary>
public class SupplierEditViewModel :
    EditViewModelBase<Supplier>,
    IHasTabIndexValidation
{
    private INorrorelFormContext _contactInfoFormContext;
    /// <summary>
    /// These indices must match the tab order in the view, because GetFieldsOnTab maps each index
    /// to its form context.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabIndexContactInfo = 1;
    public INorrorelFormContext ContactInfoFormContext
    {
        get => _contactInfoFormContext;
        set
        {
            if (Equals(_contactInfoFormContext, value)) return;
            _contactInfoFormContext = value;
            OnPropertyChanged(nameof(ContactInfoFormContext));
        }
    }

    private int _selectedTabIndex;


    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value) return;
            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    /// <summary>
    /// Creates the form context for the contact info
    /// and selects the initial tab.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The delegates passed here make the form never read-only and turn both callbacks into
        // no-ops. Entity is read lazily.
        ContactInfoFormContext = CommonFormContexts.CreateFormContextForSupplier(()=> Entity, () => false, _ => Task.CompletedTask, _ => Task.CompletedTask);
        // New suppliers open on the General tab (0) and existing ones open on Contact info (1).
        SelectedTabIndex = IsNewlyCreatedEntity ? 0 : 1;

    }

    /// <inheritdoc />
    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();
        // Create a new validator based on the opened entity
        Validator = new SupplierValidator(this);
    }

    public List<string> GetFieldsOnTab(int tabIndex)
    {
        return tabIndex switch
        {
            TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext),
            TabIndexContactInfo => TabValidator.GetBoundFields(ContactInfoFormContext),
            _ => []
        };
    }

    /// <summary>
    /// Contains a flag for each possible tab that would indicate if there
    /// is a validation error present on the tab side.
    /// The length is arbitrary and assumes that a tab control could contain
    /// at most 10 tabs.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];
}
