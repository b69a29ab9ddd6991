using System;

namespace Norrorel.Framework;

/// <summary>
/// Holds both compile-time constants and mutable static fields. Only the const members can be used
/// in attribute arguments and switch case labels.
/// </summary>
public static class Constants
{
    /// <summary>
    /// defines 'fps' of refreshing the displayed MemoryUsage (in ms)
    /// </summary>
    public const Int32 DEBUG_MEMORYUSAGE_REFRESH_TIMERTICK_IN_MILLISEC = 5000;

    /// <summary>
    /// defines area of memory that is observed by the memory tracking
    /// </summary>
    public const String MEMORY_COUNTING_AREA = "Process";

    /// <summary>
    /// defines type of memory that gets collected by the memory tracking
    /// </summary>
    public const String TYPE_OF_MEMORY_COLLECTION = "Working Set - Private";

    /// <summary>
    /// Indicates, that a value could not be determined or doesn't exist
    /// </summary>
    public const String NULLSTR = "Null";

    /// <summary>
    /// Defines, which data language is loaded on startup (in case the database is empty).
    /// </summary>
    public const Int32 DEFAULT_LANGUAGE_ID = 1;

    /// <summary>
    /// Defines the default unit system loaded on startup (in case the database is empty).
    /// </summary>
    public const String DEFAULT_UNITSYSTEM = "kg";

    /// <summary>
    /// Size of gzip file header. Signature indicating gzip contents and other data splitting the deflate stream and chunks of deflate data.
    /// </summary>
    public const UInt16 GZIP_LEAD_BYTES = 35615;

    /// <summary>
    /// Method name of Norrorel Notification Hub
    /// </summary>
    public const String NOTIFICATIONHUB = "NorrorelNotificationHub";

    /// <summary>
    /// No reference mapping result should be loaded and inserted into the resulting entity collections.
    /// </summary>
    public const Int16 NO_REFMAP_ID = -1;

    /// <summary>
    /// Intentionally should be a neutral value. Use this value in case you need a value for e.g. a referer, but the value is
    /// not used (e.g. for calls on a subclass instance).
    /// </summary>
    public const Int32 NONE = 0;

    /// <summary>
    /// System value. The referer's values should be loaded, but are hidden in the user interface.
    /// </summary>
    public const Int32 SYSTEM_ID = -1;

    /// <summary>
    /// Equal to NONE.
    /// </summary>
    public const Int32 ALL_ENTITIES_ID = -2;

    /// <summary>
    /// Customer and site ids of a working data set: unknown (none chosen, as ALL_ENTITIES_ID) and base (general, as SYSTEM_ID).
    /// </summary>
    public const Int32 UnknownCustomerId = ALL_ENTITIES_ID;
    public const Int32 BaseCustomerId = SYSTEM_ID;
    public const Int32 BaseSiteId = SYSTEM_ID;

    /// <summary>
    /// the id of an entity in the ui is invalid.
    /// </summary>
    public const Int32 INVALID_ID = Int32.MinValue;

    /// <summary>
    /// The value is invalid. 
    /// </summary>
    public const Double INVALID_VALUE = Double.NegativeInfinity;

    /// <summary>
    /// code page label which holds information on runs in cloud or not
    /// </summary>
    public const string RUNSINCLOUD = "RunsInCloud";

    public const string USEMEMORYWORKINGCOPYCACHE = "UseMemoryWorkingCopyCache";

    public const string USETENANTCACHE = "UseTenantCache";

    public const String SEQUENCEFIELDNAME = "HiddenSequencerField";

    public const String FieldsToMap = "FieldsToMap";
    public const String LIST = "List";

    public const String ENABLEAPIFUNCTIONLOG = "EnableApiFunctionLog";

    /// <summary>
    /// Used by domain values such as item field values as 
    /// a fallback when respecting the recursive update principle. This 
    /// value is used when there isn't a reasonable default value for a
    /// silent or value level property that increases by its parent value.
    /// </summary>
    public const Double RECURSIVEUPDATE_FALLBACK = 999999;

    public const String NO_PROVIDER_SET = "NO PROVIDER SET";

    /// <summary>
    /// Duration of the tooltip if the underlying control has no property set, 
    /// in milliseconds.
    /// </summary>
    public const Int32 TOOLTIP_DURATION = 30000;

    /// <summary>
    /// Refmaps limit per entity. It¨s used to avoid the impact on the db when a big amount
    /// of refmapids is sent back from the api.
    /// </summary>
    public const Int32 REFMAPS_PERENTITY_LIMIT = 30;

    /// <summary>
    /// the maximum time allowed for backend calls that can take longer for long running server functions, in milliseconds.
    /// </summary>
    public const int MAXTIME_ALLOWED_FOR_LONGRUNNING_BACKEND_CALL = 30000;

    /// <summary>
    /// Defines the maximal amount of allowed decimals.
    /// </summary>
    public const int TOLERANCE_DECIMALS = 6;
    /// <summary>
    /// Matches TOLERANCE_DECIMALS: 6 decimals give 0.000001. Change both together.
    /// </summary>
    public const double TOLERANCE = 0.000001;
    /// <summary>
    /// Ten times looser than TOLERANCE (0.00001), so amounts shown in the UI count as equal at 5
    /// decimals.
    /// </summary>
    public const double TOLERANCE_AMOUNTS_UI = 0.00001;
    public const double TOLERANCE_CONSTRAINTS_UI = 0.000001;
    /// <summary>
    /// Derived from TOLERANCE (-0.000001), so it follows any change to TOLERANCE automatically.
    /// </summary>
    public const double TOLERANCE_NEGATIVE = -1 * TOLERANCE;

    /// <summary>
    /// Under the hood, excel can handle double values as big as the BIGGEST_EXCEL_NUMBER.
    /// </summary>
    public const double BIGGEST_EXCEL_NUMBER = 9.99999999999999E+307;


    /// <summary>
    /// Defines an epsilon to tolerate rounding errors in the solver.
    /// </summary>
    public const Double TOLERANCE_AMOUNTSOLVER = 0.000001;
    /// <summary>
    /// Use -3 cause -1 and -2 are already in use.
    /// </summary>
    public const Int32 DUMMY_FORECASTLIST_ID = -3;

    public const String EQUATIONCONTEXT = "EquationContext";

    #region Styles


    /// <summary>
    /// Private base unit. The public indentations derive from it: 25, 50 and 75.
    /// </summary>
    const int FormFieldIndentationUnit = 25;

    public const int FormFieldFirstLevelIndentation = FormFieldIndentationUnit;

    public const int FormFieldSecondLevelIndentation = 2 * FormFieldIndentationUnit;

    public const int FormFieldThirdLevelIndentation = 3 * FormFieldIndentationUnit;

    public const String GridOneRowOrColumn = "*";

    /// <summary>
    /// Two star-sized rows or columns sharing the space, split by one Auto-sized row or column.
    /// </summary>
    public const String GridTwoRowsOrColumns = "*,Auto,*";

    #endregion

    /// <summary>
    /// These are mutable static fields, not const. Any code can reassign them at runtime, and they
    /// cannot serve as switch case labels.
    /// </summary>
    public static string USERDOMAINTYPENAME = "User";

    public static string DATALANGUAGEDOMAINTYPENAME = "DataLanguage";

    public static string FOLDERDOMAINTYPENAME = "Folder";

    public static string SECURITYROLEDOMAINTYPENAME = "SecurityRole";

    public static string APPLICATIONSETTINGDOMAINTYPENAME = "ApplicationSetting";

    public static string USERSETTINGDOMAINTYPENAME = "UserSetting";

    public static string EQUATIONMODELDOMAINTYPENAME = "EquationModel";

    public static string DOMAINKEYPREFIX = "key_";

    /// <summary>
    /// Same character as SECURITYKEYSEPARATOR, but the two are separate fields and can diverge.
    /// </summary>
    public static string DOMAINKEYSEPARATOR = "|";

    public static string SECURITYKEYPREFIX = "skey_";

    public static string SECURITYKEYNONE = "none";

    public static string SECURITYKEYSEPARATOR = "|";

    /// <summary>
    /// Includes '|', the same character as the domain and security key separators.
    /// </summary>
    public static readonly char[] InvalidCodeCharacters = { '|', '\"' };

    public static string REF_MAPPING_ID_SEPARATOR = "-";

    public static double DEFAULTBUTTONSIZE_ENTITYOVERVIEWMINIBAR = 32;

    public static double DEFAULTBUTTONSIZE_ENTITYDETAILMINIBAR = 22;

    public static double DEFAULTBUTTONSIZE_COLUMNHEADERBUTTON = 16;

    /// <summary>
    /// Padded with spaces, so it differs from the bare "|" used for domain and security keys.
    /// </summary>
    public static string EQUATIONKEYSEPARATOR = " | ";

    public static string REPORT_EXCLUDED_DATA = "ExcludedDataSourceCategories";

    public static int PARTICULATE_CONTAMINATION_UNIT_FACTOR = 1000;

    public static int MAXGRIDSORTINDEX = 99; //a grid will by default only have max. 99 rows...
}
