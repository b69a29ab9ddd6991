/*
 * A coefficient set editor that picks the starting tab, loads coefficient list objects into a
 * folder navigator and builds a grid over the entity's coefficient values. Choosing a folder
 * rewrites the grid's fixed filter so only values of coefficients in that folder, or in all
 * folders, are shown. Editing a value cell converts the displayed number from the user's unit
 * system to the base unit and writes it into the matching value of the entity. The grid context
 * and unit converter are created in OnInitialized, so folder callbacks and cell edits rely on
 * initialization having run.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main;

public class CoefficientSetEditViewModel : EditViewModelBase<CoefficientSet>, IHasTabIndexValidation
{
    private UnitConverterCoefficient _unitConverterCoefficient;
    private NorrorelGridContext<CoefficientValue> _coefficientsGridContext;
    private IControlUserSetting _coefficientsGridUserSettings;
    private FolderNavigationViewModel<ListCoefficient> _coefficientFolders;
    /// <summary>
    /// One error flag per tab index; only indexes 0 and 1 are named in this class.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10]; // TabIndex; IsError
    private const int TabIndexGeneral = 0;
    private const int TabIndexCoefficients = 1;
    private const int DefaultCoefficientValuesDecimals = 2;
    /// <summary>
    /// A folder with this hierarchical id counts as the root, which lifts the single-folder
    /// restriction.
    /// </summary>
    private const int RootFolderHierarchicalId = -1;
    private int _selectedTabIndex;

    public NorrorelGridContext<CoefficientValue> CoefficientsGridContext
    {
        get
        {
            return _coefficientsGridContext;
        }
        set
        {
            // Assigning the same instance again raises no change notification.
            if (object.Equals(_coefficientsGridContext, value))
            {
                return;
            }

            _coefficientsGridContext = value;
            OnPropertyChanged(nameof(CoefficientsGridContext));
        }
    }

    public IControlUserSetting CoefficientsGridUserSettings
    {
        get
        {
            return _coefficientsGridUserSettings;
        }
        set
        {
            if (object.Equals(_coefficientsGridUserSettings, value))
            {
                return;
            }

            _coefficientsGridUserSettings = value;
            OnPropertyChanged(nameof(CoefficientsGridUserSettings));
        }
    }

    public FolderNavigationViewModel<ListCoefficient> CoefficientFolders
    {
        get
        {
            return _coefficientFolders;
        }
        set
        {
            if (object.Equals(_coefficientFolders, value))
            {
                return;
            }

            _coefficientFolders = value;
            OnPropertyChanged(nameof(CoefficientFolders));
        }
    }

    public int SelectedTabIndex
    {
        get
        {
            return _selectedTabIndex;
        }
        set
        {
            if (_selectedTabIndex == value)
            {
                return;
            }

            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    public bool IsCoefficientsVisible
    {
        get
        {
            // Checked on every read, so a change in permissions shows on the next binding refresh.
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.CoefficientSetEdit_Tab_Coefficients);
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // New entities, and users lacking the coefficients tab permission, start on General;
        // everyone else starts on Coefficients.
        SelectedTabIndex = IsNewlyCreatedEntity || !IsCoefficientsVisible ? TabIndexGeneral : TabIndexCoefficients;

        CoefficientsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.CoefficientSet_Edit_CoefficientGrid);

        var coefficients = await ApiClient.GetListObjects<ListCoefficient>();

        // CurrentFolderChanged writes into CoefficientsGridContext, so the grid is created before
        // the navigator that raises that callback.
        CoefficientsGridContext = CreateCoefficientsGridContext();

        CoefficientFolders = new FolderNavigationViewModel<ListCoefficient>(coefficients, CurrentFolderChanged);

        // SetCoefficientValue relies on this converter, so cell edits need this step to have
        // finished.
        _unitConverterCoefficient = await UnitConverterFactory.BuildUnitCoefficientConverter(new BestmixSharedBusinessServices(SharedBusinessServices));
    }

    private void CurrentFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder folder, IEnumerable<int> allFolderIds)
    {
        // A real subfolder filters by its own id only; a null folder or the root falls back to
        // every folder id, e.g. with ids {3, 7} values whose coefficient lies in folder 3 or 7 are
        // shown.
        CoefficientsGridContext.FixedFilter = folder != null && folder.HierarchicalId != RootFolderHierarchicalId
            ? new NorrorelFilter<CoefficientValue>(x => x.Coefficient.FolderId, folder.Id)
            : new NorrorelFilter<CoefficientValue>(x => x.Coefficient.FolderId, allFolderIds);
    }
    private NorrorelGridContext<CoefficientValue> CreateCoefficientsGridContext()
    {
        var gridContext = new NorrorelGridContext<CoefficientValue>();

        gridContext.AddSubEntityOverviewFields(coeffValue => coeffValue.Coefficient);

        var decimalsJson = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_CoefficientValuesDecimals.Name);
        // The decimals setting is stored as JSON; a missing entry gives 2 decimals.
        var decimals = decimalsJson == null ? DefaultCoefficientValuesDecimals : decimalsJson.FromJson<int>();

        // The value column shows VisualValue and commits edits through SetCoefficientValue.
        gridContext.AddFieldNumeric(NorrorelTranslateToken.Value, x => x.VisualValue, true, decimals, SetCoefficientValue);

        gridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Sequence, x => x.Coefficient.Sequence);

        // A delegate rather than a list, so the grid reads the current Entity's collection each
        // time it asks.
        gridContext.DynamicItems = () => Entity.CoefficientValues;

        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<CoefficientValue>());

        gridContext.HideEntitiesBlockedBySecurity = true;

        return gridContext;
    }

    private Task SetCoefficientValue(RowCellValue arg)
    {
        // Rows that are not coefficient values are ignored.
        if (arg.CurrentRow is not CoefficientValue coeffValue)
        {
            return Task.CompletedTask;
        }

        // The entity's own value is looked up by coefficient id as domain key, so the write lands
        // in Entity whichever row object the grid edited.
        var value = Entity.CoefficientValues.GetByDomainKey(coeffValue.CoefficientId.ToString());

        var visualValue = coeffValue.VisualValue;

        // Only the stored base value changes; VisualValue keeps what the user typed.
        value.Value = _unitConverterCoefficient.ConvertValueFromUnitSystemToBase(visualValue, coeffValue.CoefficientId, true);

        return Task.CompletedTask;
    }

    public List<string> GetFieldsOnTab(int tabIndex)
    {
        // Only the general tab has form-bound fields, so validation flags only that tab.
        if (tabIndex is TabIndexGeneral)
        {
            return TabValidator.GetBoundFields(HeaderFormContext);
        }

        // other tabs of this Dialog have no bound fields
        return [];
    }
}
