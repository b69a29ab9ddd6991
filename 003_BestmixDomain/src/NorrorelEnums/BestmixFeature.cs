/*
 * Defines the feature flags as named static members of a NorrorelFeature subclass, each with
 * default display text given through DefaultTranslation. No field has an initializer here, so each
 * one is null unless code outside this class assigns it. The two static lookups at the bottom
 * forward to the base class's generic GetByName and GetAll with this type as the argument. Callers
 * therefore get typed BestmixFeature results instead of the base type. Related rights sit next to
 * each other, such as paired use and manage members and tiered options.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Derives from NorrorelFeature rather than NorrorelEnum and, unlike the sibling enum classes,
    /// has no TranslateToken property, so the display text exists only in the attributes.
    /// </summary>
    public class BestmixFeature : NorrorelFeature
    {
        /// <summary>
        /// Field names and display texts do not always match (Schothorst is shown as SFR,
        /// RecipePricelist as Recipe price list), so search by the field name when tracing where a
        /// feature is checked.
        /// </summary>
        [DefaultTranslation(@"Batch processing")]
        public static BestmixFeature BatchProcessing;

        [DefaultTranslation(@"Dimension")]
        public static BestmixFeature Dimension;

        [DefaultTranslation(@"Enzymes")]
        public static BestmixFeature Enzymes;

        /// <summary>
        /// Equations come as two separate members, a manage right and a use right; products follow
        /// the same split, and declarations add a third create right, so each can be granted on its
        /// own.
        /// </summary>
        [DefaultTranslation(@"Manage equations")]
        public static BestmixFeature ManageEquations;

        [DefaultTranslation(@"Use equations")]
        public static BestmixFeature UseEquations;

        [DefaultTranslation(@"Integer optimization")]
        public static BestmixFeature IntegerOptimization;

        [DefaultTranslation(@"Parametrics")]
        public static BestmixFeature Parametrics;

        [DefaultTranslation(@"Manage large projects")]
        public static BestmixFeature ManageLargeProjects;

        [DefaultTranslation(@"Manage reports")]
        public static BestmixFeature ManageReports;

        [DefaultTranslation(@"Sample processing")]
        public static BestmixFeature SampleProcessing;

        [DefaultTranslation(@"Manage sites")]
        public static BestmixFeature ManageSites;

        [DefaultTranslation(@"Manage templates")]
        public static BestmixFeature ManageTemplates;

        [DefaultTranslation(@"SFR")]
        public static BestmixFeature Schothorst;

        [DefaultTranslation(@"Evaporation")]
        public static BestmixFeature Evaporation;

        [DefaultTranslation(@"Use products")]
        public static BestmixFeature UseProducts;

        [DefaultTranslation(@"Manage products")]
        public static BestmixFeature ManageProducts;

        [DefaultTranslation(@"Manage product masters")]
        public static BestmixFeature ManageProductMasters;

        [DefaultTranslation(@"Manage frameworks")]
        public static BestmixFeature ManageFrameworks;

        [DefaultTranslation(@"Manage audit trail")]
        public static BestmixFeature ManageAuditTrail;

        [DefaultTranslation(@"Import")]
        public static BestmixFeature Import;

        [DefaultTranslation(@"Export")]
        public static BestmixFeature Export;

        [DefaultTranslation(@"Procision")]
        public static BestmixFeature Procision;

        [DefaultTranslation(@"Petfood")]
        public static BestmixFeature Petfood;

        [DefaultTranslation(@"Food")]
        public static BestmixFeature Food;

        /// <summary>
        /// The four Multiblend tiers, bronze to platinum, are independent members; nothing in this
        /// class orders or links them, so holding one tier does not imply another here.
        /// </summary>
        [DefaultTranslation(@"Multiblend bronze")]
        public static BestmixFeature MultiblendBronze;

        [DefaultTranslation(@"Multiblend silver")]
        public static BestmixFeature MultiblendSilver;

        [DefaultTranslation(@"Multiblend gold")]
        public static BestmixFeature MultiblendGold;

        [DefaultTranslation(@"Multiblend platinum")]
        public static BestmixFeature MultiblendPlatinum;

        [DefaultTranslation(@"Use declaration")]
        public static BestmixFeature UseDeclaration;

        [DefaultTranslation(@"Create declaration")]
        public static BestmixFeature CreateDeclaration;

        [DefaultTranslation(@"Manage declaration")]
        public static BestmixFeature ManageDeclaration;

        /// <summary>
        /// Five CalveTix options; the three LCIA members differ only in the species suffix of their
        /// text, and the pig field name is plural while its text is not.
        /// </summary>
        [DefaultTranslation(@"Option CalveTix essential")]
        public static BestmixFeature CalveTixEssential;

        [DefaultTranslation(@"Option CalveTix feedonly")]
        public static BestmixFeature CalveTixFeedonly;

        [DefaultTranslation(@"Option CalveTix getLCIApig")]
        public static BestmixFeature CalveTixLCIAPigs;

        [DefaultTranslation(@"Option CalveTix getLCIAdairy")]
        public static BestmixFeature CalveTixLCIADairy;

        [DefaultTranslation(@"Option CalveTix getLCIApoultry")]
        public static BestmixFeature CalveTixLCIAPoultry;

        [DefaultTranslation(@"Sustell")]
        public static BestmixFeature Sustell;

        [DefaultTranslation(@"UpH prediction")]
        public static BestmixFeature UpHPrediction;

        [DefaultTranslation(@"MyFeedPrint")]
        public static BestmixFeature MyFeedPrint;

        [DefaultTranslation(@"Calculate Ingredient")]
        public static BestmixFeature CalculateIngredient;

        [DefaultTranslation(@"MyAFZ")]
        public static BestmixFeature MyAFZ;

        [DefaultTranslation(@"MyCVB")]
        public static BestmixFeature MyCVB;

        [DefaultTranslation(@"CNCPS")]
        public static BestmixFeature CNCPS;

        [DefaultTranslation(@"DairySim")]
        public static BestmixFeature DairySim;

        [DefaultTranslation(@"Recipe price list")]
        public static BestmixFeature RecipePricelist;

        /// <summary>
        /// Showing prices; without it the formula screens drop the function permissions that name
        /// this feature (RequiredFeature), see PermissionSet.RemoveAllPermissionsForGivenFeature.
        /// </summary>
        [DefaultTranslation(@"Price")]
        public static BestmixFeature Price;

        [DefaultTranslation(@"GHS")]
        public static BestmixFeature GHS;

        [DefaultTranslation(@"Filter on site")]
        public static BestmixFeature FilterOnSite;
        [DefaultTranslation(@"Show hidden")]
        public static BestmixFeature ShowHidden;

        [DefaultTranslation(@"Feed")]
        public static BestmixFeature Feed;
        
        [DefaultTranslation(@"Approval roles")]
        public static BestmixFeature ApprovalRoles;

        [DefaultTranslation(@"Cost constraint optimization")]
        public static BestmixFeature CostConstraintOptimization;

        [DefaultTranslation(@"Manage workflow")]
        public static BestmixFeature ManageWorkflow;

        [DefaultTranslation(@"Evaluation optimization")]
        public static BestmixFeature EvaluationOptimization;

        [DefaultTranslation(@"Sync configuration")]
        public static BestmixFeature SyncConfiguration;

        [DefaultTranslation(@"Product on demand")]
        public static BestmixFeature ProductOnDemand;

        [DefaultTranslation(@"")]
        public static BestmixFeature FoodOrPetFood;

        #region Public methods
        /// <summary>
        /// Typed wrapper over the base generic lookup; the base decides what happens for an unknown
        /// or null name. EditorBrowsable(Never) only hides it from IntelliSense, and it stays
        /// callable.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixFeature GetByName(string name)
        {
            return GetByName<BestmixFeature>(name);
        }

        /// <summary>
        /// Every call goes to GetAll&lt;BestmixFeature&gt;, so whether the list is fresh or shared,
        /// and in what order, is up to the base class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static System.Collections.Generic.List<BestmixFeature> GetAll()
        {
            return GetAll<BestmixFeature>();
        }
        #endregion
    }
}
