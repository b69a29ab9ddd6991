// Tokens the domain properties name in [FieldToken("...")] and that were declared nowhere; the field
// caption falls back to this default text until a translation is provided.
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.TranslateTokens
{
    public partial class BestmixToken
    {
        /// <summary>
        /// Each of these public static tokens has no initializer, so it holds null until something
        /// assigns it. The only thing attached to it here is the default text in its attribute,
        /// written in sentence case with no closing punctuation like the rest of the file.
        /// </summary>
        [DefaultTranslation("Task definition")] public static NorrorelTranslateToken Field_TaskDefinition;
        /// <summary>
        /// The prefix (Field_, Tooltip_, UiLabel_) is part of the identifier that the domain
        /// properties spell out as a string in [FieldToken("...")]. That string must match the
        /// field name character for character.
        /// </summary>
        [DefaultTranslation("Actually saved value")] public static NorrorelTranslateToken Tooltip_ActuallySavedValue;
        /// <summary>
        /// Properties refer to these tokens by string, not by symbol, so renaming a field does not
        /// break the build. Search for the old name as a string and change it there as well.
        /// </summary>
        [DefaultTranslation("Change equation")] public static NorrorelTranslateToken UiLabel_ChangeEquation;
        [DefaultTranslation("Create product masters")] public static NorrorelTranslateToken UiLabel_CreateProductMasters;
        [DefaultTranslation("Change site")] public static NorrorelTranslateToken UiLabel_ChangeSite;
        [DefaultTranslation("Change evaporation method")] public static NorrorelTranslateToken UiLabel_ChangeEvaporationMethod;
        [DefaultTranslation("Weight unit in file")] public static NorrorelTranslateToken UiLabel_WeightUnitInFile;
        /// <summary>
        /// The folder labels and the update labels below are separate tokens that only look alike
        /// in text. Changing the default text of one does not change the other.
        /// </summary>
        [DefaultTranslation("Ingredient price list folder")] public static NorrorelTranslateToken UiLabel_IngredientPriceListFolder;
        [DefaultTranslation("Report definition folder")] public static NorrorelTranslateToken UiLabel_ReportDefinitionFolder;
        [DefaultTranslation("Text library folder")] public static NorrorelTranslateToken UiLabel_TextLibraryFolder;
        [DefaultTranslation("Equation folder")] public static NorrorelTranslateToken UiLabel_EquationFolder;
        [DefaultTranslation("Parameter folder")] public static NorrorelTranslateToken UiLabel_ParameterFolder;
        [DefaultTranslation("Nutrient folder")] public static NorrorelTranslateToken UiLabel_NutrientFolder;
        [DefaultTranslation("Coefficient folder")] public static NorrorelTranslateToken UiLabel_CoefficientFolder;
        [DefaultTranslation("Lookup table folder")] public static NorrorelTranslateToken UiLabel_LookupTableFolder;
        [DefaultTranslation("Unit system folder")] public static NorrorelTranslateToken UiLabel_UnitSystemFolder;
        [DefaultTranslation("Update parameter")] public static NorrorelTranslateToken UiLabel_UpdateParameter;
        [DefaultTranslation("Update nutrient")] public static NorrorelTranslateToken UiLabel_UpdateNutrient;
        [DefaultTranslation("Update coefficient")] public static NorrorelTranslateToken UiLabel_UpdateCoefficient;
        [DefaultTranslation("Update lookup table")] public static NorrorelTranslateToken UiLabel_UpdateLookupTable;
        [DefaultTranslation("Update unit system")] public static NorrorelTranslateToken UiLabel_UpdateUnitSystem;
        /// <summary>
        /// New tokens can go anywhere in the class. Fields without initializers have no
        /// initialization order, and the grouping by prefix is only there to make the file easier
        /// to read.
        /// </summary>
        [DefaultTranslation("Sample folder")] public static NorrorelTranslateToken UiLabel_SampleFolder;
        [DefaultTranslation("Ingredient in file")] public static NorrorelTranslateToken UiLabel_IngredientInFile;
        [DefaultTranslation("Change analysis base")] public static NorrorelTranslateToken UiLabel_ChangeAnalysisBase;
        [DefaultTranslation("Change price base")] public static NorrorelTranslateToken UiLabel_ChangePriceBase;
        [DefaultTranslation("Change version information")] public static NorrorelTranslateToken UiLabel_ChangeVersionInformation;
        [DefaultTranslation("Change valid from")] public static NorrorelTranslateToken UiLabel_ChangeValidFrom;
        [DefaultTranslation("Change valid till")] public static NorrorelTranslateToken UiLabel_ChangeValidTill;
        /// <summary>
        /// Field_ tokens caption domain fields. The part after the prefix usually repeats the
        /// default text in PascalCase: "Prefix" here, and "External constraint" becomes
        /// Field_ExternalConstraint.
        /// </summary>
        [DefaultTranslation("Prefix")] public static NorrorelTranslateToken Field_Prefix;
        [DefaultTranslation("External constraint")] public static NorrorelTranslateToken Field_ExternalConstraint;
        [DefaultTranslation("Formula type")] public static NorrorelTranslateToken Field_FormulaType;
        [DefaultTranslation("Amounts")] public static NorrorelTranslateToken Field_Amounts;
        [DefaultTranslation("Nutrient base")] public static NorrorelTranslateToken Field_NutrientBase;
        [DefaultTranslation("Overwrite declaration set")] public static NorrorelTranslateToken Field_OverwriteDeclarationSet;
        [DefaultTranslation("Supply")] public static NorrorelTranslateToken Field_Supply;
        [DefaultTranslation("Volume unit")] public static NorrorelTranslateToken Field_VolumeUnit;
        [DefaultTranslation("Absolute unit")] public static NorrorelTranslateToken Field_AbsoluteUnit;
        /// <summary>
        /// The application-setting tokens are grouped by the external service named in their text:
        /// seven for CalveTix, then six each for Sustell and MyFeedPrint.
        /// </summary>
        [DefaultTranslation("CalveTix ingredient cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_CalveTixIngredientCrossReference;
        [DefaultTranslation("CalveTix unit system")] public static NorrorelTranslateToken Field_ApplicationSetting_CalveTixUnitSystem;
        /// <summary>
        /// In this group the underscore sits in different places, as in
        /// CalveTixIngredientCrossReference and CalveTix_InputParameterCrossReference. The
        /// [FieldToken] string must use each name exactly as it is declared.
        /// </summary>
        [DefaultTranslation("CalveTix input parameter cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_CalveTix_InputParameterCrossReference;
        [DefaultTranslation("CalveTix recipe ration parameter cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_CalveTix_RecipeRationParameterCrossReference;
        [DefaultTranslation("CalveTix life cycle stage parameter cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_CalveTix_LifeCycleStageParameterCrossReference;
        [DefaultTranslation("CalveTix life cycle stage parameter")] public static NorrorelTranslateToken Field_ApplicationSetting_CalveTix_LifeCycleStageParameter;
        [DefaultTranslation("CalveTix result parameter cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_CalveTix_ResultParameterCrossReference;
        /// <summary>
        /// The Sustell entries follow the same mix: the ingredient, origin and unit system names
        /// have no underscore after the service name, and the parameter and nutrient names do.
        /// </summary>
        [DefaultTranslation("Sustell ingredient cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_SustellIngredientCrossReference;
        [DefaultTranslation("Sustell origin cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_SustellOriginCrossReference;
        [DefaultTranslation("Sustell unit system")] public static NorrorelTranslateToken Field_ApplicationSetting_SustellUnitSystem;
        [DefaultTranslation("Sustell input parameter cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_Sustell_InputParameterCrossReference;
        [DefaultTranslation("Sustell result parameter cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_Sustell_ResultParameterCrossReference;
        [DefaultTranslation("Sustell nutrient cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_Sustell_NutrientCrossReference;
        /// <summary>
        /// All six MyFeedPrint names join the service name directly to the rest of the name, with
        /// no underscore after it.
        /// </summary>
        [DefaultTranslation("MyFeedPrint ingredient cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_MyFeedPrintIngredientCrossReference;
        [DefaultTranslation("MyFeedPrint origin cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_MyFeedPrintOriginCrossReference;
        [DefaultTranslation("MyFeedPrint site cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_MyFeedPrintSiteCrossReference;
        [DefaultTranslation("MyFeedPrint input nutrient cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_MyFeedPrintInputNutrientCrossReference;
        [DefaultTranslation("MyFeedPrint result nutrient cross reference")] public static NorrorelTranslateToken Field_ApplicationSetting_MyFeedPrintResultNutrientCrossReference;
        [DefaultTranslation("MyFeedPrint unit system")] public static NorrorelTranslateToken Field_ApplicationSetting_MyFeedPrintUnitSystem;
        /// <summary>
        /// A UiLabel_ token placed among Field_ tokens is still a label. The kind comes from the
        /// name prefix, not from the token's position in the file.
        /// </summary>
        [DefaultTranslation("Export label file")] public static NorrorelTranslateToken UiLabel_ExportLabelFile;
        [DefaultTranslation("Main type")] public static NorrorelTranslateToken Field_MainType;
        [DefaultTranslation("Auto generate code")] public static NorrorelTranslateToken Field_AutoGenerateCode;
        [DefaultTranslation("Starting number")] public static NorrorelTranslateToken Field_StartingNumber;
        [DefaultTranslation("Last assigned number")] public static NorrorelTranslateToken Field_LastAssignedNumber;
        [DefaultTranslation("Preview item")] public static NorrorelTranslateToken Field_PreviewItem;
        [DefaultTranslation("Sensitivity data")] public static NorrorelTranslateToken Field_SensitivityData;
        [DefaultTranslation("Material pricelist")] public static NorrorelTranslateToken Field_MaterialPricelist;
        [DefaultTranslation("Copied from on")] public static NorrorelTranslateToken Field_CopiedFromOn;
        [DefaultTranslation("Recipe overlay price")] public static NorrorelTranslateToken Field_RecipeOverlayPrice;
        /// <summary>
        /// This is another UiLabel_ token among the Field_ group, and its prefix, not where it
        /// sits, is what the [FieldToken] string has to repeat.
        /// </summary>
        [DefaultTranslation("Portion")] public static NorrorelTranslateToken UiLabel_Portion;
        [DefaultTranslation("Average pricelist")] public static NorrorelTranslateToken Field_AveragePricelist;
        [DefaultTranslation("Source user")] public static NorrorelTranslateToken Field_SourceUser;
        [DefaultTranslation("Target user")] public static NorrorelTranslateToken Field_TargetUser;
        /// <summary>
        /// To add a token, declare it with the exact name that its [FieldToken] string uses and
        /// give it a [DefaultTranslation] text. That attribute is the only place in this file that
        /// links text to the token.
        /// </summary>
        [DefaultTranslation("Recognition number")] public static NorrorelTranslateToken Field_RecognitionNumber;
    }
}
