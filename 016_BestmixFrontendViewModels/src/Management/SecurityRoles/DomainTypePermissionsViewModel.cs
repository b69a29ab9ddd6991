/*
 * Builds the permission-editing tree for one domain type inside a security role edit screen. The
 * constructor first picks the view mode from whether the type has permission versions or manages
 * linked types. It then sets up the authorization-mode selector and fills SubViewModels with some
 * mix of these: a version-less permissions view, one wrapper per version enum value, a nested
 * wrapper tree for several version levels, and nested instances of this class for linked domain
 * types. The UI reports the active property grid through
 * NotifyPropertyPermissionsViewModelActivated or SelectedTabChanged, and the row and column
 * selection commands forward to that grid. Changing the authorization mode saves it on the role,
 * rebuilds the whole tree and asks the logical parent to refresh its permission images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Management.SecurityRoles
{
    /// <summary>
    /// Instances nest: each linked domain type is shown as a child instance that shares the same
    /// role and logical parent.
    /// </summary>
    public class DomainTypePermissionsViewModel : ViewModelBase, ICanHaveMultipleViews
    {
        /// <summary>
        /// SetPropertyPermissions resets this field directly rather than through the setter, so a
        /// rebuild raises no change notification on its own.
        /// </summary>
        private List<INorrorelViewModel> _subViewModels = new List<INorrorelViewModel>();
        public List<INorrorelViewModel> SubViewModels
        {
            get { return _subViewModels; }
            set
            {
                if (object.Equals(_subViewModels, value))
                    return;
                _subViewModels = value;
                OnPropertyChanged(nameof(SubViewModels));
            }
        }

        /// <summary>
        /// In the single-view case this is the only content, because the version-less permissions
        /// view is then not added to SubViewModels.
        /// </summary>
        private INorrorelViewModel _selectedSubViewModel;
        public INorrorelViewModel SelectedSubViewModel
        {
            get { return _selectedSubViewModel; }
            set
            {
                if (object.Equals(_selectedSubViewModel, value))
                    return;
                _selectedSubViewModel = value;
                OnPropertyChanged(nameof(SelectedSubViewModel));
            }
        }

        /// <summary>
        /// Only the token-taking constructor assigns this, so instances created by the other
        /// constructor keep it null.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken { get; }

        /// <summary>
        /// MultiView is chosen when versions or linked types exist. For example, a type
        /// implementing IHasPermissionVersion without linked types gets MultiView, and a type with
        /// neither gets SingleView. SecurityRole, LogicalParent and
        /// AuthorizationModeSelectionVisible must be set before
        /// InitializeAuthorizationModeSelection runs. That method reads the role's stored mode and
        /// HasAccessUpdate (taken from the parent), and it returns early when the selector is
        /// hidden.
        /// </summary>
        public DomainTypePermissionsViewModel(NorrorelDomainType domainType, SecurityRoleFacade securityRole,
            SecurityRoleEditViewModel logicalParent)
        {
            DomainType = domainType;
            HasPermissionVersion = DomainType.DomainObjectType.Is<IHasPermissionVersion>();
            ManagesLinkedDomainTypePermissions = DomainType.ManagesLinkedDomainTypePermissions;
            CurrentView = (HasPermissionVersion || ManagesLinkedDomainTypePermissions)
                ? EPermissionsView.MultiView.ToString()
                : EPermissionsView.SingleView.ToString();
            SecurityRole = securityRole;
            LogicalParent = logicalParent;
            AuthorizationModeSelectionVisible = DomainType.PossibleDataPermissionModes.HasFlag(SecurityDataPermissionMode.NoDataPermission);
            InitializeAuthorizationModeSelection();
            SetPropertyPermissions();
        }

        /// <summary>
        /// Used for linked domain types, so that each nested view carries its own display token.
        /// </summary>
        public DomainTypePermissionsViewModel(NorrorelDomainType domainType, SecurityRoleFacade securityRole,
            SecurityRoleEditViewModel logicalParent, NorrorelTranslateToken token) : this(domainType, securityRole, logicalParent)
        {
            DisplayToken = token;
        }

        /// <summary>
        /// False whenever the selector is hidden, because DomainTypeAuthorizationMode then stays
        /// null.
        /// </summary>
        public bool ModeInformationVisible => DomainTypeAuthorizationMode?.PermissionMode == SecurityDataPermissionMode.NoDataPermission;
        
        public NorrorelTranslateToken ModeInfoToken => BestmixToken.Ui_label_DomainTypeAuthorizationModeInfo; 

        private PropertyPermissionsViewModel _selectedPropertyPermissionsViewModel;

        /// <summary>
        /// The setter also raises both selection flags, because they are computed from this
        /// property and would otherwise go stale in the UI.
        /// </summary>
        private PropertyPermissionsViewModel SelectedPropertyPermissionsViewModel
        {
            get { return _selectedPropertyPermissionsViewModel; }
            set
            {
                if (object.Equals(_selectedPropertyPermissionsViewModel, value))
                    return;
                _selectedPropertyPermissionsViewModel = value;
                OnPropertyChanged(nameof(DataPermissionRowsSelected));
                OnPropertyChanged(nameof(DataPermissionColumnSelected));
                OnPropertyChanged(nameof(SelectedPropertyPermissionsViewModel));
            }
        }
        
        /// <summary>
        /// Called by the property permissions view that became active, so the row and column
        /// commands below act on that grid.
        /// </summary>
        public void NotifyPropertyPermissionsViewModelActivated(PropertyPermissionsViewModel activeItem)
        {
            SelectedPropertyPermissionsViewModel = activeItem;
        }
        
        /// <summary>
        /// True only when a grid has been reported and has at least one selected item; a null grid
        /// or context yields false through the == true comparison.
        /// </summary>
        public bool DataPermissionRowsSelected => SelectedPropertyPermissionsViewModel?.GridContext?.SelectedItems.Any() == true;
        public bool DataPermissionColumnSelected => SelectedPropertyPermissionsViewModel?.GridContext.SelectedColumn != null;
        /// <summary>
        /// This command and the three below do nothing while no property grid has been reported.
        /// </summary>
        public void SelectDataPermissionRows()
        {
            SelectedPropertyPermissionsViewModel?.SelectDataPermissionRows();
        }
        public void DeselectDataPermissionRows()
        {
            SelectedPropertyPermissionsViewModel?.DeselectDataPermissionRows();
        }
        public void SelectDataPermissionColumn()
        {
            SelectedPropertyPermissionsViewModel?.SetSelectDataPermissionColumn(true);
        }
        public void DeselectDataPermissionColumn()
        {
            SelectedPropertyPermissionsViewModel?.SetSelectDataPermissionColumn(false);
        }

        /// <summary>
        /// Tries two layouts in turn: a version wrapper whose selected child is a
        /// VersionPermissionsViewModel, then a nested linked-type instance whose selected child is
        /// one. If neither matches, for example when a wrapper's selected child is another wrapper,
        /// the previous selection is kept.
        /// </summary>
        public void SelectedTabChanged()
        {
            var wrapper = this.SelectedSubViewModel as VersionWrapperViewModel;
            if (wrapper != null)
            {
                var versionViewModel = wrapper.SelectedSubViewModel as VersionPermissionsViewModel;
                if (versionViewModel != null)
                {
                    SelectedPropertyPermissionsViewModel = versionViewModel.SelectedPropertyViewModel;
                    return;
                }
            }

            // Also reached when the wrapper's child was not a VersionPermissionsViewModel; this
            // cast then fails too, and nothing changes.
            var domainTypeViewModel = this.SelectedSubViewModel as DomainTypePermissionsViewModel;
            if (domainTypeViewModel != null)
            {
                var versionViewModel = domainTypeViewModel.SelectedSubViewModel as VersionPermissionsViewModel;
                if (versionViewModel!=null)
                {
                    SelectedPropertyPermissionsViewModel = versionViewModel.SelectedPropertyViewModel;    
                }
            }
        }

        private string _currentView;
        public string CurrentView
        {
            get { return _currentView; }
            set
            {
                // An ordinal comparison is enough because the value is one of the EPermissionsView
                // names produced by ToString.
                if (string.Equals(_currentView, value, StringComparison.Ordinal))
                    return;
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }

        IDictionary<object, object> ICanHaveMultipleViews.Views => base.Views;

        public override object GetView(object context = null)
        {
            return null;
        }

        public SecurityRoleEditViewModel LogicalParent { get; }
        public bool HasPermissionVersion { get; }
        public bool ManagesLinkedDomainTypePermissions { get; }
        public NorrorelDomainType DomainType { get; }
        public SecurityRoleFacade SecurityRole { get; }

        #region AuthorizationMode

        /// <summary>
        /// Fixed at construction: true only when the domain type's possible modes include
        /// NoDataPermission.
        /// </summary>
        public bool AuthorizationModeSelectionVisible { get; }

        private NorrorelFormContext<DomainTypePermissionsViewModel> _authorizationModeFormContext;
        public NorrorelFormContext<DomainTypePermissionsViewModel> AuthorizationModeFormContext
        {
            get { return _authorizationModeFormContext; }
            set
            {
                if (object.Equals(_authorizationModeFormContext, value))
                    return;
                _authorizationModeFormContext = value;
                OnPropertyChanged(nameof(AuthorizationModeFormContext));
            }
        }

        private AuthorizationMode _domainTypeAuthorizationMode;
        /// <summary>
        /// The setter also raises ModeInformationVisible, which is derived from this mode.
        /// </summary>
        public AuthorizationMode DomainTypeAuthorizationMode
        {
            get { return _domainTypeAuthorizationMode; }
            set
            {
                if (object.Equals(_domainTypeAuthorizationMode, value))
                    return;
                _domainTypeAuthorizationMode = value;
                OnPropertyChanged(nameof(ModeInformationVisible));
                OnPropertyChanged(nameof(DomainTypeAuthorizationMode));
            }
        }

        private List<AuthorizationMode> _possibleAuthorizationModes;
        public List<AuthorizationMode> PossibleAuthorizationModes
        {
            get { return _possibleAuthorizationModes; }
            set
            {
                if (object.Equals(_possibleAuthorizationModes, value))
                    return;
                _possibleAuthorizationModes = value;
                OnPropertyChanged(nameof(PossibleAuthorizationModes));
            }
        }
        #endregion

        /// <summary>
        /// Access rights come from the logical parent, so nested linked-type instances report the
        /// same rights.
        /// </summary>
        public bool HasAccessRead => LogicalParent.HasAccessRead;
        public bool HasAccessUpdate => LogicalParent.HasAccessUpdate;

        /// <summary>
        /// Rebuilds the children from scratch and drops earlier child view models. Callers outside
        /// the constructor must raise the SubViewModels change themselves, as
        /// AuthorizationModeChanged does.
        /// </summary>
        private void SetPropertyPermissions()
        {
            _subViewModels = new List<INorrorelViewModel>();
            SelectedSubViewModel = null;

            if (HasPermissionVersion)
            {
                List<MetaModelFieldInfo> versionProperties = NorrorelMetaModel.GetClassInfo(DomainType.DomainObjectType)
                    .GetSecurityPermissionVersionProperties().ToList();

                // With one version property there is one wrapper per enum value, each holding a
                // VersionPermissionsViewModel keyed by that value's name.
                if (versionProperties.Count == 1)
                {
                    foreach (NorrorelEnum value in NorrorelEnum.GetAll(versionProperties.First().PermissionVersionPropertyType))
                    {
                        var wrapper = new VersionWrapperViewModel(value, EVersionWrapperView.PermissionsView, value.Name,
                            BestmixToken.UiLabel_SetAuthorizationOnVersionDomainType.WithParamsToLower(value.DisplayToken,
                                DomainType.TranslateTokenPlural));
                        wrapper.SetSubViewModels(new List<INorrorelViewModel> { new VersionPermissionsViewModel(DomainType, SecurityRole, value.Name, this) });
                        SubViewModels.Add(wrapper);
                    }
                }
                else
                {
                    // With several version properties, ToDictionary throws if two of them share a
                    // level.
                    var enumNamesByLevel = versionProperties
                            .OrderBy(x => x.PermissionVersionPropertyLevel)
                            .ToDictionary(x => x.PermissionVersionPropertyLevel, x => NorrorelEnum.GetAll(x.PermissionVersionPropertyType).Select(e => e.Name));

                    var allVersionNames = new List<string>();
                    // Each name produced here must equal the StoredVersionName that the recursion
                    // builds for a leaf wrapper, or the dictionary lookup in the leaf loop below
                    // throws.
                    allVersionNames.AddRange(enumNamesByLevel.First().Value.CartesianStringJoin(
                        "|",
                        enumNamesByLevel.Skip(1).Select(l => l.Value).ToArray()));

                    var versionPermissionsViewmodels = new Dictionary<string, VersionPermissionsViewModel>();

                    foreach (var storedVersionName in allVersionNames)
                    {
                        versionPermissionsViewmodels[storedVersionName] = new VersionPermissionsViewModel(DomainType, SecurityRole, storedVersionName, this);
                    }

                    // Only the maximum of this list is used: the deepest level, whose wrappers are
                    // the leaves.
                    var levelsWithEnum = versionProperties.OrderBy(p => p.PermissionVersionPropertyLevel).Select(p => p.PermissionVersionPropertyLevel).ToList();
                    var enumsByLevel = versionProperties.ToDictionary(p => p.PermissionVersionPropertyLevel, p => NorrorelEnum.GetAll(p.PermissionVersionPropertyType));
                    var viewModels = new Dictionary<int, List<VersionWrapperViewModel>>();
                    // The recursion starts at key 0 and steps one level at a time up to the
                    // highest key, so the levels must run from 0 upward without gaps, or the
                    // enumsByLevel lookup throws.
                    BuildMultiLevelVersionViewModelsRecursive(viewModels, enumsByLevel[0], enumsByLevel, 0);
                    // Each leaf wrapper gets the permission view model whose key matches its full
                    // path name.
                    foreach (var lastLevelViewModel in viewModels[levelsWithEnum.Max()])
                    {
                        lastLevelViewModel.SetSubViewModels(new List<INorrorelViewModel> { versionPermissionsViewmodels[lastLevelViewModel.StoredVersionName] });
                    }
                    // Only level-0 wrappers become direct children; deeper wrappers are reached
                    // through their parents.
                    SubViewModels.AddRange(viewModels[0]);
                }

                // Linked types are appended after the version wrappers and the first entry is
                // selected; without linked types no child is preselected.
                if (ManagesLinkedDomainTypePermissions)
                {
                    List<INorrorelViewModel> linkedDomainTypePermissionViewModels =
                        BuildLinkedDomainTypePermissionsViewModels(DomainType.ManagesLinkedDomainTypePermissionsDict);

                    SubViewModels.AddRange(linkedDomainTypePermissionViewModels);
                    SelectedSubViewModel = SubViewModels.FirstOrDefault();
                    return;
                }
            }
            else
            {
                // NoVersion marks the single permission set of a type without versions.
                var viewmodel = new VersionPermissionsViewModel(DomainType, SecurityRole, SecurityPropertyPermission.NoVersion, this);

                // With linked types, this type's own permissions become the first child ahead of
                // the linked ones and are preselected. Otherwise they are only set as the
                // selection, and SubViewModels stays empty.
                if (ManagesLinkedDomainTypePermissions)
                {
                    SubViewModels.Add(viewmodel);
                    var linkedDomainTypePermissionViewModels =
                        BuildLinkedDomainTypePermissionsViewModels(DomainType.ManagesLinkedDomainTypePermissionsDict);

                    SubViewModels.AddRange(linkedDomainTypePermissionViewModels);
                    SelectedSubViewModel = SubViewModels.FirstOrDefault();
                    return;
                }

                SelectedSubViewModel = viewmodel;
            }
        }

        /// <summary>
        /// Orders linked types by their sequence number in ascending order, so the dictionary value
        /// decides display order; for example, {B:2, A:1} yields A then B. Each child is a full
        /// instance of this class, so its own constructor builds that type's versions and linked
        /// types in turn.
        /// </summary>
        private List<INorrorelViewModel> BuildLinkedDomainTypePermissionsViewModels(
            Dictionary<string, int> linkedDomainTypesWithSequenceDictionary)
        {
            List<INorrorelViewModel> viewModels = new List<INorrorelViewModel>();

            foreach (var linkedDomainType in linkedDomainTypesWithSequenceDictionary.OrderBy(kvp => kvp.Value))
            {
                NorrorelDomainType linkedNorrorelDomainType = NorrorelDomainType.GetByName(linkedDomainType.Key);
                var viewModel = new DomainTypePermissionsViewModel(linkedNorrorelDomainType, this.SecurityRole, this.LogicalParent, NorrorelTranslateToken.GetByName(linkedNorrorelDomainType.PermissionsTokenName));
                viewModels.Add(viewModel);
            }

            return viewModels;
        }

        /// <summary>
        /// Fills viewModels with every wrapper, grouped by level, and links each non-leaf wrapper
        /// to its children. With levels of 2 and 3 values, level 0 gets 2 wrappers and level 1 gets
        /// 6, because each parent creates a full set of next-level wrappers.
        /// </summary>
        private void BuildMultiLevelVersionViewModelsRecursive(Dictionary<int, List<VersionWrapperViewModel>> viewModels, List<NorrorelEnum> enums, Dictionary<int, List<NorrorelEnum>> enumsByLevel, int level = 0,
                string parentVersionName = null)
        {
            // A level's list is created once and then reused, so wrappers from all parents at that
            // level collect in the same list.
            if (viewModels.GetValueForKey(level) == null)
            {
                viewModels[level] = new List<VersionWrapperViewModel>();
            }

            foreach (var norrorelEnum in enums)
            {
                var maxLevel = enumsByLevel.Keys.Max();
                // The parent passes its full path, so a deep wrapper's name holds every part
                // from the top level down.
                var currentVersionName = parentVersionName == null ? norrorelEnum.Name : SecurityPropertyPermission.ToPermissionVersionName([parentVersionName, norrorelEnum.Name]);
                // Wrappers at the deepest level show permissions; the others show a further level
                // of sub-versions.
                var wrapper = new VersionWrapperViewModel(norrorelEnum, level == maxLevel ? EVersionWrapperView.PermissionsView : EVersionWrapperView.SubVersionView, currentVersionName,
                    BestmixToken.UiLabel_SetAuthorizationOnVersionDomainType.WithParamsToLower(norrorelEnum.DisplayToken, DomainType.TranslateTokenPlural));
                viewModels[level].Add(wrapper);
                if (level != maxLevel)
                {
                    BuildMultiLevelVersionViewModelsRecursive(viewModels, enumsByLevel[level + 1], enumsByLevel, level + 1, currentVersionName);
                    var subViewModels = new List<INorrorelViewModel>();
                    // The next level's list holds the children of every parent, so this wrapper's
                    // children are picked by whether their path name contains this wrapper's name.
                    subViewModels.AddRange(viewModels[level + 1].Where(vm => vm.StoredVersionName.Contains(wrapper.StoredVersionName)));
                    wrapper.SetSubViewModels(subViewModels);
                }

            }
        }

        /// <summary>
        /// Offers two modes: per the domain type itself (NoDataPermission) and per security
        /// property. The current mode is the role's stored override for this type name, falling
        /// back to the type's default. FirstOrDefault leaves it null if that mode is neither of the
        /// two.
        /// </summary>
        private void InitializeAuthorizationModeSelection()
        {
            if (!AuthorizationModeSelectionVisible)
                return;

            PossibleAuthorizationModes = new List<AuthorizationMode>();
            PossibleAuthorizationModes.Add(new AuthorizationMode(BestmixToken.UiLabel_Per.WithParams(
                    DomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                SecurityDataPermissionMode.NoDataPermission));
            PossibleAuthorizationModes.Add(new AuthorizationMode(
                BestmixToken.UiLabel_Per.WithParams(BestmixToken.UiLabel_Security_Property.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                SecurityDataPermissionMode.SecurityProperty));
            DomainTypeAuthorizationMode = PossibleAuthorizationModes.FirstOrDefault(a =>
                a.PermissionMode == (SecurityRole.Value.NonDefaultDomainTypePermissionModes[DomainType.Name]?.Value ?? DomainType.DefaultDataPermissionMode));

            // The lookup edit is bound to DomainTypeAuthorizationMode on this instance, with
            // AuthorizationModeChanged as its change callback. A new choice is checked by
            // CheckModeChangeConfirmedByUser, null and clearing are disallowed, and the field is
            // read-only without update access.
            var formContext = new NorrorelFormContext<DomainTypePermissionsViewModel>();
            var gridContext = GridContextBuilder.CreateComboBoxContext(PossibleAuthorizationModes,
                null,
                x => x.TranslateToken.TokenTranslatedValue,
                x => x);
            
            formContext.AddFieldLookupedit(BestmixToken.UiLabel_Security,
                    x => x.DomainTypeAuthorizationMode,
                    gridContext,
                    DisplayWidth._300,
                    AuthorizationModeChanged)
                .WithCheckIsNewValueValid(CheckModeChangeConfirmedByUser)
                .WithAllowNullInput(false)
                .WithHideClear(true)
                .WithIsReadOnly(!HasAccessUpdate);

            formContext.Entity = this;
            formContext.LabelWidth = 150;
            AuthorizationModeFormContext = formContext;
        }

        /// <summary>
        /// Asks a Yes/No question; a null dialog result counts as No and rejects the change.
        /// </summary>
        private bool CheckModeChangeConfirmedByUser(object oldValue, object newValue)
        {
            if(!DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SecurityRoleOtherPermissions, BestmixDomainType.SecurityRole.TranslateToken, 
                   MsgBoxButton.YesNo, MsgBoxImage.Question).GetValueOrDefault())
                return false;

            return true;
        }

        /// <summary>
        /// Saves the mode first and only then rebuilds the children, so they are created after the
        /// role holds the new mode. Because SetPropertyPermissions bypasses the SubViewModels
        /// setter, the notification is raised explicitly before the parent refreshes its permission
        /// images for this type.
        /// </summary>
        private async Task AuthorizationModeChanged(AuthorizationMode arg)
        {
            await SecurityRole.SetAuthorizationMode(arg.PermissionMode, DomainType.Name);
            DomainTypeAuthorizationMode = arg;
            SetPropertyPermissions();
            OnPropertyChanged(nameof(SubViewModels));
            UpdatePermissionImages(DomainType);
        }

        /// <summary>
        /// Delegates to the logical parent, which nested linked-type instances share with this one.
        /// </summary>
        public void UpdatePermissionImages(NorrorelDomainType domainType)
        {
            LogicalParent.UpdatePermissionImages(domainType);
        }
    }
}
