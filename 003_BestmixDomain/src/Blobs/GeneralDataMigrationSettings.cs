/*
 * Holds the settings for one data migration run as a blob object that can be written to and read
 * from JSON with Newtonsoft.Json. Each stored value sits in a private field behind a public
 * property. The property's setter compares the incoming value with the stored one and returns
 * early when they match; otherwise it writes the field and calls NotifyOfPropertyChange with the
 * property's name. Deserialization goes through the parameterless constructor and then the
 * setters. The six-argument constructor routes its arguments through those same setters.
 * ApplicationType is not stored: it is looked up from ApplicationTypeName on every read and is
 * left out of JSON.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

#nullable enable

namespace Bestmix.Domain.Blobs {

    /// <summary>
    /// Derives from BlobObject, which supplies NotifyOfPropertyChange. No setter validates its
    /// value, so ranges, nulls and consistency between related settings such as ModifiedSince and
    /// ModifiedTill are not checked anywhere in this class.
    /// </summary>
    public class GeneralDataMigrationSettings : BlobObject {

        /// <summary>
        /// Reference fields are initialised with null! only to satisfy the nullable context. After
        /// the parameterless constructor they really are null until a setter or the deserializer
        /// assigns them, so a reader cannot rely on them being non-null.
        /// </summary>
        private string _tenant = null!;
        private string _userName = null!;
        private string _server = null!;
        /// <summary>
        /// Value-type fields start at their defaults (0 or false), and this matters for change
        /// detection: a setter call that passes that default returns early without notifying.
        /// </summary>
        private int _englishDataLanguageId;
        private int _batchSize;
        private int _parallelBatches;
        private string _sourceCode = null!;
        private string _periodCode = null!;
        /// <summary>
        /// Null means the value was never set or was cleared. The same holds for _modifiedTill.
        /// </summary>
        private DateTime? _modifiedSince;
        private DateTime? _modifiedTill;
        private bool _onlyItemsAvailableForTheCloud;
        /// <summary>
        /// The only field with a non-null starting value is this one, which takes the Name of the
        /// feed application type. ApplicationType therefore resolves from that name until something
        /// else is assigned, including after deserializing JSON that lacks the ApplicationTypeName
        /// property.
        /// </summary>
        private string _applicationTypeName = BestmixMigrationApplicationType.MigrationApplicationTypeFeed.Name;
        /// <summary>
        /// Nullable, so "no log ID" (null) is distinct from an ID of 0. Nullable.Equals in the
        /// setter treats two nulls as equal.
        /// </summary>
        private int? _logMessages;
        private bool _onlyNew;
        private string _MigrationApiUrl = null!;
        private string _MigrationEnvironmentCode = null!;
        private bool _defaultBackend;
        private int? _unitSystemId;
        private string _PrefixIngredientEquation = null!;
        private string _PrefixRecipeAnalysisEquation = null!;
        private string _PrefixRecipeConstraintsEquation = null!;
        private string _PrefixRationEquation = null!;
        private string _PrefixRationProjectEquation = null!;
        private string _FolderPrefixConcentrateFolder = null!;
        private string _FolderPrefixMixFolder = null!;
        private string _PrefixMix = null!;
        private string _PrefixConcentrate = null!;

        private string _PrefixExtraInformation = null!;

        private string _RationPrefixConcentrateFolder = null!;

        private string _RationProjectTemplatePrefixRationProjectReport = null!;

        private string _RationTemplatePrefixRationReport = null!;

        private string _RationTemplatePrefixLoadingSheetReport = null!;

        private string _PrefixRecipeReport = null!;

        private string _ReportDefinitionPrefixRationReport = null!;

        private string _ReportDefinitionPrefixLoadingSheetReport = null!;

        private string _PrefixConcentrateReport = null!;

        private string _PrefixRecipeProjectReport = null!;

        private string _ReportDefinitionPrefixRationProjectReport = null!;

        private string _PrefixIngredientParameter = null!;

        private string _PrefixRecipeParameter = null!;

        private string _PrefixRationParameter = null!;

        private string _PrefixOriginParameter = null!;

        private string _PrefixNutrientLosses = null!;

        private string _PrefixProcessDeviations = null!;

        private string _PrefixShelflifeOverdosing = null!;
        private bool _importExtraInformations;
        private bool _skipCompoundConstraints;
        /// <summary>
        /// The folder and ID lists are held by reference: the object keeps whatever list instance
        /// is assigned. A caller that holds on to that list and later mutates it therefore changes
        /// these settings without any notification.
        /// </summary>
        private List<int> _ingredientSelectedFolders = null!;

        private List<int> _ingredientPricelistSelectedFolders = null!;

        private List<int> _nutrientSelectionTableSelectedFolders = null!;

        private List<int> _rationSelectedFolders = null!;

        private List<int> _ingredientSiteIds = null!;

        private List<int> _ingredientCustomerIds = null!;

        private List<int> _ingredientPricelistSiteIds = null!;

        private List<int> _ingredientPricelistCustomerIds = null!;
        /// <summary>
        /// The three base unit codes are independent strings with no link to UnitSystemId, so
        /// changing one never notifies for the others.
        /// </summary>
        private string _weightBaseUnitCode = null!;
        private string _otherBaseUnitCode = null!;
        private string _currencyBaseUnitCode = null!;

        private string _originTypeCode = null!;

        /// <summary>
        /// Tells Newtonsoft.Json to use this parameterless constructor. It leaves every field at
        /// its initializer, and the serializer then fills the properties through their setters.
        /// Each setter notifies when the incoming value differs from that initial state.
        /// </summary>
        [JsonConstructor]
        public GeneralDataMigrationSettings() {
        }

        /// <summary>
        /// Sets the six core connection and batching values through their properties rather than
        /// the fields, so each one that differs from its field default raises a notification. For
        /// example, batchSize 0 leaves _batchSize at 0 with no notification, while 50 stores 50 and
        /// notifies BatchSize. No argument is checked, so null strings or non-positive counts are
        /// stored as given.
        /// </summary>
        public GeneralDataMigrationSettings(string tenant, string userName, string server, int englishDataLanguageId, int batchSize, int parallelBatches) {
            Tenant = tenant;
            UserName = userName;
            Server = server;
            EnglishDataLanguageId = englishDataLanguageId;
            BatchSize = batchSize;
            ParallelBatches = parallelBatches;
        }

        /// <summary>
        /// Omgeving waar gemigreerd mee gaat naar toe
        /// </summary>
        public string Tenant {
            // Returns the stored field directly. The value is null when neither a constructor
            // argument nor the deserializer supplied one.
            get => _tenant;
            set {
                // Ordinal comparison is exact and case-sensitive, so going from "tenant" to
                // "Tenant" counts as a change. Two nulls compare equal and return early, while
                // null against any string counts as a change.
                if (string.Equals(_tenant, value, StringComparison.Ordinal))
                    return;
                _tenant = value;
                // The field is written before NotifyOfPropertyChange is called, so anything the
                // notification triggers that reads Tenant gets the new value.
                NotifyOfPropertyChange(nameof(Tenant));
            }
        }
        /// <summary>
        /// Gebruikerscode om op Migration-API in te loggen
        /// </summary>
        public string UserName {
            get => _userName;
            set {
                // Same ordinal rule as Tenant. A value differing only in letter case is stored and
                // notified as a change.
                if (string.Equals(_userName, value, StringComparison.Ordinal))
                    return;
                _userName = value;
                NotifyOfPropertyChange(nameof(UserName));
            }
        }
        /// <summary>
        /// DB-Server waar gemigreerd mee moet naartoe
        /// </summary>
        public string Server {
            get => _server;
            set {
                // Stored exactly as given; no trimming or normalisation is applied before the
                // comparison.
                if (string.Equals(_server, value, StringComparison.Ordinal))
                    return;
                _server = value;
                NotifyOfPropertyChange(nameof(Server));
            }
        }
        /// <summary>
        /// De taal waarin het engels is
        /// </summary>
        public int EnglishDataLanguageId {
            get => _englishDataLanguageId;
            set {
                // Plain integer equality. Assigning 0 to a fresh object returns here without
                // notifying, because 0 is already the field's default.
                if (_englishDataLanguageId == value)
                    return;
                _englishDataLanguageId = value;
                NotifyOfPropertyChange(nameof(EnglishDataLanguageId));
            }
        }
        /// <summary>
        /// Het aantal elementen die per request naar Migration API gestuurd worden
        /// </summary>
        public int BatchSize {
            get => _batchSize;
            set {
                // Any int is accepted, including 0 and negative numbers; this check only filters
                // out unchanged values.
                if (_batchSize == value)
                    return;
                _batchSize = value;
                NotifyOfPropertyChange(nameof(BatchSize));
            }
        }
        /// <summary>
        /// Het aantal parallelle verzoeken die naar Migration API gestuurd worden
        /// </summary>
        public int ParallelBatches {
            get => _parallelBatches;
            set {
                // Like BatchSize, no lower or upper limit is applied. Setting this value never
                // notifies for BatchSize, and the reverse also holds.
                if (_parallelBatches == value)
                    return;
                _parallelBatches = value;
                NotifyOfPropertyChange(nameof(ParallelBatches));
            }
        }

        /// <summary>
        /// Migreer van Bestmix Omgeving
        /// </summary>
        public string SourceCode {
            get => _sourceCode;
            set {
                // Ordinal comparison, so a source code that differs only in case is a separate
                // value and notifies.
                if (string.Equals(_sourceCode, value, StringComparison.Ordinal))
                    return;
                _sourceCode = value;
                NotifyOfPropertyChange(nameof(SourceCode));
            }
        }


        /// <summary>
        /// Migreer van Bestmix Periode
        /// </summary>
        public string PeriodCode {
            get => _periodCode;
            set {
                // Independent of SourceCode. Changing one does not notify for the other, even
                // though both are typically set together.
                if (string.Equals(_periodCode, value, StringComparison.Ordinal))
                    return;
                _periodCode = value;
                NotifyOfPropertyChange(nameof(PeriodCode));
            }
        }

        /// <summary>
        /// Alleen artikelen sinds
        /// </summary>
        public DateTime? ModifiedSince {
            get => _modifiedSince;
            set {
                // Nullable.Equals treats two nulls as equal and a null against a date as
                // different. For two dates it uses DateTime equality, which compares ticks only.
                // Assigning the same instant with a different DateTimeKind therefore returns
                // early, and the stored Kind stays as it was.
                if (Nullable.Equals(_modifiedSince, value))
                    return;
                _modifiedSince = value;
                NotifyOfPropertyChange(nameof(ModifiedSince));
            }
        }

        /// <summary>
        /// Alleen artikelen tot
        /// </summary>
        public DateTime? ModifiedTill {
            get => _modifiedTill;
            set {
                // Set independently of ModifiedSince. Nothing here stops ModifiedTill from being
                // earlier than ModifiedSince.
                if (Nullable.Equals(_modifiedTill, value))
                    return;
                _modifiedTill = value;
                NotifyOfPropertyChange(nameof(ModifiedTill));
            }
        }


        /// <summary>
        /// Alleen artikelen toepassen waarbij "Beschikbaar in Bestmix Cloud" aanstaat en artikelen bij afdelingne waar "Bij nieuwe artikelen standaardbeschikbaar" aanstaat.
        /// </summary>
        public bool OnlyItemsAvailableForTheCloud {
            get => _onlyItemsAvailableForTheCloud;
            set {
                // Boolean equality; assigning false to a fresh object returns early because false
                // is the default.
                if (_onlyItemsAvailableForTheCloud == value)
                    return;
                _onlyItemsAvailableForTheCloud = value;
                NotifyOfPropertyChange(nameof(OnlyItemsAvailableForTheCloud));
            }
        }

        public string ApplicationTypeName {
            get => _applicationTypeName;
            set {
                // Ordinal comparison against the current name, which starts as the feed type's
                // Name rather than null.
                if (string.Equals(_applicationTypeName, value, StringComparison.Ordinal))
                    return;
                _applicationTypeName = value;
                // ApplicationType is computed from this name, so it is notified as well. Without
                // this line, anything bound to ApplicationType would keep showing the type for the
                // old name. ApplicationType is notified before ApplicationTypeName itself.
                NotifyOfPropertyChange(nameof(ApplicationType));
                NotifyOfPropertyChange(nameof(ApplicationTypeName));
            }
        }

        /// <summary>
        /// Sla berichten op in de Migration-API database en geef de ID van de Migrationlog mee.
        /// </summary>
        public int? LogMessages {
            get => _logMessages;
            set {
                // Going from null to 5 notifies, from 5 to 5 returns early, and from 5 to null
                // notifies.
                if (Nullable.Equals(_logMessages, value))
                    return;
                _logMessages = value;
                NotifyOfPropertyChange(nameof(LogMessages));
            }
        }

        /// <summary>
        /// Alleen items migreren die nog niet bestaan in LCM (Op basis van ExternalID.) Als bijvoorbeeld de Productie-omgeving gemigreerd is met 1 Bestmix omgeving en je wil de Development met een andere omgeving migreren dan moet deze optie actief zijn. Tevens moet het ExternalID van beide omgevingen (Development en productie) verschillend zijn.
        /// </summary>
        public bool OnlyNew {
            get => _onlyNew;
            set {
                // Boolean equality. This flag only changes what is stored and notified; nothing in
                // this class reads it.
                if (_onlyNew == value)
                    return;
                _onlyNew = value;
                NotifyOfPropertyChange(nameof(OnlyNew));
            }
        }

        /// <summary>
        /// Url van Migration-API voorzien van het pad naar de controller
        /// </summary>
        public string MigrationApiUrl {
            get => _MigrationApiUrl;
            set {
                // Stored as given, with no URL parsing. A trailing slash or a different letter
                // case makes a different value, which is stored and notified.
                if (string.Equals(_MigrationApiUrl, value, StringComparison.Ordinal))
                    return;
                _MigrationApiUrl = value;
                NotifyOfPropertyChange(nameof(MigrationApiUrl));
            }
        }

        /// <summary>
        /// Environment van Migration-API waar naartoe wordt gemigreerd
        /// </summary>
        public string MigrationEnvironmentCode {
            get => _MigrationEnvironmentCode;
            set {
                // Ordinal comparison like the other code strings; null and a set code are
                // different values.
                if (string.Equals(_MigrationEnvironmentCode, value, StringComparison.Ordinal))
                    return;
                _MigrationEnvironmentCode = value;
                NotifyOfPropertyChange(nameof(MigrationEnvironmentCode));
            }
        }

        /// <summary>
        /// Maak van de standaard items een BackEnd van LCM
        /// </summary>
        public bool DefaultBackend {
            get => _defaultBackend;
            set {
                // Starts as false, so turning it on from a fresh object always notifies.
                if (_defaultBackend == value)
                    return;
                _defaultBackend = value;
                NotifyOfPropertyChange(nameof(DefaultBackend));
            }
        }

        /// <summary>
        /// Eenheidsstelsel waar naartoe wordt gecconverteerd
        /// </summary>
        public int? UnitSystemId {
            get => _unitSystemId;
            set {
                // Nullable.Equals makes null and an ID two different states. Going from null to 1
                // notifies, and from 1 back to null notifies again.
                if (Nullable.Equals(_unitSystemId, value))
                    return;
                _unitSystemId = value;
                NotifyOfPropertyChange(nameof(UnitSystemId));
            }
        }


        /// <summary>
        /// Excluded from JSON because it has no setter and is rebuilt from ApplicationTypeName.
        /// GetByName runs on every read, so the result follows the current name rather than a
        /// cached value.
        /// </summary>
        [JsonIgnore]
        public BestmixMigrationApplicationType ApplicationType => BestmixMigrationApplicationType.GetByName(ApplicationTypeName);

        /// <summary>
        /// The Prefix string properties from here down follow the same ordinal compare-then-notify
        /// pattern. Each stores the raw string with no trimming or null handling.
        /// </summary>
        public string PrefixIngredientEquation {
            get => _PrefixIngredientEquation;
            set {
                if (string.Equals(_PrefixIngredientEquation, value, StringComparison.Ordinal))
                    return;
                _PrefixIngredientEquation = value;
                NotifyOfPropertyChange(nameof(PrefixIngredientEquation));
            }
        }
        /// <summary>
        /// Separate from PrefixIngredientEquation; each equation prefix has its own field and
        /// notification.
        /// </summary>
        public string PrefixRecipeAnalysisEquation {
            get => _PrefixRecipeAnalysisEquation;
            set {
                if (string.Equals(_PrefixRecipeAnalysisEquation, value, StringComparison.Ordinal))
                    return;
                _PrefixRecipeAnalysisEquation = value;
                NotifyOfPropertyChange(nameof(PrefixRecipeAnalysisEquation));
            }
        }
        public string PrefixRecipeConstraintsEquation {
            get => _PrefixRecipeConstraintsEquation;
            set {
                if (string.Equals(_PrefixRecipeConstraintsEquation, value, StringComparison.Ordinal))
                    return;
                _PrefixRecipeConstraintsEquation = value;
                NotifyOfPropertyChange(nameof(PrefixRecipeConstraintsEquation));
            }
        }
        public string PrefixRationEquation {
            get => _PrefixRationEquation;
            set {
                if (string.Equals(_PrefixRationEquation, value, StringComparison.Ordinal))
                    return;
                _PrefixRationEquation = value;
                NotifyOfPropertyChange(nameof(PrefixRationEquation));
            }
        }
        public string PrefixRationProjectEquation {
            get => _PrefixRationProjectEquation;
            set {
                if (string.Equals(_PrefixRationProjectEquation, value, StringComparison.Ordinal))
                    return;
                _PrefixRationProjectEquation = value;
                NotifyOfPropertyChange(nameof(PrefixRationProjectEquation));
            }
        }
        /// <summary>
        /// The two FolderPrefix values are stored apart from PrefixMix and PrefixConcentrate, so
        /// setting a folder prefix does not change the matching item prefix.
        /// </summary>
        public string FolderPrefixConcentrateFolder {
            get => _FolderPrefixConcentrateFolder;
            set {
                if (string.Equals(_FolderPrefixConcentrateFolder, value, StringComparison.Ordinal))
                    return;
                _FolderPrefixConcentrateFolder = value;
                NotifyOfPropertyChange(nameof(FolderPrefixConcentrateFolder));
            }
        }
        public string FolderPrefixMixFolder {
            get => _FolderPrefixMixFolder;
            set {
                if (string.Equals(_FolderPrefixMixFolder, value, StringComparison.Ordinal))
                    return;
                _FolderPrefixMixFolder = value;
                NotifyOfPropertyChange(nameof(FolderPrefixMixFolder));
            }
        }
        /// <summary>
        /// Ordinal comparison, so prefixes that differ only in case are distinct values.
        /// </summary>
        public string PrefixMix {
            get => _PrefixMix;
            set {
                if (string.Equals(_PrefixMix, value, StringComparison.Ordinal))
                    return;
                _PrefixMix = value;
                NotifyOfPropertyChange(nameof(PrefixMix));
            }
        }
        public string PrefixConcentrate {
            get => _PrefixConcentrate;
            set {
                if (string.Equals(_PrefixConcentrate, value, StringComparison.Ordinal))
                    return;
                _PrefixConcentrate = value;
                NotifyOfPropertyChange(nameof(PrefixConcentrate));
            }
        }

        /// <summary>
        /// Stored independently of ImportExtraInformations; changing one does not notify for the
        /// other.
        /// </summary>
        public string PrefixExtraInformation {
            get => _PrefixExtraInformation;
            set {
                if (string.Equals(_PrefixExtraInformation, value, StringComparison.Ordinal))
                    return;
                _PrefixExtraInformation = value;
                NotifyOfPropertyChange(nameof(PrefixExtraInformation));
            }
        }

        /// <summary>
        /// Distinct from FolderPrefixConcentrateFolder. The two concentrate folder prefixes are
        /// separate settings and can hold different values.
        /// </summary>
        public string RationPrefixConcentrateFolder {
            get => _RationPrefixConcentrateFolder;
            set {
                if (string.Equals(_RationPrefixConcentrateFolder, value, StringComparison.Ordinal))
                    return;
                _RationPrefixConcentrateFolder = value;
                NotifyOfPropertyChange(nameof(RationPrefixConcentrateFolder));
            }
        }

        /// <summary>
        /// The report prefixes below come in pairs, for example RationTemplatePrefixRationReport
        /// and ReportDefinitionPrefixRationReport. Each member of a pair is stored and notified on
        /// its own.
        /// </summary>
        public string RationProjectTemplatePrefixRationProjectReport {
            get => _RationProjectTemplatePrefixRationProjectReport;
            set {
                if (string.Equals(_RationProjectTemplatePrefixRationProjectReport, value, StringComparison.Ordinal))
                    return;
                _RationProjectTemplatePrefixRationProjectReport = value;
                NotifyOfPropertyChange(nameof(RationProjectTemplatePrefixRationProjectReport));
            }
        }

        public string RationTemplatePrefixRationReport {
            get => _RationTemplatePrefixRationReport;
            set {
                if (string.Equals(_RationTemplatePrefixRationReport, value, StringComparison.Ordinal))
                    return;
                _RationTemplatePrefixRationReport = value;
                NotifyOfPropertyChange(nameof(RationTemplatePrefixRationReport));
            }
        }

        public string RationTemplatePrefixLoadingSheetReport {
            get => _RationTemplatePrefixLoadingSheetReport;
            set {
                if (string.Equals(_RationTemplatePrefixLoadingSheetReport, value, StringComparison.Ordinal))
                    return;
                _RationTemplatePrefixLoadingSheetReport = value;
                NotifyOfPropertyChange(nameof(RationTemplatePrefixLoadingSheetReport));
            }
        }

        public string PrefixRecipeReport {
            get => _PrefixRecipeReport;
            set {
                if (string.Equals(_PrefixRecipeReport, value, StringComparison.Ordinal))
                    return;
                _PrefixRecipeReport = value;
                NotifyOfPropertyChange(nameof(PrefixRecipeReport));
            }
        }

        /// <summary>
        /// Setting this does not touch RationTemplatePrefixRationReport, even though the two names
        /// refer to the same report kind.
        /// </summary>
        public string ReportDefinitionPrefixRationReport {
            get => _ReportDefinitionPrefixRationReport;
            set {
                if (string.Equals(_ReportDefinitionPrefixRationReport, value, StringComparison.Ordinal))
                    return;
                _ReportDefinitionPrefixRationReport = value;
                NotifyOfPropertyChange(nameof(ReportDefinitionPrefixRationReport));
            }
        }

        public string ReportDefinitionPrefixLoadingSheetReport {
            get => _ReportDefinitionPrefixLoadingSheetReport;
            set {
                if (string.Equals(_ReportDefinitionPrefixLoadingSheetReport, value, StringComparison.Ordinal))
                    return;
                _ReportDefinitionPrefixLoadingSheetReport = value;
                NotifyOfPropertyChange(nameof(ReportDefinitionPrefixLoadingSheetReport));
            }
        }

        public string PrefixConcentrateReport {
            get => _PrefixConcentrateReport;
            set {
                if (string.Equals(_PrefixConcentrateReport, value, StringComparison.Ordinal))
                    return;
                _PrefixConcentrateReport = value;
                NotifyOfPropertyChange(nameof(PrefixConcentrateReport));
            }
        }

        public string PrefixRecipeProjectReport {
            get => _PrefixRecipeProjectReport;
            set {
                if (string.Equals(_PrefixRecipeProjectReport, value, StringComparison.Ordinal))
                    return;
                _PrefixRecipeProjectReport = value;
                NotifyOfPropertyChange(nameof(PrefixRecipeProjectReport));
            }
        }

        public string ReportDefinitionPrefixRationProjectReport {
            get => _ReportDefinitionPrefixRationProjectReport;
            set {
                if (string.Equals(_ReportDefinitionPrefixRationProjectReport, value, StringComparison.Ordinal))
                    return;
                _ReportDefinitionPrefixRationProjectReport = value;
                NotifyOfPropertyChange(nameof(ReportDefinitionPrefixRationProjectReport));
            }
        }

        /// <summary>
        /// The parameter prefixes for ingredient, recipe, ration and origin are four independent
        /// strings, each compared ordinally.
        /// </summary>
        public string PrefixIngredientParameter {
            get => _PrefixIngredientParameter;
            set {
                if (string.Equals(_PrefixIngredientParameter, value, StringComparison.Ordinal))
                    return;
                _PrefixIngredientParameter = value;
                NotifyOfPropertyChange(nameof(PrefixIngredientParameter));
            }
        }

        public string PrefixRecipeParameter {
            get => _PrefixRecipeParameter;
            set {
                if (string.Equals(_PrefixRecipeParameter, value, StringComparison.Ordinal))
                    return;
                _PrefixRecipeParameter = value;
                NotifyOfPropertyChange(nameof(PrefixRecipeParameter));
            }
        }

        public string PrefixRationParameter {
            get => _PrefixRationParameter;
            set {
                if (string.Equals(_PrefixRationParameter, value, StringComparison.Ordinal))
                    return;
                _PrefixRationParameter = value;
                NotifyOfPropertyChange(nameof(PrefixRationParameter));
            }
        }

        /// <summary>
        /// Independent of OriginTypeCode; changing one does not notify for the other.
        /// </summary>
        public string PrefixOriginParameter {
            get => _PrefixOriginParameter;
            set {
                if (string.Equals(_PrefixOriginParameter, value, StringComparison.Ordinal))
                    return;
                _PrefixOriginParameter = value;
                NotifyOfPropertyChange(nameof(PrefixOriginParameter));
            }
        }

        /// <summary>
        /// Same compare-then-notify pattern. Null and a set value are different, so the first
        /// assignment after construction notifies.
        /// </summary>
        public string PrefixNutrientLosses {
            get => _PrefixNutrientLosses;
            set {
                if (string.Equals(_PrefixNutrientLosses, value, StringComparison.Ordinal))
                    return;
                _PrefixNutrientLosses = value;
                NotifyOfPropertyChange(nameof(PrefixNutrientLosses));
            }
        }

        public string PrefixProcessDeviations {
            get => _PrefixProcessDeviations;
            set {
                if (string.Equals(_PrefixProcessDeviations, value, StringComparison.Ordinal))
                    return;
                _PrefixProcessDeviations = value;
                NotifyOfPropertyChange(nameof(PrefixProcessDeviations));
            }
        }

        /// <summary>
        /// The last of the prefix strings. Like the others, it is stored as given.
        /// </summary>
        public string PrefixShelflifeOverdosing {
            get => _PrefixShelflifeOverdosing;
            set {
                if (string.Equals(_PrefixShelflifeOverdosing, value, StringComparison.Ordinal))
                    return;
                _PrefixShelflifeOverdosing = value;
                NotifyOfPropertyChange(nameof(PrefixShelflifeOverdosing));
            }
        }

        /// <summary>
        /// False after construction. The JSON property only needs to be present when true for the
        /// value to change.
        /// </summary>
        public bool ImportExtraInformations {
            get => _importExtraInformations;
            set {
                if (_importExtraInformations == value)
                    return;
                _importExtraInformations = value;
                NotifyOfPropertyChange(nameof(ImportExtraInformations));
            }
        }

        /// <summary>
        /// Boolean equality. A repeated assignment of the same value raises nothing.
        /// </summary>
        public bool SkipCompoundConstraints {
            get => _skipCompoundConstraints;
            set {
                if (_skipCompoundConstraints == value)
                    return;
                _skipCompoundConstraints = value;
                NotifyOfPropertyChange(nameof(SkipCompoundConstraints));
            }
        }

        public List<int> IngredientSelectedFolders {
            get => _ingredientSelectedFolders;
            set {
                // The static object.Equals used here compares List<int> by reference, since List
                // does not override Equals. Assigning a new list with the same items still
                // notifies, and two nulls return early. Adding to the existing list notifies
                // nothing because the setter is never called.
                if (Equals(_ingredientSelectedFolders, value))
                    return;
                _ingredientSelectedFolders = value;
                NotifyOfPropertyChange(nameof(IngredientSelectedFolders));
            }
        }

        public List<int> IngredientPricelistSelectedFolders {
            get => _ingredientPricelistSelectedFolders;
            set {
                // Same reference comparison as IngredientSelectedFolders. Reassigning the
                // identical instance after mutating it returns early.
                if (Equals(_ingredientPricelistSelectedFolders, value))
                    return;
                _ingredientPricelistSelectedFolders = value;
                NotifyOfPropertyChange(nameof(IngredientPricelistSelectedFolders));
            }
        }

        public List<int> NutrientSelectionTableSelectedFolders {
            get => _nutrientSelectionTableSelectedFolders;
            set {
                // A new list, even an equal one, replaces the stored reference and notifies.
                if (Equals(_nutrientSelectionTableSelectedFolders, value))
                    return;
                _nutrientSelectionTableSelectedFolders = value;
                NotifyOfPropertyChange(nameof(NutrientSelectionTableSelectedFolders));
            }
        }

        public List<int> RationSelectedFolders {
            get => _rationSelectedFolders;
            set {
                // Null here is a separate state from an empty list. Both pass through this
                // reference check unchanged.
                if (Equals(_rationSelectedFolders, value))
                    return;
                _rationSelectedFolders = value;
                NotifyOfPropertyChange(nameof(RationSelectedFolders));
            }
        }

        public List<int> IngredientSiteIds {
            get => _ingredientSiteIds;
            set {
                // The site and customer ID lists use the same reference rule. Swapping [1, 2] for
                // another list holding [1, 2] still notifies.
                if (Equals(_ingredientSiteIds, value))
                    return;
                _ingredientSiteIds = value;
                NotifyOfPropertyChange(nameof(IngredientSiteIds));
            }
        }

        public List<int> IngredientCustomerIds {
            get => _ingredientCustomerIds;
            set {
                // Stored by reference. Later changes a caller makes to the assigned list show up
                // here without a notification.
                if (Equals(_ingredientCustomerIds, value))
                    return;
                _ingredientCustomerIds = value;
                NotifyOfPropertyChange(nameof(IngredientCustomerIds));
            }
        }

        public List<int> IngredientPricelistSiteIds {
            get => _ingredientPricelistSiteIds;
            set {
                // Kept apart from IngredientSiteIds, so the price-list sites can differ from the
                // ingredient sites.
                if (Equals(_ingredientPricelistSiteIds, value))
                    return;
                _ingredientPricelistSiteIds = value;
                NotifyOfPropertyChange(nameof(IngredientPricelistSiteIds));
            }
        }

        public List<int> IngredientPricelistCustomerIds {
            get => _ingredientPricelistCustomerIds;
            set {
                // The last list setting. Its reference-equality check works the same way as for
                // the other lists.
                if (Equals(_ingredientPricelistCustomerIds, value))
                    return;
                _ingredientPricelistCustomerIds = value;
                NotifyOfPropertyChange(nameof(IngredientPricelistCustomerIds));
            }
        }

        /// <summary>
        /// Gewicht base code
        /// </summary>
        public string WeightBaseUnitCode {
            get => _weightBaseUnitCode;
            set {
                // Ordinal comparison, so "KG" and "kg" are different codes.
                if (string.Equals(_weightBaseUnitCode, value, StringComparison.Ordinal))
                    return;
                _weightBaseUnitCode = value;
                NotifyOfPropertyChange(nameof(WeightBaseUnitCode));
            }
        }

        /// <summary>
        /// Overige unit waarden base code
        /// </summary>
        public string OtherBaseUnitCode {
            get => _otherBaseUnitCode;
            set {
                // Independent of WeightBaseUnitCode and CurrencyBaseUnitCode.
                if (string.Equals(_otherBaseUnitCode, value, StringComparison.Ordinal))
                    return;
                _otherBaseUnitCode = value;
                NotifyOfPropertyChange(nameof(OtherBaseUnitCode));
            }
        }

        /// <summary>
        /// Valuta base code
        /// </summary>
        public string CurrencyBaseUnitCode {
            get => _currencyBaseUnitCode;
            set {
                // Stored as given, with no check against any currency list.
                if (string.Equals(_currencyBaseUnitCode, value, StringComparison.Ordinal))
                    return;
                _currencyBaseUnitCode = value;
                NotifyOfPropertyChange(nameof(CurrencyBaseUnitCode));
            }
        }

        public string OriginTypeCode {
            get => _originTypeCode;
            set {
                // Ordinal comparison, with the same null and case rules as the other codes.
                if (string.Equals(_originTypeCode, value, StringComparison.Ordinal))
                    return;
                _originTypeCode = value;
                NotifyOfPropertyChange(nameof(OriginTypeCode));
            }
        }
    }
}
