/*
 * Describes a coded alternative set in a folder that carries an optional display color. The color
 * is persisted as text in Color. ColorObject is a typed view that parses that text on every read
 * and writes back its hex form, so both properties always describe one value. Either setter
 * notifies both names.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class AlternativeSet : DomainObjectWithCodeDescFolder
    {
        public AlternativeSet()
        {
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Code); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get { return CreateSecurityKey(FolderId); }
        }

        [Browsable(false)]
        [ProtectedField, ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField, AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public override int FolderId
        {
            get
            {
                return base.FolderId;
            }
            set
            {
                // Skipping an equal value avoids a redundant SecurityKey notification. SecurityKey
                // is built from FolderId, so it is notified after the base value changes.
                if (FolderId == value) return;

                base.FolderId = value;
                this.NotifyOfPropertyChange("SecurityKey");
            }
        }

        private string _color = null;

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Color")]

        public string Color
        {
            get { return _color; }
            set
            {
                // The comparison is case-insensitive, so replacing "#FF0000" with "#ff0000" is
                // ignored and the original text stays stored.
                if (string.Equals(_color, value, StringComparison.InvariantCultureIgnoreCase)) return;

                _color = value;
                this.NotifyOfPropertyChange("ColorObject");
                this.NotifyOfPropertyChange("Color");
            }
        }

        [JsonIgnore]
        public NorrorelColor ColorObject
        {
            // Parsed on each read and never cached; the text may be a hex value or a color name.
            get { return NorrorelColor.FromHexValueOrName(Color); }
            set
            {
                if (Equals(ColorObject, value)) return;

                // Null clears Color through the null-conditional call. A color assigned here is
                // always stored in hex form, even if it was picked by name.
                Color = value?.ToHexValue();
                this.NotifyOfPropertyChange("ColorObject");
            }
        }

    }
}
