/*
 * Holds compile-time constants for the domain layer: database batch sizes, maximum text lengths,
 * default decimal counts, rounding-factor settings, grid and font defaults, marker strings and a
 * solver settings block. Because every member is const, C# copies its value into each assembly
 * that references it at compile time, so changing one here needs dependent assemblies rebuilt to
 * see the new value.
 */
namespace Bestmix.Domain
{
    public static class JaldatiaConstants
    {
        /// <summary>
        /// The batch sizes differ per operation: 50 for working-copy saves, 200 for working-copy
        /// deletes, 1000 for entity saves and fetches by id.
        /// </summary>
        public const int DB_WORKINGCOPYSAVE_BATCHSIZE = 50;

        public const int DB_WORKINGCOPYDELETE_BATCHSIZE = 200;

        public const int DB_SAVE_ENTITIES_BATCHSIZE = 1000;

        public const int DB_FETCHBYIDS_BATCHSIZE = 1000;

        public const int CODE_MAXLENGTH = 20;

        public const int USER_EMAIL_MAXLENGTH = 255;

        /// <summary>
        /// Each of these defaults is 2 decimals, while composition and minimum difference
        /// percentage below use 4.
        /// </summary>
        public const int DEFAULT_NUMBER_OF_DECIMALS_UNIT = 2;
        public const int DEFAULT_NUMBER_OF_DECIMALS_PRICE = 2;
        public const int DEFAULT_NUMBER_OF_DECIMALS_THRESHOLD = 2;
        public const int DEFAULT_NUMBER_OF_DECIMALS_PERCENT = 2;
        public const int DEFAULT_NUMBER_OF_DECIMALS_QUANTITY = 2;
        public const int DEFAULT_NUMBER_OF_DECIMALS_COEFFICIENTVALUES = 2;

        // Composition
        public const int DEFAULT_NUMBER_OF_DECIMALS_COMPOSITION = 4;

        // Mindiffperc
        public const int DEFAULT_NUMBER_OF_DECIMALS_MINDIFFPERC = 4;

        /// <summary>
        /// Large project. 
        /// </summary>
        public const int LARGE_PROJECT = 30;

        public const int MAX_NUMBER_OF_SAMPLES = 50;

        /// <summary>
        /// The AND-query limit (10) is a tenth of the plain query limit (100).
        /// </summary>
        public const int MAX_NUMBER_OF_COMPOSITION_MATERIALS_IN_AND_QUERY = 10;

        public const int MAX_NUMBER_OF_COMPOSITION_MATERIALS_IN_QUERY = 100;

        /// <summary>
        /// The rounding-factor sign is stored as a one-character string, not a char.
        /// </summary>
        public const string ROUNDINGFACTORSIGN_PLUS = "+";

        public const string ROUNDINGFACTORSIGN_MINUS = "-";

        /// <summary>
        /// Rounding factors keep 4 decimals, while the floating-point setting below allows 8.
        /// </summary>
        public const int ROUNDINGFACTORDECIMALS = 4;

        public const int ROUNDINGFACTORFLOATINGPOINT = 8;

        /// <summary>
        /// Equal to 1e-5, ten times the default minimum difference percentage of 1e-6.
        /// </summary>
        public const double MINIMAL_AMOUNT_USED = 0.00001;

        /// <summary>
        /// PARAMETER(Audit etc)
        /// </summary>
        public const int PARAMETER_DESCRIPTION_MAXLENGTH = 2000;

        /*Reference: APP-18416*/
        public const string ROUNDING_FACTOR_REGEX = "[\\+\\-0-9][\\.\\,0-9]*";

        /*Reference: APP-18905*/
        public const double PARAMETER_GRIDCONTEXT_MINHEIGHT = 130.00;
        /// <summary>
        /// Same 130.00 minimum height as the parameter grid above, kept as its own constant so
        /// either can change alone.
        /// </summary>
        public const double PARAMETRICS_ANALYSIS_GRIDCONTEXT_MINHEIGHT = 130.00;

        /// <summary>
        /// Description for materials, ingredients, boxes, formulas
        /// </summary>
        public const int DESCRIPTION_MAXLENGTH = 100;

        /// <summary>
        /// Declaration description for materials where no internationalization is needed
        /// </summary>
        public const int DECLARATION_DESCRIPTION_MAXLENGTH = 300;

        /// <summary>
        /// Extended description for materials, ingresients
        /// </summary>
        public const int EXTDESCRIPTION_MAXLENGTH = 200;

        /// <summary>
        /// ENumber for materials
        /// </summary>
        public const int ENUMBER_MAXLENGTH = 20;

        /// <summary>
        /// Declared short, unlike the int lengths; 800 fits well within its range.
        /// </summary>
        public const short FIXED_TEXT_MAXLENGTH = 800;

        //Reference : APP-25008
        public const string BLOCKED_VIEW = "ViewBlocked";

        /// <summary>
        /// Font defaults are a family name, a color name and a point size of 12.
        /// </summary>
        public const string DEFAULT_FONT_NAME = "Times New Roman";
        public const string DEFAULT_FONT_COLOR = "Black";
        public const int DEFAULT_FONT_SIZE = 12;
        public const int DEFAULT_BATCHWEIGHT_MULTIBLEND_POSTPROCESSING = 1000;

        public const int COMMIT_PRODUCT_BATCH_SIZE = 15;
        public const string FIELD_TOKEN_PREFIX = "Field_";

        public const int INCORRECT_ABSOLUTE_VALUE = 9999;

        public const string REHYDRATION_TAG = "{REHYDRATION}";

        public const string FOOTNOTE_SYMBOL = "*"; //APP-30786

        public const string LABELSTRING = "Label"; // APP-30469_31
        public const string PRODUCTSPECIFICATIONSTRING = "ProductSpecification";// APP-30469_31

        /* Reference : APP-31234 */
        // Reference : APP-35837
        // Increased from 0.0001 to 0.000001, to resolve the issue
        public const double DEFAULT_MINIMUM_DIFFERENCE_PERCENTAGE = 0.000001;

        public const string NO_TRANSLATION_CODE = "nt-NT"; // APP-68120
        /// <summary>
        /// Declared double although the value is whole.
        /// </summary>
        public const double MINIMUM_VALUE_FOR_BIN_ALLOCATION = 500; // APP-80158

        /* Reference : APP-80158 */
        public const string UNSPECIFIED_CODE_STRING = "Unspecified";

        /// <summary>
        /// Gets the PostgreSQL schema name for Jaldatia tables
        /// </summary>
        /// Reference : APP-268610
        public const string JALDATIA_SCHEMA_NAME = "jaldatia";

        /// <summary>
        /// Carriage-return and line-feed pairs separate four key=value lines, and the string also
        /// starts and ends with one, so each setting stays on its own line when joined onto other
        /// settings text.
        /// </summary>
        public const string SOLVER_NO_SCALING = "\r\nFixedCompositionScaleFactor=1\r\nMinScaledRHS=0\r\nSolverDoScale=0\r\nAddObjectiveAsConstraint=1\r\n";
    }
}
