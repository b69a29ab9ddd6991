using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Common;

/// <summary>
/// View for creating a user folder tree control combined with a site grid control.
/// This ViewModel adds support for a single magic site folder representing the global site.
/// When "global site" is selected, the site grid displays only the global site and any sites linked to it.
/// When any folder other than the global site folder is selected, this implementation behaves like
/// the regular <see cref="FolderNavigationViewModel{TEntity}"/> for <see cref="ListSite"/>.
/// </summary>
[UseViewFrom(typeof(FolderNavigationViewModel<>))]
public sealed class SiteFolderNavigationWithGlobalSiteViewModel : FolderNavigationViewModel<ListSite>
{
      /// <summary>
      /// Negative so it cannot collide with a real folder id; it is also the default selection when
      /// the caller passes no selectedFolderId.
      /// </summary>
      public const int GlobalSiteFolderId = -2;

      /// <summary>
      /// One shared instance; SelectedFolderChanged matches the selection value by reference, so a
      /// new copy would not count as the global folder.
      /// </summary>
      private static readonly GlobalSiteFolder s_globalSiteFolder = new();

      private static readonly HierarchicalSelectionValue<IFolder> s_globalSiteFolderSelectionValue = new(s_globalSiteFolder);

      public override string FolderGridRows => "44,*";

      public bool IsGlobalSiteSelected
      {
            get
            {
                  // With nothing selected yet, the default id decides, and by default that is the
                  // global site folder.
                  var selectedFolderId = SelectedFolder?.EntityId ?? DefaultSelectedFolderId;

                  return selectedFolderId == GlobalSiteFolderId;
            }
      }

      public SiteFolderNavigationWithGlobalSiteViewModel(
                  IList<ListSite> filteredEntities,
                  Action<NorrorelTranslateToken, IFolder, IEnumerable<int>> currentFolderChanged,
                  IEnumerable<SelectionValue<ListSite>> filteredEntitySelectionValues = null,
                  IEnumerable<int> folderIdsToFilterOn = null,
                  bool forceFilterOnFolderIds = false,
                  bool isMultiSelect = false,
                  bool showImage = false,
                  int? selectedFolderId = null,
                  bool showEmptyFolders = true,
                  bool singleSelectWithLists = false)
      : base(
            filteredEntities,
            currentFolderChanged,
            filteredEntitySelectionValues,
            folderIdsToFilterOn,
            forceFilterOnFolderIds,
            isMultiSelect,
            showImage,
            selectedFolderId ?? GlobalSiteFolderId,
            showEmptyFolders,
            singleSelectWithLists)
      {
            // Put first among the root toggles so the global site folder shows ahead of the real
            // root folders.
            RootFolderSelectionValues.Insert(0, s_globalSiteFolderSelectionValue);
      }

      protected override void SetSelectedFolder()
      {
            HierarchicalSelectionValue<IFolder> selectedFolder;

            if (!DefaultSelectedFolderId.HasValue)
            {
                  selectedFolder = s_globalSiteFolderSelectionValue;
            }
            else
            {
                  // An id that is set but matches no loaded folder also falls back to the global
                  // site folder, so some folder is always selected.
                  selectedFolder =
                        FolderSelectionValues.FirstOrDefault(x => x.EntityId == DefaultSelectedFolderId.Value)
                        ?? s_globalSiteFolderSelectionValue;
            }

            SelectedFolder = selectedFolder;
      }

      protected override void SelectedFolderChanged(HierarchicalSelectionValue<IFolder> folderSelection)
      {
            // The global folder has no place in the folder tree, so the base handling must be
            // bypassed for it.
            if (ReferenceEquals(folderSelection, s_globalSiteFolderSelectionValue))
            {
                  // Keep the root-toggle button highlighted for the magic folder, but still raise the
                  // events so the caller can react.
                  RootFolderContext.SelectedItem = RootFolderContext.CurrentItem = s_globalSiteFolderSelectionValue;
                  // Clearing the tree selection keeps a normal folder from looking selected next
                  // to the global one.
                  FolderContext.SelectedItem = FolderContext.CurrentItem = null;
                  SelectedFolder = folderSelection;
                  // Passes null as the folder id list, since the global folder filters on no real
                  // folders.
                  CurrentFolderChanged?.Invoke(folderSelection.DisplayToken, folderSelection.Entity, null);
                  return;
            }

            base.SelectedFolderChanged(folderSelection);
      }

      /// <summary>
      /// IFolder class for the magic global site folder.
      /// </summary>
      private sealed class GlobalSiteFolder : IFolder
      {
            public string DomainTypeName
            {
                  get => BestmixDomainType.Site.Name;
                  // The name and Id come from the type and constant, so setting them throws rather
                  // than silently doing nothing.
                  set => throw new NotSupportedException();
            }

            public NorrorelDomainType DomainType => BestmixDomainType.Site;

            /// <summary>
            /// A fixed value not shared by real folders; ParentId and SiblingPosition stay settable
            /// because the interface needs setters.
            /// </summary>
            public int HierarchicalId => -1;
            public int? ParentId { get; set; }
            public int SiblingPosition { get; set; }

            public int Id
            {
                  get => GlobalSiteFolderId;
                  set => throw new NotSupportedException();
            }

            public NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_GlobalSiteFolderDescription;
            public NorrorelImage Image => NorrorelImage.Folder;
      }
}
