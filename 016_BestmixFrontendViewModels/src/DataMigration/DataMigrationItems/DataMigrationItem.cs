/*
 * Base class for one migratable domain type T on the data migration screen. It holds the selection
 * flags and the batching and parallelism switches, and it builds an optional import-options form.
 * It runs a migration by pairing a migrator from the subclass with options built from its own
 * switches. It also keeps a list of selected folder ids in step with checkbox changes in a folder
 * grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.DataMigration;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.ImportSettings;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public abstract class DataMigrationItem<T> : IDataMigrationItem
    where T : IDomainObject
{
    public bool IsSelected { get; set; }
    public bool IsRelatedSelected { get; set; }
    public NorrorelTranslateToken Description { get; set; }
    /// <summary>
    /// Example: RunInBatches false gives the no-paging label whatever RunInParallel is.
    /// RunInBatches true with RunInParallel false gives the no-parallelism label, and both true
    /// gives Description unchanged.
    /// </summary>
    public NorrorelTranslateToken ExtendedDescription => RunInBatches switch
    {
        false => BestmixToken.UiLabel_DataMigration_NoPaging.WithParams(Description),
        true when !RunInParallel => BestmixToken.UiLabel_DataMigration_NoParallelism.WithParams(Description),
        _ => Description
    };
    public NorrorelImage Image { get; }
    public bool RunInBatches { get; set; } = true;
    public bool RunInParallel { get; set; } = true;
    public bool ShowCheckBox { get; set; } = true;

    /// <summary>
    /// Description and Image come from the domain type registered for T. A subclass constructor
    /// runs afterwards and may overwrite Description.
    /// </summary>
    protected DataMigrationItem()
    {
        Description = NorrorelDomainType.GetByType<T>().TranslateToken;
        Image = NorrorelDomainType.GetByType<T>().Image;
    }

    public virtual void Initialize(BestmixMigrationType migrationType)
    { }

    /// <summary>
    /// The base form is bound to this item but adds no fields; subclasses override it to add
    /// theirs.
    /// </summary>
    public virtual Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        return Task.FromResult<INorrorelFormContext>(new NorrorelFormContext<DataMigrationItem<T>>{ Entity = this });
    }

    public virtual Task<INorrorelGridContext> CreateImportOptionsFoldersSelectionContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        return Task.FromResult<INorrorelGridContext>(new NorrorelGridContext<DataMigrationItem<T>>());
    }

    /// <summary>
    /// The migrator is created before the options, and the options take RunInBatches and
    /// RunInParallel as they stand at call time.
    /// </summary>
    public virtual async Task DoDataMigration(DataMigrationViewModelFacade viewModelFacade)
    {
        var dataMigrator = CreateDataMigrator(viewModelFacade);
        var dataMigrationOptions = CreateDataMigrationOptions(viewModelFacade);
        await dataMigrator.DoDataMigration(dataMigrationOptions);
    }

    protected virtual IDataMigrationOptions<T> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        return new DataMigrationOptions<T>
        {
            RunInBatches = RunInBatches,
            RunInParallel = RunInParallel,
            MigrationType = viewModelFacade.MigrationType,
        };
    }

    protected abstract IDataMigrator<T> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade);

    /// <summary>
    /// The row must be a FolderSelectedValueWrapper and the cell value a non-null bool, or the
    /// casts throw. Add and Remove are guarded, so the list holds each folder id at most once.
    /// </summary>
    public Task SelectedChanged(RowCellValue rowCell, List<int> selectedFolders)
    {
        var folderId = ((FolderSelectedValueWrapper)rowCell.CurrentRow).FolderId;
        var isSelected = (bool)rowCell.CellValue!;

        if (isSelected && !selectedFolders.Contains(folderId))
        {
            selectedFolders.Add(folderId);
        }
        else if (!isSelected && selectedFolders.Contains(folderId))
        {
            selectedFolders.Remove(folderId);
        }
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only folders visible in the grid are touched: their ids are removed first, then re-added for
    /// each matching wrapper when selecting. Example: list [1,2,5] with 2 and 3 visible gives
    /// [1,5,2,3] for true and [1,5] for false. Hidden ids keep their state. With no VisibleItems
    /// delegate, nothing changes.
    /// </summary>
    public void ChangeAllSelected(bool selected, List<int> selectedFolders, NorrorelObservableCollection<FolderSelectedValueWrapper> folderSelectedValues, NorrorelGridContext<FolderSelectedValueWrapper> ctx)
    {
        var visibleIds = (ctx.VisibleItems?.Invoke() ?? new List<FolderSelectedValueWrapper>()).OfType<FolderSelectedValueWrapper>().Select(x => x.FolderId);
        selectedFolders.RemoveAll(x => visibleIds.Contains(x));

        if (selected)
        {
            folderSelectedValues.Where(x => visibleIds.Contains(x.FolderId)).ForEach(v => {
                selectedFolders.Add(v.FolderId);
            });
        }
        
        folderSelectedValues.Where(x => visibleIds.Contains(x.FolderId)).ForEach(v =>
        {
            v.IsSelected = selected;
        });
    }

    /// <summary>
    /// Every folder starts out selected.
    /// </summary>
    public List<int> InitializeSelectedFolders(IList<Domain.ListObjects.ListFolder> allFolders)
    {
        var selectedFolders = new List<int>();
        allFolders.ForEach(v => {
            selectedFolders.Add(v.Id);
        });
        return selectedFolders;
    }
}
