/*
 * Declares exception codes as static fields of a NorrorelEnum subclass, each with a severity
 * (ExceptionCodeType) and a default translation attribute. Registered instances live in the
 * per-type dictionary that every NorrorelEnum shares, so the static GetByName and GetAll here only
 * narrow the base lookups to this type. Each instance carries a TranslateToken, which the
 * inherited DisplayValue prefers over Name, and an ExceptionCodeType exposed through
 * IHasExceptionCodeType. NorrorelEnum.AddEnum itself throws with the Enums code from this class
 * when a name repeats.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.NorrorelEnums;

/// <summary>
/// Because this class implements IHasTranslateToken, the inherited DisplayValue shows
/// TranslateToken.TokenTranslatedValue and falls back to Name when the token is null.
/// </summary>
public class NorrorelExceptionCode : NorrorelEnum, IHasTranslateToken, IHasExceptionCodeType
{
    #region EnumDeclarations

    #region Message only

    /// <summary>
    /// None of these fields has an initialiser, so each reads as null until an instance is
    /// assigned; throwing with a code before then passes null as the code.
    /// </summary>
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("SessionExpired", "Your session has expired")]
    public static NorrorelExceptionCode SessionExpired;
    /// <summary>
    /// The default text names the request header 'EntityPassword', so renaming that header also
    /// means changing this message.
    /// </summary>
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Wrong item password", "This entity is password protected. No or wrong password was set in the api call header 'EntityPassword'")]
    public static NorrorelExceptionCode WrongItemPassword;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("NoCode", "No description found")]
    public static NorrorelExceptionCode NoCode;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("NoConnection", "No internet connection available")]
    public static NorrorelExceptionCode NoConnection;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Notification", "There was an error in the notification handling")]
    public static NorrorelExceptionCode Notification;

    /// <summary>
    /// The translation key 'Domain' differs from the field name, as do DiffPatch,
    /// MissingUserSettingsKey and MissingTranslation further down, so neither can be derived from
    /// the other.
    /// </summary>
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Domain", "There was an error in the Domain")]
    public static NorrorelExceptionCode DomainException;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("DiffPatch", "There was an error in the DiffPatching engine")]
    public static NorrorelExceptionCode DiffPatchException;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Database", "There was an error with the database or repository")]
    public static NorrorelExceptionCode Database;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("ApiFunction", "Error occurred in execution of an Api function")]
    public static NorrorelExceptionCode ApiFunction;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("SharedFunction", "Error occurred in execution of a Shared function")]
    public static NorrorelExceptionCode SharedFunction;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("ToRefactor", "Elements to refactor")]
    public static NorrorelExceptionCode ToRefactor;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Web", "There was a web related error")]
    public static NorrorelExceptionCode Web;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("DialogError", "The viewmodel doesn not implement IDialogWrappable or IDialog so could not be shown as a dialog")]
    public static NorrorelExceptionCode DialogError;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Concurrency", "There was a concurrency error")]
    public static NorrorelExceptionCode Concurrency;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Security", "There was a security error")]
    public static NorrorelExceptionCode Security;

    /// <summary>
    /// Marked Warning rather than Error; the only other Warning codes are Translation,
    /// ScriptingSfrWarnings and DatabaseReadOnly, and every remaining field is Error.
    /// </summary>
    [ExceptionCodeType(ExceptionCodeType.Warning)]
    [DefaultTranslation("MissingUserSettingsKey", "There is a missing UserSettingsKey")]
    public static NorrorelExceptionCode MissingUserSettings;

    [ExceptionCodeType(ExceptionCodeType.Warning)]
    [DefaultTranslation("MissingTranslation", "There is a missing TranslationToken")]
    public static NorrorelExceptionCode Translation;
    #endregion

    #region Exception only
    /// <summary>
    /// AddEnum throws a NorrorelException with this code when a second enum with the same name,
    /// compared without case, is registered under the same type; the message includes the existing
    /// entry's internal id.
    /// </summary>
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Internal error in NorrorelEnum", "There was an internal error in the NorrorelEnum system")]
    public static NorrorelExceptionCode Enums;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Internal error", "There was an internal error")]
    public static NorrorelExceptionCode Internal;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Internal error in WPF Framework", "There was an internal error in the WPF framework system")]
    public static NorrorelExceptionCode WpfFramework;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Working copy", "There was an internal error in the Working copy framework system")]
    public static NorrorelExceptionCode WorkingCopy;

    /// <summary>
    /// From here on most entries pass DefaultTranslation a single text, where the earlier ones pass
    /// a short key and a longer message.
    /// </summary>
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Invalid form value")]
    public static NorrorelExceptionCode InvalidFormItem;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Script error")]
    public static NorrorelExceptionCode Scripting;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("SFR Error")]
    public static NorrorelExceptionCode ScriptingSfrError;

    /// <summary>
    /// The only Scripting code marked Warning; its Error counterpart is ScriptingSfrError.
    /// </summary>
    [ExceptionCodeType(ExceptionCodeType.Warning)]
    [DefaultTranslation("SFR Warnings")]
    public static NorrorelExceptionCode ScriptingSfrWarnings;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("RefMapping", "An error with referential mapping")]
    public static NorrorelExceptionCode RefMapping;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("CalveTix Error")]
    public static NorrorelExceptionCode ScriptingCalveTixError;
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Sustell Error")]
    public static NorrorelExceptionCode ScriptingSustellError;
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("MyFeedPrintError")]
    public static NorrorelExceptionCode ScriptingMyFeedPrintError;
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Label Equation Error")]
    public static NorrorelExceptionCode LabelEquationError;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Self Referencing Loop Error")]
    public static NorrorelExceptionCode SelfReferencingLoopError;
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Audit trail")]
    public static NorrorelExceptionCode AuditTrail;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Check read table")]
    public static NorrorelExceptionCode CheckReadTable;
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Calculate product price error")]
    public static NorrorelExceptionCode ScriptingProductPriceError;
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("CNCPS Request Error")]
    public static NorrorelExceptionCode CNCPSRequestError;
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Corrupted data detected Error")]
    public static NorrorelExceptionCode CorruptedDataDetectedError;
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Queue error")]
    public static NorrorelExceptionCode Queue;

    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("You have no connection to JALDATIA® User Manager. You need to contact your application manager.")]
    public static NorrorelExceptionCode SubscriptionManagerUnavailable;
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Gurobi Optimization")]
    public static NorrorelExceptionCode GurobiOptimization;
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Link with invalid structure")]
    public static NorrorelExceptionCode LinkWithInvalidStructure;

    [ExceptionCodeType(ExceptionCodeType.Warning)]
    [DefaultTranslation("The database is currently in read-only mode for maintenance. Write operations are temporarily disabled.")]
    public static NorrorelExceptionCode DatabaseReadOnly;
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("Unexpected deployment error")]
    public static NorrorelExceptionCode Deployment;
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("DairySim Error")]
    public static NorrorelExceptionCode ScriptingDairySimError;
    [ExceptionCodeType(ExceptionCodeType.Error)]
    [DefaultTranslation("UpH prediction Error")]
    public static NorrorelExceptionCode ScriptingUpHPredictionError;
    #endregion
    #endregion

    #region Properties

    /// <summary>
    /// Read by the inherited DisplayValue: when set, its TokenTranslatedValue is shown, and when
    /// null, Name is shown. Browsable(false) hides it from property grids.
    /// </summary>
    [Browsable(browsable: false)] public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Settable severity that holds default(ExceptionCodeType) until it is assigned.
    /// </summary>
    public ExceptionCodeType ExceptionCodeType { get; set; }
    #endregion

    #region Methods

    /// <summary>
    /// Delegates to NorrorelEnum.GetByName&lt;T&gt;. A null or whitespace name returns null. The
    /// lookup ignores case because the per-type dictionary uses InvariantCultureIgnoreCase, so
    /// 'security' finds an entry named 'Security'. On a miss it scans GetAll and compares
    /// upper-cased names, returning null if nothing matches.
    /// </summary>
    public static NorrorelExceptionCode GetByName(string name) { return GetByName<NorrorelExceptionCode>(name); }

    /// <summary>
    /// Builds a new list on each call from the values registered directly under
    /// NorrorelExceptionCode. When that set is missing or empty, it scans every registered type
    /// instead and returns an empty list, not null, if nothing is found.
    /// </summary>
    public static List<NorrorelExceptionCode> GetAll(){ return GetAll<NorrorelExceptionCode>(); }
    #endregion
}
