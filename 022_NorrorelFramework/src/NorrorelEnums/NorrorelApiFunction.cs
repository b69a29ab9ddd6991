/*
 * Declares a catalogue of API functions as static fields of one class derived from NorrorelEnum,
 * so each function is a typed value and not a plain enum member. Attributes on each field describe
 * it: the domain interface it runs on, the entity permission level it requests, whether it runs
 * without a working copy, and for a few an image name or a valid-entity requirement. Instance
 * properties carry a translation token, a display order and further per-function settings such as
 * queued execution and feature names. Name lookups and full listings go through the generic
 * helpers of the base class, narrowed to this type by the two hiding methods at the end, and
 * ToString yields the function's Name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.NorrorelEnums
{
    /// <summary>
    /// Implementing IHasTranslateToken and IHasDisplaySequence through the two properties below
    /// lets any code written against those interfaces label and order functions without depending
    /// on this class.
    /// </summary>
    public class NorrorelApiFunction : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
    {
        /// <summary>
        /// Browsable(false) hides the property from designers and property grids that honour
        /// System.ComponentModel.BrowsableAttribute; code can still read and set it.
        /// </summary>
        [Browsable(false)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Nullable, so a function with no sequence set can be told apart from one set to 0; a
        /// double also lets an entry sit between two others, for example 1.5 between 1 and 2.
        /// </summary>
        [Browsable(false)]
        public double? DisplaySequence { get; set; }



        /// <summary>
        /// Every RequiredPermission in this catalogue uses
        /// ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission, so entries differ only in
        /// the EntityPermission level they name; this entry and the next are declared against
        /// IApplicationSetting, not IDomainObject.
        /// </summary>
        [ExecutesOnDomainType(typeof(IApplicationSetting))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Update, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction SaveApplicationSettings;
        

        

        /// <summary>
        /// Gated on Update, the same level as SaveApplicationSettings, not on Read.
        /// </summary>
        [ExecutesOnDomainType(typeof(IApplicationSetting))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Update, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction GetSecureApplicationSettings;
        

        /// <summary>
        /// Requests EntityPermission.None, as do the Batch reads, ChainFunctionExecutors,
        /// SetIsDummy, GetSession and GetCurrentCustomer.
        /// </summary>
        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.None, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction Nothing;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Create, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction Create;

        

        /// <summary>
        /// Differs from Create only by the NoWorkingCopy attribute; Save and
        /// SaveEntityWithoutWorkingCopy, and SaveCopy and SaveCopyWithoutWorkingCopy, form the same
        /// kind of pair.
        /// </summary>
        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Create, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        [NoWorkingCopy]
        public static NorrorelApiFunction CreateWithoutWorkingCopy;
        

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction Open;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction Close;

        /// <summary>
        /// The only entry here marked RequiresValidEntity; SaveEntityWithoutWorkingCopy and
        /// BatchSave request the same Update level without it.
        /// </summary>
        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Update, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        [RequiresValidEntity]
        public static NorrorelApiFunction Save;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Update, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        [NoWorkingCopy]
        public static NorrorelApiFunction SaveEntityWithoutWorkingCopy;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Update, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction BatchSave;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Delete, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction Delete;

        /// <summary>
        /// Gated on Read, like UpdateWorkingCopy and SetForeignKey, while Save requests Update.
        /// </summary>
        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction GetWorkingCopy;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction UpdateWorkingCopy;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction SetForeignKey;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction SearchWhereReferenced;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction SearchWhereReferencedBeforeDelete;

        /// <summary>
        /// This entry and the three after it share one pattern: Create permission with
        /// NoWorkingCopy.
        /// </summary>
        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Create, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction CreateCopy;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Create, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction CreateMultipleCopies;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Create, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction CreateCopyForSaveAs;
        
        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Create, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction CreateCopyFromExistingEntity;

        /// <summary>
        /// Breaks the pattern of the copy entries above: it requests Update, not Create, and has no
        /// NoWorkingCopy attribute.
        /// </summary>
        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Update, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction CreateCopyFromWorkingCopy;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Create, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction SaveCopy;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Create, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction SaveCopyWithoutWorkingCopy;

        /// <summary>
        /// Declared against IHasCode, not IDomainObject; its ImageName("Edit") is shared with
        /// ApplyWorkingDataSet.
        /// </summary>
        [ExecutesOnDomainType(typeof(IHasCode))]
        [RequiredPermission(EntityPermission.Update, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        [ImageName("Edit")]
        public static NorrorelApiFunction SetCode;

        [ExecutesOnDomainType(typeof(IHasMultiLanguageDescriptions))]
        [RequiredPermission(EntityPermission.Update, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction SetDescriptions;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction GetDomainObjectsCount;

        /// <summary>
        /// Carries the "Edit" image yet requests only Read.
        /// </summary>
        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        [ImageName("Edit")]
        public static NorrorelApiFunction ApplyWorkingDataSet;

        /// <summary>
        /// The three Batch reads request None with NoWorkingCopy, while the single-object reads
        /// GetById and GetByDomainKey request Read.
        /// </summary>
        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.None, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction BatchGetAll;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.None, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction BatchGetByIds;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.None, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction BatchGetByDomainKeys;

        /// <summary>
        /// Gated on Create, not Update.
        /// </summary>
        [ExecutesOnDomainType(typeof(IHasDomainSubType))]
        [RequiredPermission(EntityPermission.Create, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction SetDomainSubType;

        /// <summary>
        /// Declared against IHierarchical, requesting Update without a working copy.
        /// </summary>
        [ExecutesOnDomainType(typeof(IHierarchical))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Update, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction ChangeHierarchicalStructure;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.None, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction ChainFunctionExecutors;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction VerifyPassword;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction ValidateDomainKey;

        /// <summary>
        /// Unlike ValidateDomainKey, this entry has no NoWorkingCopy attribute.
        /// </summary>
        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction Validate;


        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.None, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction SetIsDummy;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction GetByDomainKey;


        [ExecutesOnDomainType(typeof(IDomainObject))]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction UpdateTimestamp;



        /// <summary>
        /// This entry, SetDomainTypeOnFolder and AddMissingPermissions carry no RequiredPermission
        /// attribute, so nothing in this class ties them to an entity permission level.
        /// </summary>
        [ExecutesOnDomainType(typeof(IHasFolderId))]
        public static NorrorelApiFunction SetInitialFolder;

        [ExecutesOnDomainType(typeof(IFolder))]
        public static NorrorelApiFunction SetDomainTypeOnFolder;

        /// <summary>
        /// Moving to another folder is gated on Read, not Update.
        /// </summary>
        [ExecutesOnDomainType(typeof(IHasFolderId))]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        [NoWorkingCopy]
        public static NorrorelApiFunction MoveToFolder;

        [ExecutesOnDomainType(typeof(ISecurityRole))]
        public static NorrorelApiFunction AddMissingPermissions;

        /// <summary>
        /// The three security-role setters that follow all request Update on ISecurityRole.
        /// </summary>
        [ExecutesOnDomainType(typeof(ISecurityRole))]
        [RequiredPermission(EntityPermission.Update, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction SetSecurityPropertyPermission;

        [ExecutesOnDomainType(typeof(ISecurityRole))]
        [RequiredPermission(EntityPermission.Update, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction SetSecurityPropertyMode;

        [ExecutesOnDomainType(typeof(ISecurityRole))]
        [RequiredPermission(EntityPermission.Update, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction SetDomainTypeDataPermissionMode;


        /// <summary>
        /// Session and customer lookups are declared against IUser and request None.
        /// </summary>
        [ExecutesOnDomainType(typeof(IUser))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.None, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction GetSession;

        [ExecutesOnDomainType(typeof(IDomainObject))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction GetById;

        [ExecutesOnDomainType(typeof(IApplicationSetting))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.None, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction GetBestmixSettings;

        [ExecutesOnDomainType(typeof(IUser))]
        [NoWorkingCopy]
        [RequiredPermission(EntityPermission.None, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction GetCurrentCustomer;




        /// <summary>
        /// Role assignment and removal are declared against IUserWithSecurityRoles and request only
        /// Read.
        /// </summary>
        [ExecutesOnDomainType(typeof(IUserWithSecurityRoles))]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction RemoveSecurityRolesFromUser;

        [ExecutesOnDomainType(typeof(IUserWithSecurityRoles))]
        [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ImplicitGrantedByEntityPermission)]
        public static NorrorelApiFunction AddSecurityRolesToUser;

        /// <summary>
        /// These instance flags share names with the NoWorkingCopy and RequiresValidEntity
        /// attributes; the attributes sit on the static fields and need reflection to read, whereas
        /// these properties are read straight from an instance.
        /// </summary>
        public bool NoWorkingCopy { get; set; }
        
        public bool IsQueuedFunction { get; set; }
        
        /// <summary>
        /// Nullable, so null means no concurrency mode is set; the property has the same name as
        /// its type, which C# allows, with member access resolving to the property or the type by
        /// context.
        /// </summary>
        public QueuedFunctionConcurrency? QueuedFunctionConcurrency { get; set; }
        
        public bool RequiresValidEntity { get; set; }

        /// <summary>
        /// Written as System.Type in full because this file has no using System directive.
        /// </summary>
        public System.Type ForDomainType { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until a list is assigned, and enumerating it before
        /// then throws NullReferenceException.
        /// </summary>
        public List<string> FeatureNames { get; set; }

        /// <summary>
        /// Returning Name from the base makes string interpolation, logging and list controls show
        /// the function name, for example "Save".
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Hides the base lookup with 'new' so callers get a NorrorelApiFunction without casting.
        /// The result for an unknown or null name is whatever the generic base overload returns.
        /// </summary>
        public static new NorrorelApiFunction GetByName(string name)
        {
            // Because a static method can only be hidden, not overridden, a call written as
            // NorrorelEnum.GetByName binds to the base method at compile time and does not reach
            // this one.
            return GetByName<NorrorelApiFunction>(name);
        }

        /// <summary>
        /// Hides the base listing with 'new' so only the entries of this catalogue come back, typed
        /// as NorrorelApiFunction.
        /// </summary>
        public static new List<NorrorelApiFunction> GetAll()
        {
            // The type argument restricts the generic base listing to NorrorelApiFunction entries,
            // so values of other NorrorelEnum subclasses do not appear in the result.
            return GetAll<NorrorelApiFunction>();
        }
    }
}
