using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Helpers
{
    public static class UserSettingsProfileHelper
    {
        public static void MergeIntoUserSettings(UserSetting userSetting, UserSetting overrideUserSettings, IList<NorrorelUserSettingCategory> categories)
        {
            // A HashSet makes the category check constant-time for each setting; duplicate
            // categories in the list are harmless.
            var categoiresHashSet = new HashSet<NorrorelUserSettingCategory>(categories);
            foreach (var userSetting1 in overrideUserSettings.ControlUserSettings)
            {
                var category = GetCategory(userSetting1.Key);
                if (categoiresHashSet.Contains(category))
                {
                    // Removing by key first keeps the target from holding two settings with the
                    // same key. Clone keeps the target from sharing instances with the override
                    // source.
                    userSetting.ControlUserSettings.RemoveByDomainKey(userSetting1.Key);
                    userSetting.ControlUserSettings.Add(userSetting1.Clone());
                }
            }

            // Data settings are merged with the same category filter as control settings. Settings
            // outside the listed categories, including those that resolve to Uncategorized unless
            // that is listed, keep their existing values.
            foreach (var userSetting1 in overrideUserSettings.DataUserSettings)
            {
                var category = GetCategory(userSetting1.Key);
                if (categoiresHashSet.Contains(category))
                {
                    userSetting.DataUserSettings.RemoveByDomainKey(userSetting1.Key);
                    userSetting.DataUserSettings.Add(userSetting1.Clone());
                }
            }
        }

        /// <summary>
        /// Determines the category of a user setting by its key name.
        /// The lookup is in 
        /// 1) the default list, that are defined in NorrorelEnums.NorrorelUserSettingKey
        /// 2) generic settings, whose key has the form Generic_[category]
        /// 3) keys ending with the default suffix, which are looked up without that suffix
        /// 
        /// If the category cant be determined, Uncategorized is returned.
        /// </summary>
        /// <param name="userSettingKeyName"></param>
        /// <returns></returns>
        public static NorrorelUserSettingCategory GetCategory(string userSettingKeyName)
        {
            var userSettingKey = NorrorelUserSettingKey.GetByName(userSettingKeyName);
            if (userSettingKey != null)
            {
                //SKYNC-518
                return userSettingKey.UserSettingCategory ?? NorrorelUserSettingCategory.Uncategorized;
            }

            // A key without '_' followed by a category, such as "Generic", makes array[1] throw
            // IndexOutOfRangeException. For "Generic_Foo_Bar" only "Foo" is looked up.
            var array = userSettingKeyName.Split('_');
            if (array.First() == "Generic")
            {
                //SKYNC-518
                return NorrorelUserSettingCategory.GetByName(array[1]) ?? NorrorelUserSettingCategory.Uncategorized;
            }

            if (userSettingKeyName.EndsWith(UserSettingBase.DefaultSuffix))
            {
                // Strips the suffix and recurses, so "X" + DefaultSuffix gets the category of "X".
                // Recursion ends because each call shortens the key.
                return GetCategory(userSettingKeyName.Substring(0, userSettingKeyName.Length - UserSettingBase.DefaultSuffix.Length));
            }

            return NorrorelUserSettingCategory.Uncategorized;
        }
    }
}
