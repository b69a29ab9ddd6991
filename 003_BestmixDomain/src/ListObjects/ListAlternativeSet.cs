/*
 * List entry for an alternative set that stores its colour as a string and also exposes it as a
 * NorrorelColor; both properties go through the same string field.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListAlternativeSet : ListObjectWithCodeDescFolder<AlternativeSet>
    {
        #region Fields

        private string? _color;

        #endregion

        #region Properties

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        public string? Color
        {
            get => _color;
            set
            {
                if (string.Equals(_color, value, StringComparison.Ordinal)) return;

                _color = value;
                NotifyOfPropertyChange(nameof(ColorObject));
                NotifyOfPropertyChange(nameof(Color));
            }
        }

        [JsonIgnore]
        public NorrorelColor ColorObject
        {
            // The stored string is parsed on every read and 0.5 opacity is applied, so the
            // setter's equality check compares against this half-opaque colour.
            get => NorrorelColor.FromHexValueOrName(Color).WithOpacity(0.5);
            set
            {
                if (Equals(ColorObject, value)) return;

                // Writes through Color, which notifies both properties when the hex text changes;
                // a null colour clears the text.
                Color = value?.ToHexValue();
                NotifyOfPropertyChange(nameof(ColorObject));
            }
        }

        #endregion
    }
}
