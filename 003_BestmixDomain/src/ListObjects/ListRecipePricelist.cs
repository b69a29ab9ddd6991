/*
 * Holds a recipe price list in folder-based list form, keyed by its code and secured by its folder
 * id. Its one extra stored value is the unit id, whose setter skips unchanged values and notifies
 * both the id and the Unit object resolved from it.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects
{
    [Serializable]
    public sealed class ListRecipePricelist : ListObjectWithCodeDescFolder<RecipePricelist>, IHasUnit
    {
        #region UnitId

        public int UnitId
        {
            get => _unitId;
            set
            {
                if(_unitId == value)
                {
                    return;
                }

                // Unit is computed from UnitId on every read, so it is notified alongside the id.
                _unitId = value;
                NotifyOfPropertyChange(() => Unit);
                NotifyOfPropertyChange(() => UnitId);
            }
        }

        private int _unitId;

        /// <inheritdoc />
        [JsonIgnore]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId);

        #endregion

        #region DomainKey / SecurityKey

        /// <inheritdoc />
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <inheritdoc />
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        #endregion
    }
}
