/*
 * Wraps one version enum value as a tab that hosts a list of sub view models and a named current
 * view. The constructor combines the enum's display token with a tooltip into DisplayToken. It
 * also sets CurrentView from the given EVersionWrapperView value and takes the tab automation id
 * text from the enum's translate token default value. SetSubViewModels replaces the hosted list
 * and selects its first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Management.SecurityRoles
{
    public class VersionWrapperViewModel : ViewModelBase, ICanHaveMultipleViews, IHasTabAutomationId
    {
        public NorrorelEnum VersionEnum { get; }
        public string StoredVersionName { get; }

        public override NorrorelTranslateToken DisplayToken { get; }

        private List<INorrorelViewModel> _subViewModels;
        private INorrorelViewModel _selectedSubViewModel;

        public List<INorrorelViewModel> SubViewModels { get => _subViewModels; set
            {
                if (Equals(_subViewModels, value)) return;
                _subViewModels = value;
                OnPropertyChanged();
            }
        }
        public INorrorelViewModel SelectedSubViewModel
        {
            get => _selectedSubViewModel;
            set
            {
                if (Equals(_selectedSubViewModel, value)) return;
                _selectedSubViewModel = value;
                OnPropertyChanged();
            }
        }
        public VersionWrapperViewModel(NorrorelEnum versionEnum, EVersionWrapperView view, string storedVersionName, NorrorelTranslateToken displayTooltip)
        {
            VersionEnum = versionEnum;
            DisplayToken = NorrorelTranslateToken.FromTextAndToolTip(VersionEnum.DisplayToken, displayTooltip);
            //we can not use the framework subview handling for this, as we override the displaytoken
            CurrentView = view.ToString();
            StoredVersionName = storedVersionName;
            // When VersionEnum does not implement IHasTranslateToken, the automation id text falls
            // back to an empty string.
            _tabAutomationIDString = (VersionEnum as IHasTranslateToken)?.TranslateToken.TokenDefaultValue ?? string.Empty;
        }
      
        private string _currentView;
        public string CurrentView 
        { 
            get => _currentView;
            set
            {
                // The comparison is ordinal and case-sensitive. Assigning the same view name again
                // raises no notification.
                if (string.Equals(_currentView, value, StringComparison.Ordinal)) return;
                _currentView = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The explicit implementation exposes the base class's Views dictionary through
        /// ICanHaveMultipleViews.
        /// </summary>
        IDictionary<object, object> ICanHaveMultipleViews.Views => base.Views;

        public void SetSubViewModels(List<INorrorelViewModel> wrappedViewModels)
        {
            SubViewModels = wrappedViewModels;
            // Passing null makes FirstOrDefault throw ArgumentNullException. An empty list leaves
            // the selection null.
            SelectedSubViewModel = SubViewModels.FirstOrDefault();
        }
        public override object GetView(object context = null) => null;

        string _tabAutomationIDString = string.Empty;
        /// <summary>
        /// JsonIgnore keeps the id out of Json.NET serialization. The id is recomputed on each read
        /// from _tabAutomationIDString.
        /// </summary>
        [JsonIgnore]
        public string TabAutomationId => AutomationIdHelper.GetAutomationIdForTabItem(_tabAutomationIDString);
    }
}
