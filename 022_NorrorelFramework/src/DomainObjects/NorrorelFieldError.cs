/*
 * Holds one validation error for a field: the field's name, the token used to label the field, and
 * the error token with its parameters. FieldName and the error's token together form the domain
 * key. Changing either one therefore notifies DomainKey, so keyed lookups see the new identity.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Norrorel.Framework.DomainObjects
{
    public class NorrorelFieldError : OverwritableObject, IHasDomainKey, IMetaModelObject
    {
        [UsedImplicitly]
        public NorrorelFieldError() { }

        public NorrorelFieldError(string fieldName, string fieldToken, TokenWithParameters error)
        {
            FieldName = fieldName;
            FieldToken = fieldToken;
            Error = error;
        }
        private string _fieldName;
        [DomainKeyField(1)]
        public string FieldName
        {
            get => _fieldName;
            set
            {
                // The domain key is built from FieldName, so DomainKey is notified along with it.
                if (_fieldName == value) return;
                _fieldName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(FieldName));
            }
        }
        private string _fieldToken;
        public string FieldToken
        {
            get => _fieldToken;
            set
            {
                if (_fieldToken == value) return;
                _fieldToken = value;
                // The translated label is looked up from this token name, so it is notified when
                // the name changes.
                NotifyOfPropertyChange(nameof(FieldTokenTranslatedValue));
                NotifyOfPropertyChange(nameof(FieldToken));
            }
        }
        [JsonIgnore]
        public string FieldTokenTranslatedValue => (string) NorrorelEnums.NorrorelTranslateToken.GetByName(FieldToken);

        #region ErrorTokenName
        [JsonIgnore]
        [DomainKeyField(2)]
        public string ErrorTokenName => Error?.Token;
        private TokenWithParameters _error;
        public TokenWithParameters Error
        {
            get => _error;
            set
            {
                if (Equals(_error, value)) return;
                _error = value;
                NotifyOfPropertyChange(nameof(ErrorTokenName));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Error));
            }
        }
        #endregion
        [JsonIgnore]
        public string DomainKey => CreateDomainKey(FieldName, ErrorTokenName);

        /// <summary>
        /// Formats as name, translated label in parentheses, then the error, for example
        /// "Amount(Amount): &lt;error&gt;".
        /// </summary>
        public override string ToString() => $"{FieldName}({FieldTokenTranslatedValue}): {Error}";
    }
}
