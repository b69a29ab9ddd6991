namespace Calnobex.Exess.Services {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PredefinedCompositionContext", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum PredefinedCompositionContext : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsEu = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsCa = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsGb = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsJa = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsMx = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsId = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsAr = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsVn = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsZa = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsUn = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsUs = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsCl = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsRu = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsSg = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsTw = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsKr = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsAu = 17,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsMy = 18,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsNz = 19,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsTr = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsTh = 21,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsBr = 22,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SdsPh = 23,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AdrCalculation = 24,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CsclVolumeTracking = 25,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DsdDpdCalculation = 26,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EchaCLNotification = 27,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IfraCalculation = 28,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReachVolumeTracking = 29,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TcscaVolumeTracking = 30,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        KkdikVolumeTracking = 31,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        KReachVolumeTracking = 32,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CdrVolumeTracking = 33,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SevesoCalculation = 34,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CosmeticsCMR = 35,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VOC = 36,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BFR = 37,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeclarationSynapse = 38,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pcn = 39,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UkreachVolumeTracking = 40,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ProductBaseComponentShowStatus", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum ProductBaseComponentShowStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Always = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Never = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Auto = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undisclosed = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ProductLibraryType", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum ProductLibraryType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductLibraryEntityType = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Annex6 = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Jcdb = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        QualisysLv = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LOLI = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SRICI = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CalnobexOelValues = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        COSING = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BIG = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LimitValues = 9,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RemoveInheritanceValues", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum RemoveInheritanceValues : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Blank = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllExceptStatusFields = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Specific = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllExceptSpecific = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ReportFormat", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum ReportFormat : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Word = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Excel = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pdf = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Text = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Html = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PdfWord = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Bartender = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WordDocx = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExcelXlsx = 8,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ReportTemplateType", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum ReportTemplateType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Word = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Excel = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SdsRegion", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum SdsRegion : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Eu = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Taiwan = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Korea = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Brazil = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        China = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Un = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Us = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mexico = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Canada = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Singapore = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Thailand = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Australia = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Malaysia = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NewZealand = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Turkey = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Japan = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Indonesia = 17,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Argentina = 18,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Vietnam = 19,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SouthAfrica = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Chile = 21,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Russia = 22,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Philippines = 23,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TransportRegulation", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum TransportRegulation : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ADR = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DOT = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IMDG = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IATA = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ADN = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RID = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ADG = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TDG = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        JTT617 = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NOM = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UNRTDG = 11,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UfiStatusAfterCalculation", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum UfiStatusAfterCalculation : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotCalculated = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoNewUfiRequired = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NewUfiRequiredNewFormulationNumberNeeded = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NewUfiGenerated = 5,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ValueType", Namespace="http://schemas.datacontract.org/2004/07/Calnobex.Exess.Services")]
    public enum ValueType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        String = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ListItemList = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DocumentList = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Integer = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Boolean = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Date = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Translation = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Numeric = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GhsClassicationList = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Composition = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CompositionCollection = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LanguageList = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Image = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IntegerList = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NumericListValue = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Byte = 15,
    }
}

namespace System.Net.Mail {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MailPriority", Namespace="http://schemas.datacontract.org/2004/07/System.Net.Mail")]
    public enum MailPriority : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Normal = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Low = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        High = 2,
    }
}
