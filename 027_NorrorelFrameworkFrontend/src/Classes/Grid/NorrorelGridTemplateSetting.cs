/*
 * Records whether a grid field key is available and stores the key by its name.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public class NorrorelGridTemplateSetting
    {
        public string? FieldKeyName { get; set; }

        /// <summary>
        /// Only the name is stored, so each get resolves it again through GetByName, and setting
        /// null stores a null name.
        /// </summary>
        public NorrorelGridFieldKey FieldKey
        {
            get => NorrorelGridFieldKey.GetByName(FieldKeyName);
            set => FieldKeyName = value?.Name;
        }

        public bool IsAvailable { get; set; }

        public NorrorelGridTemplateSetting()
        {
        }

        public NorrorelGridTemplateSetting(NorrorelGridFieldKey fieldKey)
        {
            FieldKey = fieldKey;
        }
    }
}
