using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums {

    /// <summary>
    /// This enum defines the unique options that can be set for each Bestmix user based on the product purchased
    /// </summary>
    public class BestmixUserOptions : NorrorelUserOptions {

        //<summary>
        //The Bestmix module MySFR
        //</summary>
        [DefaultTranslation("MySFR")]
        public static BestmixUserOptions MySFR;

        //<summary>
        //The Bestmix module ExESS connector
        //</summary>
        [DefaultTranslation("ExESS")]
        public static BestmixUserOptions ExessConnector;

        //<summary>
        //The Bestmix module Bulkblending
        //</summary>
        [DefaultTranslation("Bulkblending")]
        public static BestmixUserOptions Bulkblending;

        //<summary>
        //The Bestmix module Procision
        //</summary>
        [DefaultTranslation("Procision")]
        public static BestmixUserOptions Procision;

        //<summary>
        //The Bestmix module Calculate Ingredient
        //</summary>
        [DefaultTranslation("Calculate Ingredient")]
        public static BestmixUserOptions CalculateIngredient;

        /// <summary>
        /// The CalveTix essential module, which has no summary comment of its own. Its entries
        /// keep the display text separate from the field name, so the translation can change
        /// without affecting the field.
        /// </summary>
        [DefaultTranslation("CalveTix essential")]
        public static BestmixUserOptions CalveTixEssential;

        //<summary>
        //The Bestmix module CalveTix feedonly
        //</summary>
        [DefaultTranslation("CalveTix feedonly")]
        public static BestmixUserOptions CalveTixFeedonly;

        //<summary>
        //The Bestmix module CalveTix LCA Pigs
        //</summary>
        [DefaultTranslation("CalveTix LCA Pigs")]
        public static BestmixUserOptions CalveTixLCAPigs;

        //<summary>
        //The Bestmix module CalveTix LCA Dairy
        //</summary>
        [DefaultTranslation("CalveTix LCA Dairy")]
        public static BestmixUserOptions CalveTixLCADairy;

        //<summary>
        //The Bestmix module CalveTix LCA Poultry
        //</summary>
        [DefaultTranslation("CalveTix LCA Poultry")]
        public static BestmixUserOptions CalveTixLCAPoultry;

        //<summary>
        //The Bestmix module Sustell
        //</summary>
        [DefaultTranslation("Sustell")]
        public static BestmixUserOptions Sustell;

        //<summary>
        //The Bestmix module UpH prediction
        //</summary>
        [DefaultTranslation("UpH prediction")]
        public static BestmixUserOptions UpHPrediction;

        //<summary>
        //The Bestmix module MyFeedPrint
        //</summary>
        [DefaultTranslation("MyFeedPrint")]
        public static BestmixUserOptions MyFeedPrint;

        //<summary>
        //The Bestmix module Multiblend Bronze
        //</summary>
        [DefaultTranslation("Multiblend Bronze")]
        public static BestmixUserOptions MultiblendBronze;

        //<summary>
        //The Bestmix module Multiblend Silver
        //</summary>
        [DefaultTranslation("Multiblend Silver")]
        public static BestmixUserOptions MultiblendSilver;

        //<summary>
        //The Bestmix module Multiblend Gold
        //</summary>
        [DefaultTranslation("Multiblend Gold")]
        public static BestmixUserOptions MultiblendGold;

        //<summary>
        //The Bestmix module Multiblend Platinum
        //</summary>
        [DefaultTranslation("Multiblend Platinum")]
        public static BestmixUserOptions MultiblendPlatinum;

        //<summary>
        //The Bestmix module Models - NRC
        //</summary>
        [DefaultTranslation("Models - NRC")]
        public static BestmixUserOptions ModelsNRC;

        //<summary>
        //The Bestmix module Models - CNCPS
        //</summary>
        [DefaultTranslation("Models - CNCPS")]
        public static BestmixUserOptions ModelsCNCPS;

        //<summary>
        //The Bestmix module Models - CVB
        //</summary>
        [DefaultTranslation("Models - CVB")]
        public static BestmixUserOptions ModelsCVB;

        /// <summary>
        /// The "Feed into Milk UK model" nutrition model. Its field name is shortened compared with
        /// its display text, so search by field name, not by the text.
        /// </summary>
        [DefaultTranslation("Models - Feed into Milk UK model")]
        public static BestmixUserOptions ModelsFeedIntoMilkUK;

        //<summary>
        //The Bestmix module Models - GfE
        //</summary>
        [DefaultTranslation("Models - GfE")]
        public static BestmixUserOptions ModelsGfE;

        //<summary>
        //The Bestmix module Models - INRA
        //</summary>
        [DefaultTranslation("Models - INRA")]
        public static BestmixUserOptions ModelsINRA;

        //<summary>
        //The Bestmix module Models - Br-Corte
        //</summary>
        [DefaultTranslation("Models - Br-Corte")]
        public static BestmixUserOptions ModelsBrCorte;

        //<summary>
        //The Bestmix module Models - EU law
        //</summary>
        [DefaultTranslation("Models - EU law")]
        public static BestmixUserOptions ModelsEuLaw;

        //<summary>
        //The Bestmix module Models - FEDIAF-AAFCO
        //</summary>
        [DefaultTranslation("Models - FEDIAF-AAFCO")]
        public static BestmixUserOptions ModelsFEDIAFAAFCO;

        //<summary>
        //The Bestmix module Models - DairySim
        //</summary>
        [DefaultTranslation("Models - DairySim")]
        public static BestmixUserOptions ModelsDairySim;

        //<summary>
        //The Bestmix module My AFZ
        //</summary>
        [DefaultTranslation("My AFZ")]
        public static BestmixUserOptions MyAFZ;

        //<summary>
        //The Bestmix module My CVB
        //</summary>
        [DefaultTranslation("My CVB")]
        public static BestmixUserOptions MyCVB;

        /// <summary>
        /// Shows functionality that is otherwise hidden. Unlike the entries around it, this is not
        /// listed as a purchasable module, yet it is granted per user the same way.
        /// </summary>
        [DefaultTranslation("Show hidden functionality")]
        public static BestmixUserOptions ShowHidden;

        //<summary>
        //The Bestmix module Feed
        //</summary>
        [DefaultTranslation("Feed")]
        public static BestmixUserOptions Feed;

        //<summary>
        //The Bestmix module Food
        //</summary>
        [DefaultTranslation("Food")]
        public static BestmixUserOptions Food;

        //<summary>
        //The Bestmix module Petfood
        //</summary>
        [DefaultTranslation("Petfood")]
        public static BestmixUserOptions Petfood;

        /// <summary>
        /// Cost constraint optimization, granted per user like the modules above.
        /// </summary>
        [DefaultTranslation("Cost constraint optimization")]
        public static BestmixUserOptions CostConstraintOptimization;

        /// <summary>
        /// Evaluation optimization, granted per user like the other options.
        /// </summary>
        [DefaultTranslation("Evaluation optimization")]
        public static BestmixUserOptions EvaluationOptimization;

        /// <summary>
        /// Product on demand. This class adds no GetByName or GetAll, so lookups for these options
        /// go through whatever NorrorelUserOptions provides.
        /// </summary>
        [DefaultTranslation("Product on demand")]
        public static BestmixUserOptions ProductOnDemand;
    }

}
