/*
 * Defines the form-field keys for formula projects. Each key is a static field of this class, and
 * its attributes give a default label, the domain property it is bound to, and a form setting.
 * That setting holds a mandatory level, two availability arguments, a list of key names, and
 * optionally a domain type and subtype it is scoped to. No logic runs per field; the attributes
 * are read through NorrorelEnum and BestmixFormFieldKey. The three static methods at the end are
 * typed entry points. One resolves a key by name, and two collect keys with their settings for a
 * ration project or for a recipe project of a given subtype. Each passes this class as the type
 * argument to a generic method.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums.FormFieldKeys
{
    /// <summary>
    /// Each public static field of this type is one key. The lookups at the end are parameterised
    /// with this class, so they hand back keys of this type rather than the base type. A new form
    /// field is added by declaring another field with the same attribute pattern.
    /// </summary>
    public class FormulaProjectFormFieldKey : BestmixFormFieldKey
    {
        /// <summary>
        /// Code, Folder, Site, ForecastList and UseBatchWeightFrom are the only keys marked
        /// SystemMandatory, and every one of them pairs it with Disabled for both availability
        /// arguments. Code and Folder name no DomainTypeName, while the other three are scoped to
        /// RecipeProject with MultiblendProject.
        /// </summary>
        [DefaultTranslation("Code"), RepresentsProperty(typeof(FormulaProject), "Code")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, new string[] { })]
        public static FormulaProjectFormFieldKey Code;

        /// <summary>
        /// The field name Descr is not the bound property name Description. The key's own name and
        /// the string in RepresentsProperty are independent, so renaming one leaves the other as it
        /// was. The same split occurs for ExtDescr, Location, AnimalGroup, Type, Template,
        /// Pricelist and several keys further down.
        /// </summary>
        [DefaultTranslation("Description"), RepresentsProperty(typeof(FormulaProject), "Description")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaProjectFormFieldKey Descr;

        /// <summary>
        /// In this class, every key with MandatorySetting.Enabled uses DecidedByMandatory for both
        /// availability arguments, as this one does. Keys with MandatorySetting.Disabled mostly use
        /// Enabled for both instead.
        /// </summary>
        [DefaultTranslation("Extended description"), RepresentsProperty(typeof(FormulaProject), "ExtendedDescription")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaProjectFormFieldKey ExtDescr;

        [DefaultTranslation("Folder"), RepresentsProperty(typeof(FormulaProject), "Folder")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, new string[] { })]
        public static FormulaProjectFormFieldKey Folder;

        /// <summary>
        /// Bound to a RecipeProject property rather than a FormulaProject one. Its DomainTypeName
        /// and DomainSubTypeName are plain strings naming RecipeProject and MultiblendProject. They
        /// are not the BestmixDomainType value that GetAllForRecipeProject passes, so the two
        /// spellings are kept in step by hand.
        /// </summary>
        [DefaultTranslation("Site"), RepresentsProperty(typeof(RecipeProject), "Site")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey Site;
        
        /// <summary>
        /// Customer is the one key whose first availability argument is Disabled while the second
        /// is Enabled. It also sets DefaultAvailabilityForNew to false explicitly, which no other
        /// key without a scope does.
        /// </summary>
        [DefaultTranslation("Customer"), RepresentsProperty(typeof(FormulaProject), "Customer")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Disabled, AvailabilitySetting.Enabled, new string[] { }, DefaultAvailabilityForNew = false)]
        public static FormulaProjectFormFieldKey Customer;

        /// <summary>
        /// Composition is bound to a RationProject property and scoped to RationProject with
        /// BatchProject. That is the same pair GetAllForRationProject fixes in its call.
        /// </summary>
        [DefaultTranslation("Composition"), RepresentsProperty(typeof(RationProject), "CompositionType")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DomainTypeName = "RationProject", DomainSubTypeName = "BatchProject")]
        public static FormulaProjectFormFieldKey Composition;
        
        [DefaultTranslation("Location"), RepresentsProperty(typeof(FormulaProject), "LocationCode")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaProjectFormFieldKey Location;

        [DefaultTranslation("Animal group"), RepresentsProperty(typeof(FormulaProject), "AnimalGroupCode")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaProjectFormFieldKey AnimalGroup;

        /// <summary>
        /// Type is bound to DomainSubTypeName, the same notion of subtype that the scoped keys name
        /// in their own DomainSubTypeName setting.
        /// </summary>
        [DefaultTranslation("Type"), RepresentsProperty(typeof(FormulaProject), "DomainSubTypeName")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { })]
        public static FormulaProjectFormFieldKey Type;

        /// <summary>
        /// Template is bound to FormulaProjectTemplate; like Type, it has no domain scope and both
        /// availability arguments Enabled.
        /// </summary>
        [DefaultTranslation("Template"), RepresentsProperty(typeof(FormulaProject), "FormulaProjectTemplate")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { })]
        public static FormulaProjectFormFieldKey Template;
            
        [DefaultTranslation("Use nutrient selection of animal type"), RepresentsProperty(typeof(FormulaProject), "AnimalType")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaProjectFormFieldKey AnimalType;
        
        [DefaultTranslation("Customer info for report"), RepresentsProperty(typeof(FormulaProject), "ReportCustomer")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaProjectFormFieldKey ReportCustomer;
        
        /// <summary>
        /// OptimizationSolverOptions sets both default availabilities to true explicitly.
        /// ProductionFactor, UseLocalLowerUpperLimits, CompareWithPreviousSolution,
        /// CalculateWithBinAllocation, CalculateWithSwingConstraints,
        /// AutoLoadConstraintsBeforeOptimization and EnforceSavingBeforePostProcessing do the same.
        /// The other Multiblend toggles leave both unset.
        /// </summary>
        [DefaultTranslation("Optimization solver options"), RepresentsProperty(typeof(RecipeProject), "OptimizationSolverOptions")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { }, 
            DefaultAvailabilityForNew = true, DefaultAvailabilityForEdit = true, DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey OptimizationSolverOptions;
        
        [DefaultTranslation("Memo"), RepresentsProperty(typeof(FormulaProject), "Memo")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaProjectFormFieldKey Memo;

        /// <summary>
        /// UseListsFrom is the only key with MandatorySetting.Disabled that takes
        /// DecidedByMandatory for its availability arguments. It is bound to a RecipeMultiblend
        /// property, not a project type.
        /// </summary>
        [DefaultTranslation("Use lists from"), RepresentsProperty(typeof(RecipeMultiblend), "ListsSource")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey UseListsFrom;

        /// <summary>
        /// Dimension is the only key using OverridableFormFieldSetting instead of FormFieldSetting,
        /// with the same argument shape. OnlySaveDimensionChanges below refers to it by name.
        /// </summary>
        [DefaultTranslation("Dimension"), RepresentsProperty(typeof(RecipeMultiblend), "Dimension")]
        [OverridableFormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey Dimension;

        /// <summary>
        /// This is the only key with a non-empty string list, holding "Dimension", which is the
        /// name of the field above. Renaming that field without editing this string leaves the list
        /// naming something no key is called. Both default availabilities are set to false here.
        /// </summary>
        [DefaultTranslation("Only possible to save dimension changes"), RepresentsProperty(typeof(RecipeMultiblend), "OnlySaveDimensionChanges")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new[] { "Dimension" },
            DefaultAvailabilityForNew = false, DefaultAvailabilityForEdit = false, DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey OnlySaveDimensionChanges;

        /// <summary>
        /// AnalysisSite is bound to a FormulaProject property but is still scoped to RecipeProject
        /// with MultiblendProject. The bound type and the scope need not agree.
        /// </summary>
        [DefaultTranslation("Use analysis of site"), RepresentsProperty(typeof(FormulaProject), "AnalysisSite")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey AnalysisSite;

        /// <summary>
        /// Pricelist has no scope and binds IngredientPricelist. ConcPricelist further down binds a
        /// separate RationProject property and is scoped to RationProject with BatchProject.
        /// </summary>
        [DefaultTranslation("Price list"), RepresentsProperty(typeof(FormulaProject), "IngredientPricelist")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { })]
        public static FormulaProjectFormFieldKey Pricelist;

        /// <summary>
        /// ForecastList, like Site, combines SystemMandatory and Disabled availability with the
        /// Multiblend scope.
        /// </summary>
        [DefaultTranslation("Forecast list"), RepresentsProperty(typeof(RecipeProject), "ForecastList")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey ForecastList;

        /// <summary>
        /// ProductionFactor is one of the toggles bound to RecipeMultiblend rather than
        /// RecipeProject, while sharing the same project-level scope strings.
        /// </summary>
        [DefaultTranslation("Production factor"), RepresentsProperty(typeof(RecipeMultiblend), "ProductionFactor")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DefaultAvailabilityForNew = true, DefaultAvailabilityForEdit = true, DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey ProductionFactor;

        /// <summary>
        /// MinimumForecast is the only Multiblend-scoped key from here to ConcPricelist with
        /// MandatorySetting.Enabled. The toggles that follow it use Disabled.
        /// </summary>
        [DefaultTranslation("Minimum forecast"), RepresentsProperty(typeof(RecipeProject), "MinimumForecast")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey MinimumForecast;

        /// <summary>
        /// The toggles from here through UsePriorityRule are identical apart from label and bound
        /// property. They are MandatorySetting.Disabled with Enabled availability,
        /// RecipeProject-bound and Multiblend-scoped.
        /// </summary>
        [DefaultTranslation("Calculate with transfer"), RepresentsProperty(typeof(RecipeProject), "CalculateWithTransfer")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey CalculateWithTransfer;
        
        [DefaultTranslation("Calculate with stock"), RepresentsProperty(typeof(RecipeProject), "CalculateWithStock")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey CalculateWithStock;

        [DefaultTranslation("Calculate with contract stock"), RepresentsProperty(typeof(RecipeProject), "CalculateWithContractStock")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey CalculateWithContractStock;

        [DefaultTranslation("Calculate with contract"), RepresentsProperty(typeof(RecipeProject), "CalculateWithContract")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey CalculateWithContract;
        
        [DefaultTranslation("Apply priority rule"), RepresentsProperty(typeof(RecipeProject), "UsePriorityRule")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey UsePriorityRule;
        
        /// <summary>
        /// Scoped to the ration batch pair, so it is among the keys GetAllForRationProject passes
        /// to the base lookup alongside Composition and the second BatchWeight setting.
        /// </summary>
        [DefaultTranslation("Price list concentrate"), RepresentsProperty(typeof(RationProject), "ConcentrateIngredientPricelist")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { },
            DomainTypeName = "RationProject", DomainSubTypeName = "BatchProject")]
        public static FormulaProjectFormFieldKey ConcPricelist;
        
        /// <summary>
        /// UseBatchWeightFrom is system mandatory for Multiblend projects. The batch weight value
        /// below is scoped only to the BatchProject subtype.
        /// </summary>
        [DefaultTranslation("Use batch weight from"), RepresentsProperty(typeof(RecipeProject), "BatchWeightSource")]
        [FormFieldSetting(MandatorySetting.SystemMandatory, AvailabilitySetting.Disabled, AvailabilitySetting.Disabled, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey UseBatchWeightFrom;
        
        /// <summary>
        /// BatchWeight carries two FormFieldSetting attributes with identical settings, one scoped
        /// to RecipeProject and one to RationProject, both with BatchProject. The compiler only
        /// accepts the repeat because the attribute allows multiple uses. It binds
        /// VisualBatchWeight on FormulaProject.
        /// </summary>
        [DefaultTranslation("Batch weight"), RepresentsProperty(typeof(FormulaProject), "VisualBatchWeight")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "BatchProject")]
        [FormFieldSetting(MandatorySetting.Enabled, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory, new string[] { },
            DomainTypeName = "RationProject", DomainSubTypeName = "BatchProject")]
        public static FormulaProjectFormFieldKey BatchWeight;
        
        /// <summary>
        /// The toggles from here to the end of the fields again share the RecipeProject and
        /// MultiblendProject scope. They differ in bound type, RecipeProject or RecipeMultiblend,
        /// and in explicit default availabilities.
        /// </summary>
        [DefaultTranslation("Compare with production"), RepresentsProperty(typeof(RecipeProject), "CompareWithProduction")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey CompareWithProduction;
        
        [DefaultTranslation("Apply local integer constraints"), RepresentsProperty(typeof(RecipeProject), "UseLocalIntegerRestrictions")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey UseLocalIntegerRestrictions;
        
        [DefaultTranslation("Apply local lower/upper limits"), RepresentsProperty(typeof(RecipeProject), "UseLocalLowerUpperLimits")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DefaultAvailabilityForNew = true, DefaultAvailabilityForEdit = true, DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey UseLocalLowerUpperLimits;
        
        /// <summary>
        /// The field name ExecuteSingleBlend is shorter than the bound property
        /// ExecuteSingleBlendOptimization. A lookup by name uses the field name.
        /// </summary>
        [DefaultTranslation("Execute singleblend optimization"), RepresentsProperty(typeof(RecipeProject), "ExecuteSingleBlendOptimization")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey ExecuteSingleBlend;
        
        [DefaultTranslation("Calculate sensitivity"), RepresentsProperty(typeof(RecipeProject), "CalculateSensitivity")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey CalculateSensitivity;
        
        [DefaultTranslation("Compare with previous solution"), RepresentsProperty(typeof(RecipeMultiblend), "CompareWithPreviousSolution")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DefaultAvailabilityForNew = true, DefaultAvailabilityForEdit = true, DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey CompareWithPreviousSolution;
        
        [DefaultTranslation("Calculate with bin allocation"), RepresentsProperty(typeof(RecipeMultiblend), "CalculateWithBinAllocation")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DefaultAvailabilityForNew = true, DefaultAvailabilityForEdit = true, DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey CalculateWithBinAllocation;

        /// <summary>
        /// The field CalculateWithSwingConstraints is bound to ApplySwingConstraintsSetting and
        /// labelled "Apply swing constraints". Code that finds the key by name must use the field
        /// name, not the label or property.
        /// </summary>
        [DefaultTranslation("Apply swing constraints"), RepresentsProperty(typeof(RecipeMultiblend), "ApplySwingConstraintsSetting")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DefaultAvailabilityForNew = true, DefaultAvailabilityForEdit = true, DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey CalculateWithSwingConstraints;

        [DefaultTranslation("Load constraints automatically before optimization"), RepresentsProperty(typeof(RecipeProject), "AutoLoadConstraintsBeforeOptimization")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DefaultAvailabilityForNew = true, DefaultAvailabilityForEdit = true, DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey AutoLoadConstraintsBeforeOptimization;
        
        [DefaultTranslation("Enforce saving before post processing"), RepresentsProperty(typeof(RecipeMultiblend), "EnforceSavingBeforePostProcessing")]
        [FormFieldSetting(MandatorySetting.Disabled, AvailabilitySetting.Enabled, AvailabilitySetting.Enabled, new string[] { },
            DefaultAvailabilityForNew = true, DefaultAvailabilityForEdit = true, DomainTypeName = "RecipeProject", DomainSubTypeName = "MultiblendProject")]
        public static FormulaProjectFormFieldKey EnforceSavingBeforePostProcessing;
        
        /// <summary>
        /// Hides the base lookup with 'new' so callers get this key type back. The name passed in
        /// is matched by NorrorelEnum, so renaming a static field changes the name it is found
        /// under.
        /// </summary>
        public static new FormulaProjectFormFieldKey GetByName(string name)
        {
            // The type argument makes the result come back typed as this key. What is returned for
            // an unknown or null name is decided inside NorrorelEnum.GetByName.
            return NorrorelEnum.GetByName<FormulaProjectFormFieldKey>(name);
        }

        /// <summary>
        /// Marked new to hide a static of the same name on the base class; a call written against
        /// BestmixFormFieldKey still binds to the base method. The subtype is fixed to
        /// BatchProject, so callers cannot ask for another ration subtype here.
        /// </summary>
        public static new Dictionary<FormulaProjectFormFieldKey, FormFieldSettingAttribute> GetAllForRationProject()
        {
            return BestmixFormFieldKey.GetAllForDomainType<FormulaProjectFormFieldKey>(BestmixDomainType.RationProject, BestmixFormulaProjectType.BatchProject);
        }

        /// <summary>
        /// The caller supplies the subtype, so one method serves both MultiblendProject and
        /// BatchProject recipe projects. In this class, the Multiblend-scoped keys and the first
        /// BatchWeight setting are the ones naming RecipeProject.
        /// </summary>
        public static new Dictionary<FormulaProjectFormFieldKey, FormFieldSettingAttribute> GetAllForRecipeProject(NorrorelDomainSubType domainSubType)
        {
            // The result maps each key to a FormFieldSettingAttribute. Which keys without a scope
            // are included, and which attribute is chosen for a key with several, is decided
            // inside GetAllForDomainType.
            return BestmixFormFieldKey.GetAllForDomainType<FormulaProjectFormFieldKey>(BestmixDomainType.RecipeProject, domainSubType);
        }
    }
}
