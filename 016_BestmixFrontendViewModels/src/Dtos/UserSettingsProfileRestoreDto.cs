/*
 * Holds the options for restoring user settings from a profile and saves them back to the user
 * settings store. The constructor reads the stored profile id and selected category names (both
 * JSON) from the store, builds one row per user setting category, removes the task definition
 * category and, without the Feed feature, the ration categories, then marks the stored categories
 * as selected. Persist writes the current profile id and selected category names back under the
 * same two keys. CanRestoreFromProfile needs both a profile and at least one selected category.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Data;
using Bestmix.Domain;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos
{
    public class UserSettingsProfileRestoreDto : OverwritableObjectWithListObjects
    {
        #region Fields

        private readonly IUserSettingsService _userSettingsService;
        private readonly ApplicationSettings _applicationSettings;

        private int? _profileId;
        private string _userSettingsProfileName;

        #endregion

        #region Constructor & Destructor & Initialize

        public UserSettingsProfileRestoreDto(IUserSettingsService userSettingsService, ApplicationSettings applicationSettings)
        {
            _userSettingsService = userSettingsService;
            _applicationSettings = applicationSettings;

            Initialize();
        }

        private void Initialize()
        {
            // A missing key leaves ProfileId null.
            var stored_profile_id = _userSettingsService.Data.GetValueForKey(NorrorelEnums.UserSettingKey.UserSettingsProfile_Restore_DefaultProfile.Name);
            if (stored_profile_id != null)
            {
                ProfileId = stored_profile_id.FromJson<int>();
            }

            // Rows are built and filtered before stored selections are applied, so a stored name
            // for a removed category marks nothing and is dropped at the next Persist.
            UserSettingCategories.AddRange(NorrorelUserSettingCategory.GetAll().Select(x => new UserSettingCategoryRow(x)));
            UserSettingCategories.RemoveAll(x => x.Category == NorrorelEnums.BestmixUserSettingCategory.TaskDefinition.Name);

            if (!Permissions.HasFeature(NorrorelEnums.BestmixFeature.Feed, false))
            {
                UserSettingCategories.RemoveAll(x => x.Category == NorrorelEnums.BestmixUserSettingCategory.Ration.Name ||
                                                     x.Category == NorrorelEnums.BestmixUserSettingCategory.RationTemplate.Name ||
                                                     x.Category == NorrorelEnums.BestmixUserSettingCategory.RationProject.Name ||
                                                     x.Category == NorrorelEnums.BestmixUserSettingCategory.RationProjectTemplate.Name);
            }

            var stored_usersetting_categories = _userSettingsService.Data.GetValueForKey(NorrorelEnums.UserSettingKey.UserSettingsProfile_Restore_UserSettingCategories.Name);
            if (stored_usersetting_categories != null)
            {
                // A set gives constant-time lookups, and duplicate stored names are harmless.
                var selected_categories = new HashSet<string>(stored_usersetting_categories.FromJson<List<string>>());
                foreach (var row in UserSettingCategories)
                {
                    if (selected_categories.Contains(row.Category))
                    {
                        row.IsSelected = true;
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        public void Persist()
        {
            var vault = _userSettingsService.Data;

            // A null ProfileId is stored as null instead of JSON.
            vault.SetValueForKey(NorrorelEnums.UserSettingKey.UserSettingsProfile_Restore_DefaultProfile.Name, ProfileId?.ToJson());
            // Saves only selected category names, in collection order.
            vault.SetValueForKey(NorrorelEnums.UserSettingKey.UserSettingsProfile_Restore_UserSettingCategories.Name, UserSettingCategories.Where(x => x.IsSelected).Select(x => x.Category).ToList().ToJson());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Falls back to PermissionSet.Unauthorized when the application services or client context
        /// are missing, so the feature check always has a set to query.
        /// </summary>
        private static Norrorel.Framework.Security.PermissionSet Permissions => ViewModelBase.ApplicationServices?.ClientContext?.Permissions ?? PermissionSet.Unauthorized;

        /// <summary>
        /// Resolves the list object for ProfileId each time it is read.
        /// </summary>
        public Bestmix.Domain.ListObjects.ListUserSettingsProfile Profile => GetListObject<ListUserSettingsProfile>(ProfileId, true);

        public int? ProfileId
        {
            get { return _profileId; }
            set
            {
                if (_profileId == value) { return; }
                _profileId = value;
                // Profile and CanRestoreFromProfile both depend on ProfileId, so they are
                // announced with it.
                NotifyOfPropertyChange(() => Profile);
                NotifyOfPropertyChange(() => CanRestoreFromProfile);
                NotifyOfPropertyChange(() => ProfileId);
            }
        }

        public string UserSettingsProfileName
        {
            get { return _userSettingsProfileName; }
            set
            {
                if (string.Equals(_userSettingsProfileName, value, StringComparison.Ordinal)) { return; }
                _userSettingsProfileName = value;
                NotifyOfPropertyChange(() => UserSettingsProfileName);
            }
        }

        /// <summary>
        /// Depends only on whether the application settings name a default profile, not on any
        /// selection in this object.
        /// </summary>
        public bool CanRestoreFromDefault => _applicationSettings.DefaultUserSettingsProfileId.HasValue;

        public bool CanRestoreFromProfile => ProfileId != null && UserSettingCategories.Any(x => x.IsSelected);

        public NorrorelObservableCollection<UserSettingCategoryRow> UserSettingCategories { get; } = new NorrorelObservableCollection<UserSettingCategoryRow>();

        #endregion
    }
}
