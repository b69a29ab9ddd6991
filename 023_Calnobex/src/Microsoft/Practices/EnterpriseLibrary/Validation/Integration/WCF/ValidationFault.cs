// The fault the Exess services declare in their [FaultContract]s, which no file declares; written
// from those attributes (name, namespace) and the ValidationDetail contract beside it.
#pragma warning disable 1591

namespace www.microsoft.com.practices.EnterpriseLibrary._2007._01.wcf.validation {
    
    [System.Runtime.Serialization.DataContractAttribute(Name="ValidationFault", Namespace="http://www.microsoft.com/practices/EnterpriseLibrary/2007/01/wcf/validation")]
    public partial class ValidationFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Microsoft.Practices.EnterpriseLibrary.Validation.Integration.WCF.ValidationDetail[] Details { get; set; }
    }
}
