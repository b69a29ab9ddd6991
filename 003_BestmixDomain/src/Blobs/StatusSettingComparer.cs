/*
 * Compares StatusSetting instances by value: two settings are equal when ActionName and IsEnabled
 * both match.
 */
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
    public class StatusSettingComparer : IEqualityComparer<StatusSetting>
    {
        public bool Equals(StatusSetting firstSetting, StatusSetting secondSetting)
        {
            // The null-conditional reads make two null settings equal, while a null setting never
            // equals a non-null one, since IsEnabled then compares null with a bool.
            if (firstSetting?.ActionName != secondSetting?.ActionName)
            {
                return false;
            }

            return firstSetting?.IsEnabled == secondSetting?.IsEnabled;
        }

        /// <summary>
        /// Hashes the same two fields that Equals compares, so equal settings share a hash code.
        /// </summary>
        public int GetHashCode(StatusSetting statusSetting) => HashCode.Combine(statusSetting.ActionName, statusSetting.IsEnabled);
    }
}
