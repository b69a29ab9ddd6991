/*
 * Holds equation model settings and keeps a map from each setting's Key to the setting, which
 * ContainsCode and GetByCode query. Sort reorders the items to follow an external key list, and
 * WithoutEmpty filters out settings with nothing meaningful set.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// EquationModelSettingCollection contains multiple EquationModelSettings.
    /// </summary>
    public class EquationModelSettingCollection : BlobValueCollection<EquationModelSetting>
    {
        private readonly ObservableCollectionMap<string, EquationModelSetting> _settingCodeMap;

        #region Ctors

        public EquationModelSettingCollection()
        {
            _settingCodeMap = new ObservableCollectionMap<string, EquationModelSetting>(x => x.Key, this);
        }

        /// <summary>
        /// Chains to the parameterless constructor so the key map exists before AddRange runs.
        /// </summary>
        public EquationModelSettingCollection(IEnumerable<EquationModelSetting> content) : this()
        {
            AddRange(content);
        }

        #endregion Ctors

        /// <summary>
        /// Returns if a setting with a specified code exists.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool ContainsCode(string code)
        {
            return _settingCodeMap.ContainsKey(code);
        }

        public EquationModelSetting GetByCode(string code)
        {
            return _settingCodeMap.GetValue(code);
        }

        /// <summary>
        /// Sorts this collection by the provided reference of code values.
        /// </summary>
        /// <param name="reference"></param>
        public void Sort(IEnumerable<string> reference)
        {
            var referenceOrder = reference.ToList();
            // IndexOf is -1 for keys missing from reference, so those sort first; OrderBy is
            // stable, so ties keep their order. Reference b,a with items c,a,b gives c,b,a.
            var sortedList = Items.OrderBy(obj => referenceOrder.IndexOf(obj.Key)).ToList();
            Items.Clear();
            Items.AddRange(sortedList);
        }

        public override BlobValueCollection<EquationModelSetting> WithoutEmpty()
        {
            // Each Value read deserializes SerializedValue; a setting is dropped when that yields
            // null or an EquationModelBlobValueReference with no ReferenceId, and any other value
            // is kept.
            return new EquationModelSettingCollection(this
                .Where(setting => setting.Value != null)
                .Where(setting =>
                {
                    EquationModelBlobValueReference modelBlobValueReference = setting.Value as EquationModelBlobValueReference;
                    if (modelBlobValueReference == null)
                    {
                        return true;
                    }

                    return modelBlobValueReference.ReferenceId != null;
                }));
        }
    }
}
