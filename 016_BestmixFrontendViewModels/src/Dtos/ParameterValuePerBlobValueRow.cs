/*
 * A grid row pairing one parameter with a string-keyed dictionary of its ParameterValue entries.
 * The PropertyChanged attribute lets the weaver add change notification to the auto-properties.
 * Every security member reads through Parameter, so Parameter must be assigned before any of them
 * is read.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Dtos
{
    /// <summary>
    /// One row per parameter, holding its value per blob.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ParameterValuePerBlobValueRow : ISecurityItem, ICanBeBlockedBySecurity
    {       
        public ListParameter Parameter { get; set; }

        public Dictionary<string, ParameterValue> ParameterValues { get; set; }

        #region ICanBeBlockedBySecurity

        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get => Parameter.BlockedBySecurity;
            // Writing the current value is a no-op, and any other value throws
            // NotSupportedException, so the blocked state can only come from the parameter.
            set
            {
                if (BlockedBySecurity == value)
                    return;
                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public EntityPermission Permission
        {
            get => Parameter.Permission;
            set
            {
                if (Permission == value)
                    return;
                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public bool HasReadPermission => Parameter.HasReadPermission;

        [JsonIgnore]
        public bool HasUpdatePermission => Parameter.HasUpdatePermission;

        [JsonIgnore]
        public bool HasDeletePermission => Parameter.HasDeletePermission;

        #endregion
    }
}
