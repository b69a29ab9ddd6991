/*
 * Records, per form field key, whether the field is available and mandatory. The key is stored
 * only as its name and looked up again through GetByName on every read, and assigning null stores
 * a null name.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.Classes.Form
{
    public class NorrorelFormTemplateSetting
    {
        public string FieldKeyName { get; set; }
        public NorrorelFormFieldKey FieldKey { get => NorrorelFormFieldKey.GetByName(FieldKeyName); set => FieldKeyName = value?.Name; }
        public bool IsAvailable { get; set; }
        public bool IsMandatory { get; set; }

        public NorrorelFormTemplateSetting()
        {

        }
        public NorrorelFormTemplateSetting(NorrorelFormFieldKey fieldKey)
        {
            this.FieldKey = fieldKey;
        }
    }
}
