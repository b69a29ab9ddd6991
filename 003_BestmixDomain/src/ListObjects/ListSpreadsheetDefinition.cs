/*
 * Holds a spreadsheet definition as a list row identified by its code and secured by its folder.
 * Its subtype is kept as a name string that is turned into a subtype object on each read. The
 * subtype setter ignores case-only changes and notifies both the derived subtype and the name.
 */
#region using statements

using System;
using System.Data.SqlTypes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

#endregion

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    ///   Spreadsheet definition.
    /// </summary>
    public sealed class ListSpreadsheetDefinition : ListObjectWithCodeDescFolder<SpreadsheetDefinition>, IHasDomainSubType<BestmixSpreadsheetDefinitionType>
    {
        #region Properties

        /// <summary>
        ///   Gets the DomainKey.
        ///   Must be unique for complete table.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Code); }
        }

        /// <summary>
        ///   Gets the SecurityKey.
        ///   (Folderid)
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey
        {
            get { return CreateSecurityKey(FolderId); }
        }

        private string _DomainSubTypeName;

        /// <summary>
        /// Storage for DomainSubType
        /// </summary>
        public string DomainSubTypeName
        {
            get { return _DomainSubTypeName; }
            set
            {
                // A name differing only in case is treated as unchanged, so the stored casing is
                // kept.
                if (string.Equals(_DomainSubTypeName, value, StringComparison.OrdinalIgnoreCase)) return;

                _DomainSubTypeName = value;
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }

        /// <summary>
        /// Gets DomainSubType.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType
        {
            // Looked up by name every time it is read, so the setter's DomainSubType notification
            // is what tells bindings to fetch it again.
            get { return NorrorelDomainSubType.GetByName(DomainSubTypeName); }
        }

        #endregion
    }
}
