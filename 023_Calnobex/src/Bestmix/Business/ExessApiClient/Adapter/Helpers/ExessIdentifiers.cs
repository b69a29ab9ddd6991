/*
 * Holds the identifier strings that the adapter and identifier helper put into requests, filters
 * and list mappings, so changing a value changes what is sent to the service wherever it is used.
 */
namespace Bestmix.Business.ExessApiClient.Adapter.Helpers
{
    /// <summary>
    /// Identifier strings as the service expects them. They all start with an underscore and are
    /// matched exactly.
    /// </summary>
    public class ExessIdentifiers
    {
        /// <summary>
        /// Used both as the language of the code, EC and CAS fields and as the key for the "%" and
        /// "kg" unit codes in compositions.
        /// </summary>
        public const string English = "_EN";
        public const string Product = "_PRODUCT";
        public const string ProductCode = "_PRODUCT_CODE";
        public const string CasNumber = "_CAS_NO";
        public const string EcNumber = "_EC_NO";
        public const string EcIndexNumber = "_EC_INDEX_NO";
        public const string Name = "_NAME";
        public const string StateOfAggr = "_STATE_OF_AGGR";
        public const string MayGenerate = "_MAY_GENERATE";
        /// <summary>
        /// The product form, such as Preparation, is sent under this field.
        /// </summary>
        public const string ReachType = "_REACH_TYPE";
        public const string Kg = "_KG";
        public const string Percentage = "_PERCENT";

        /// <summary>
        /// MapGhsTextTypeToExessIdentifier maps each GHS library type to one of these five fields.
        /// </summary>
        public const string HazardStatements = "_HAZARD_STATEMENTS";
        public const string PrecautionaryStatements = "_PRECAUT_STATEMENTS";
        public const string GhsPictogram = "_GHS_PICTO";
        public const string GhsExtraPhrases = "_GHS_EXTRA_PHRASES";
        public const string GhsSignalWord = "_GHS_SIGNAL_WORD";

        /// <summary>
        /// Gas is shared by the physical-state and may-generate lists.
        /// </summary>
        public const string Gas = "_GAS";
        public const string Liq = "_LIQ";
        public const string Sol = "_SOL";

        public const string Article = "_ARTICLE";
        public const string Preparation = "_PREPARATION";
        public const string Substance = "_SUBSTANCE";

        public const string DustMist = "_DUST_MIST";
        public const string Vapour = "_VAPOUR";

        /// <summary>
        /// UfiProduct links a new UFI entity to its product, and UfiOrganisation leads to the
        /// organisation whose Id is read back.
        /// </summary>
        public const string Ufi = "_UFI";
        public const string UfiProduct = "_UFI_PRODUCT";
        public const string FormulationNo = "_FORMULATION_NO";
        public const string UfiOrganisation = "_UFI_ORGANISATION";
    }
}
