/*
 * Edits a storage bin through a header form. Changing the bin type triggers a backend call and
 * refreshes IsTypeFlatBase, which controls whether the flat-base quantity field is shown. Numeric
 * edits go straight to backend functions rather than being kept locally. An F1 bin info button
 * asks the backend for a text view of the bin and shows it in a message box. For tab validation,
 * only the general tab reports bound fields.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Management.SiteManagement;

public class StorageBinEditViewModel: EditViewModelBase<StorageBin>, IHasTabIndexValidation
{
    private const int TabIndexGeneral = 0;

    #region Constructor

    private WorkingDataSet _wds;

    public override async Task OnInitialized()
    {
        // Assigned before base initialization, so the unit system is in place for the header
        // fields that read _wds.UnitSystem.
        _wds = new WorkingDataSet(ApplicationServices.ClientContext);

        await base.OnInitialized();
    }

    #endregion

    #region Propeties

    private int _selectedTabIndex;
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            // Setting the same index again raises no change notification.
            if (_selectedTabIndex == value) return;

            _selectedTabIndex = value;

            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// False when Entity is null, so the flat-base field stays hidden until a bin is loaded.
    /// </summary>
    public bool IsTypeFlatBase => Entity?.TypeName == StorageBinType.FlatBase.Name;

    #endregion

    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        // The command is always executable and bound to F1; the button itself is gated on
        // HasAccessRead.
        var storageBinInfoButton = new NorrorelMenuButton(BestmixToken.Button_StorageBinInfo, BestmixImage.StorageBin,
                CommandBuilder.CreateAsync(ShowBinInfo, () => true, key:Key.F1),
                () => HasAccessRead, 171);

        buttonGroupsCollection.AddToSpecificGroup(40, [storageBinInfoButton]);

        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);
    }

    private async Task ShowBinInfo()
    {
        // The backend result JSON is read as a single string and shown unchanged as the message
        // text.
        var s = (await ExecuteFunction(ApiFunction.VisualizeStorageBin, Entity)).Result.Json.FromJson<string>();

        DialogProvider.ShowMessageBox(this, s.AsToken());
    }

    public override async Task<NorrorelFormContext<StorageBin>> CustomizeHeaderFormContext(NorrorelFormContext<StorageBin> formContext)
    {
        // Choosing a type calls SetTypeForStorageBin on the backend, then OnTypeChanged.
        formContext.AddFieldEnumLookup(this, NorrorelTranslateToken.Field_Type, x => x.TypeName, NorrorelEnum.GetAll<StorageBinType>(),
            ApiFunction.SetTypeForStorageBin, OnTypeChanged);

        // Read-only display; if no composition unit is set, the postfix is null.
        formContext
            .AddFieldNumeric(BestmixToken.Field_TotalAvailableQuantity, x => x.VisualTotalAvailableQuantity, DisplayWidth.Auto)
                .WithIsReadOnly()
                .WithNumberOfDecimals(2)
                .WithPostfixToken(_wds.UnitSystem.CompositionUnit?.DescriptionOrNoDescription.AsToken());

        // Each user edit sends the new value to the backend as a double; the field does not store
        // it locally.
        formContext.AddFieldNumeric(BestmixToken.Field_StartOutlet, x => x.VisualStartOutlet, DisplayWidth.Auto,
                onFieldUserEdited: async visualOutlet => await ExecuteFunction(ApiFunction.StorageBinSetStartOutlet, Entity, new FunctionArgument().WithDouble(visualOutlet)))
            .WithIsTextEditable(true)
            .WithNumberOfDecimals(2)
            .WithPostfixToken(BestmixToken.Field_Percentage);

        formContext
            .AddFieldNumeric(BestmixToken.Field_FlatBaseQuantity, x => x.VisualFlatBaseQuantity, DisplayWidth.Auto,
                onFieldUserEdited: async x => await ExecuteFunction(ApiFunction.SetStorageBinFlatBaseQuantity, Entity, new FunctionArgument().WithDouble(x)))
            .WithNumberOfDecimals(2)
            .WithPostfixToken(_wds.UnitSystem.CompositionUnit?.DescriptionOrNoDescription.AsToken())
            .WithDynamicIsVisible(() => IsTypeFlatBase);
        
        // Nothing here is awaited, so the finished context is wrapped in a completed task.
        return await Task.FromResult(formContext);
    }

    private Task OnTypeChanged(StorageBinType type)
    {
        // Without this notification, the flat-base quantity field would keep its old visibility
        // after a type change.
        NotifyOfPropertyChange(nameof(IsTypeFlatBase));

        return Task.CompletedTask;
    }

    public List<string> GetFieldsOnTab(int tabIndex)
    {
        switch (tabIndex)
        {
            // The general tab covers every field bound in the header form.
            case TabIndexGeneral:
                return TabValidator.GetBoundFields(HeaderFormContext);
            default:
                // Any other index has no fields to validate, so an empty list is returned.
                return [];
        }
    }

    #region ErrorCheck IHasTabIndexValidation

    /// <summary>
    /// Fixed at ten flags, allocated once per view model.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    #endregion
}
