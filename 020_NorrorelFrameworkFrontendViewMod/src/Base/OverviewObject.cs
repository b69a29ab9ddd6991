using Newtonsoft.Json;
using PropertyChanged;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Frontend.ViewModels.Base {
    /// <summary>
    /// Fody weaves change notification into every auto-property setter.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class OverviewObject : IHasId, IHasAutomationId, ISelectCheckBox {
        public int Id { get; set; }
        public NorrorelDomainType DomainType { get; set; }
        public object SelectionValue { get; set; }
        /// <summary>
        /// Excluded from Newtonsoft.Json serialization, so a deserialized row has a null
        /// AutomationId until set again.
        /// </summary>
        [JsonIgnore]
        public string AutomationId { get; set; }
    }
}
