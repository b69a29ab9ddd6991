/*
 * Two change-notifying rows: a base row holding only a code, and a derived row that adds a license
 * key and resolves a user list object from that code. Setters return early when the new value
 * equals the current one, so assigning the same code or key twice raises no property-change event.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.Equations
{
    public class EquationModelSettingRow : OverwritableObjectWithListObjects
    {
        private string _code;

        public EquationModelSettingRow()
        {
        }

        public EquationModelSettingRow(string code)
        {
            Code = code;
        }

        public string Code
        {
            get { return _code; }
            set
            {
                if (string.Equals(_code, value)) return;
                _code = value;
                NotifyOfPropertyChange("Code");
            }
        }
    }

    public class EquationModelSettingsRow : EquationModelSettingRow
    {
        private string _licenseKey;

        public EquationModelSettingsRow()
        {
        }

        public EquationModelSettingsRow(string code) : base(code)
        {
        }

        public EquationModelSettingsRow(string code, string license) : base(code)
        {
            LicenseKey = license;
        }

        public ListUser User
        {
            // Resolved on each read from the domain key built from Code, so changing Code changes
            // which user this returns; Name reads through it and so needs that lookup to find a
            // list object.
            get { return GetListObjectByDomainKey<ListUser>(CreateDomainKey(Code)); }
        }

        public string Name
        {
            get { return User.Name; }
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                if (string.Equals(_licenseKey, value)) return;
                _licenseKey = value;
                NotifyOfPropertyChange("LicenseKey");
            }
        }
    }
}
