/*
 * Holds the per-context state: a session, working-dataset and local-settings dictionaries,
 * application settings and a time zone id. SessionToken and Permissions are read through Session
 * and fall back to null and PermissionSet.Unauthorized when no session is set. Derived classes
 * decide RunsOnClientSide.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Security;
using Norrorel.Framework.Session;

namespace Norrorel.Framework.Core
{
    public abstract class NorrorelContextBase : INorrorelContext
    {
        protected NorrorelContextBase()
        {
            // Every key is added with a null value up front, so indexer reads such as
            // CurrentDataLanguageId's never throw KeyNotFoundException.
            WorkingDataset = NorrorelWorkingDatasetKey.GetAll().ToDictionary(x => x, x => (object)null);
            LocalSettings = NorrorelLocalSettingsKey.GetAll().ToDictionary(x => x, x => (object)null);
        }

        public NorrorelSession Session { get; set; }
        
        public abstract bool RunsOnClientSide { get; }

        public string SessionToken =>
            Session?.SessionToken;

        public int CurrentDataLanguageId
        {
            // Convert.ToInt32 turns the null seeded by the constructor into 0, so this reads 0
            // until a language id is set.
            get => Convert.ToInt32(WorkingDataset[NorrorelWorkingDatasetKey.CurrentDataLanguageId]);
            set => WorkingDataset[NorrorelWorkingDatasetKey.CurrentDataLanguageId] = value;
        }

        public Dictionary<NorrorelWorkingDatasetKey, object> WorkingDataset { get; set; }
        public Dictionary<NorrorelLocalSettingsKey, object> LocalSettings { get; set; }
        public Dictionary<string, IApplicationSetting> ApplicationSettings { get; set; }
        public string CurrentTimeZoneId { get; set; }

        public PermissionSet Permissions =>
            Session?.PermissionSet ?? PermissionSet.Unauthorized;
    }
}
