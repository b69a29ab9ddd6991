/*
 * Holds the import settings kept in the configuration blob: folder and template ids where imported
 * objects are placed, switches for update and delete behaviour, and the language, unit system,
 * forecast and constraint type choices. Each setting is a property whose setter compares the new
 * value with its backing field, returns early when they match, and otherwise stores the value and
 * raises NotifyOfPropertyChange. Every nullable id setter also raises a change for a companion
 * read-only property that resolves the id through GetListObject on each read. Those companions
 * carry JsonIgnore, so only ids, names and flags are written, each under its short JSON key.
 * LanguageId additionally refreshes MapToAllLanguagesIfEntityNew, which combines the language with
 * the file layout name.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions
{
    /// <summary>
    /// Id of the folder for new production orders. Newtonsoft matches the stored JSON by the key
    /// INPOF, not by the property name, so changing that key would leave values in existing blobs
    /// unread.
    /// </summary>
    [JsonProperty(PropertyName = "INPOF")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("UiLabel_FolderForNewProductionOrders")]
    public int? ImportNewProductionOrderFolderId
    {
        get => this.importNewProductionOrderFolderId;

        set
        {
            // Static Equals on two int? values treats null and null as equal. Clearing an already
            // empty id therefore raises nothing: 3 to 3 returns here, while 3 to null or null to 3
            // falls through.
            if (Equals(this.importNewProductionOrderFolderId, value))
            {
                return;
            }

            this.importNewProductionOrderFolderId = value;
            // The resolved folder is derived from this id, so it is raised as changed too; without
            // this, listeners bound to the folder would keep showing the old one.
            NotifyOfPropertyChange(nameof(this.ImportNewProductionOrderFolder));
            NotifyOfPropertyChange(nameof(this.ImportNewProductionOrderFolderId));
        }
    }

    /// <summary>
    /// Not serialized and not stored on this class; each read looks the folder up again from the
    /// current id, so it follows the id as soon as the setter has run.
    /// </summary>
    [JsonIgnore]
    public ListFolder? ImportNewProductionOrderFolder =>
        GetListObject<ListFolder>(
            this.ImportNewProductionOrderFolderId,
            true);

    /// <summary>
    /// Template id for new lots whose label token names the ingredient lot type. It is kept apart
    /// from ImportNewLotProductTemplateId although both resolve to ListLotTemplate.
    /// </summary>
    [JsonProperty(PropertyName = "INLT")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("UiLabel_TemplateForNewLotsTypeIngredient")]
    public int? ImportNewLotTemplateId
    {
        get => this.importNewLotTemplateId;

        set
        {
            if (Equals(this.importNewLotTemplateId, value))
            {
                return;
            }

            this.importNewLotTemplateId = value;
            NotifyOfPropertyChange(nameof(this.ImportNewLotTemplate));
            NotifyOfPropertyChange(nameof(this.ImportNewLotTemplateId));
        }
    }

    [JsonIgnore]
    public ListLotTemplate? ImportNewLotTemplate =>
        GetListObject<ListLotTemplate>(
            this.ImportNewLotTemplateId,
            true);

    /// <summary>
    /// Same store-and-notify pattern as the ingredient lot template. It has its own key, INLPT, so
    /// the product lot type can point at a different ListLotTemplate record.
    /// </summary>
    [JsonProperty(PropertyName = "INLPT")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("UiLabel_TemplateForNewLotsTypeProduct")]
    public int? ImportNewLotProductTemplateId
    {
        get => this.importNewLotProductTemplateId;

        set
        {
            if (Equals(this.importNewLotProductTemplateId, value))
            {
                return;
            }

            this.importNewLotProductTemplateId = value;
            NotifyOfPropertyChange(nameof(this.ImportNewLotProductTemplate));
            NotifyOfPropertyChange(nameof(this.ImportNewLotProductTemplateId));
        }
    }

    [JsonIgnore]
    public ListLotTemplate? ImportNewLotProductTemplate =>
        GetListObject<ListLotTemplate>(
            this.ImportNewLotProductTemplateId,
            true);

    /// <summary>
    /// Sits beside ImportNewProductionOrderFolderId. This one selects a
    /// ListProductionOrderTemplate, the other a ListFolder, and each is stored and notified on its
    /// own.
    /// </summary>
    [JsonProperty(PropertyName = "INPOT")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("UiLabel_TemplateForNewProductionOrders")]
    public int? ImportNewProductionOrderTemplateId
    {
        get => this.importNewProductionOrderTemplateId;

        set
        {
            if (Equals(this.importNewProductionOrderTemplateId, value))
            {
                return;
            }

            this.importNewProductionOrderTemplateId = value;
            NotifyOfPropertyChange(nameof(this.ImportNewProductionOrderTemplate));
            NotifyOfPropertyChange(nameof(this.ImportNewProductionOrderTemplateId));
        }
    }

    [JsonIgnore]
    public ListProductionOrderTemplate? ImportNewProductionOrderTemplate =>
        GetListObject<ListProductionOrderTemplate>(
            this.ImportNewProductionOrderTemplateId,
            true);

    /// <summary>
    /// Plain switch with no companion property, so only its own name is raised. Unlike the nullable
    /// ids in this part, the flags carry no ProtectedField attribute.
    /// </summary>
    [JsonProperty(PropertyName = "AAAPV")]
    [FieldToken("UiLabel_AutomaticallyAssignProductVersion")]
    [DatabaseField]
    public bool AutoAssignProductVersion
    {
        get => this.autoAssignProductVersion;

        set
        {
            // Bools compare with ==, so writing back the current value is a no-op and raises no
            // notification.
            if (this.autoAssignProductVersion == value)
            {
                return;
            }

            this.autoAssignProductVersion = value;
            NotifyOfPropertyChange(nameof(this.AutoAssignProductVersion));
        }
    }

    /// <summary>
    /// Folder id for new stock lists. It follows the same pattern: an unchanged value returns
    /// early, and a change raises the resolved folder and then the id.
    /// </summary>
    [JsonProperty(PropertyName = "INSLF")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("UiLabel_FolderForNewStockLists")]
    public int? ImportNewStockListFolderId
    {
        get => this.importNewStockListFolderId;

        set
        {
            if (Equals(this.importNewStockListFolderId, value))
            {
                return;
            }

            this.importNewStockListFolderId = value;
            NotifyOfPropertyChange(nameof(this.ImportNewStockListFolder));
            NotifyOfPropertyChange(nameof(this.ImportNewStockListFolderId));
        }
    }

    [JsonIgnore]
    public ListFolder? ImportNewStockListFolder =>
        GetListObject<ListFolder>(
            this.ImportNewStockListFolderId,
            true);

    /// <summary>
    /// Uses the same label token as DeleteForecastValuesBeforeUpdate but is a separate value under
    /// DSVBU, so the stock setting can be switched independently of the forecast one.
    /// </summary>
    [JsonProperty(PropertyName = "DSVBU")]
    [FieldToken("UiLabel_DeleteAnalysisValuesBeforeUpdate")]
    [DatabaseField]
    public bool DeleteStockValuesBeforeUpdate
    {
        get => this.deleteStockValuesBeforeUpdate;

        set
        {
            if (this.deleteStockValuesBeforeUpdate == value)
            {
                return;
            }

            this.deleteStockValuesBeforeUpdate = value;
            NotifyOfPropertyChange(nameof(this.DeleteStockValuesBeforeUpdate));
        }
    }

    /// <summary>
    /// Folder id for new forecast lists, resolved to a ListFolder by ImportNewForecastListFolder.
    /// </summary>
    [JsonProperty(PropertyName = "INFLF")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("UiLabel_FolderForNewForecastLists")]
    public int? ImportNewForecastListFolderId
    {
        get => this.importNewForecastListFolderId;

        set
        {
            if (Equals(this.importNewForecastListFolderId, value))
            {
                return;
            }

            this.importNewForecastListFolderId = value;
            NotifyOfPropertyChange(nameof(this.ImportNewForecastListFolder));
            NotifyOfPropertyChange(nameof(this.ImportNewForecastListFolderId));
        }
    }

    [JsonIgnore]
    public ListFolder? ImportNewForecastListFolder =>
        GetListObject<ListFolder>(
            this.ImportNewForecastListFolderId,
            true);

    /// <summary>
    /// Stored as a name rather than an id. The typed value is derived from it in ImportForecastOn,
    /// and only this string reaches JSON under IFO.
    /// </summary>
    [JsonProperty(PropertyName = "IFO")]
    [DatabaseField]
    [FieldToken("UiLabel_ImportForecastOn")]
    public string? ImportForecastOnName
    {
        get => this.importForecastOnName;

        set
        {
            // Ordinal comparison is case-sensitive, so a value that differs from the stored one
            // only in letter case still counts as a change and is stored and notified.
            if (string.Equals(this.importForecastOnName, value, StringComparison.Ordinal))
            {
                return;
            }

            this.importForecastOnName = value;
            // The derived enum is raised because its value is computed from this name.
            NotifyOfPropertyChange(nameof(this.ImportForecastOn));
            NotifyOfPropertyChange(nameof(this.ImportForecastOnName));
        }
    }

    /// <summary>
    /// Recomputed through BestmixImportForecastOn.GetByName on every read and ignored by JSON, so
    /// the name stays the single persisted source.
    /// </summary>
    [JsonIgnore]
    public BestmixImportForecastOn ImportForecastOn =>
        BestmixImportForecastOn.GetByName(this.ImportForecastOnName);

    /// <summary>
    /// Forecast counterpart of DeleteStockValuesBeforeUpdate, persisted separately under DFVBU
    /// despite sharing its label token.
    /// </summary>
    [JsonProperty(PropertyName = "DFVBU")]
    [FieldToken("UiLabel_DeleteAnalysisValuesBeforeUpdate")]
    [DatabaseField]
    public bool DeleteForecastValuesBeforeUpdate
    {
        get => this.deleteForecastValuesBeforeUpdate;

        set
        {
            if (this.deleteForecastValuesBeforeUpdate == value)
            {
                return;
            }

            this.deleteForecastValuesBeforeUpdate = value;
            NotifyOfPropertyChange(nameof(this.DeleteForecastValuesBeforeUpdate));
        }
    }

    /// <summary>
    /// Switch persisted under MFIR. It has no dependent property, so only its own name is raised.
    /// </summary>
    [JsonProperty(PropertyName = "MFIR")]
    [FieldToken("UiLabel_MergeForecastInRecipse")]
    [DatabaseField]
    public bool MergeForecastsInRecipe
    {
        get => this.mergeForecastsInRecipe;

        set
        {
            if (this.mergeForecastsInRecipe == value)
            {
                return;
            }

            this.mergeForecastsInRecipe = value;
            NotifyOfPropertyChange(nameof(this.MergeForecastsInRecipe));
        }
    }

    /// <summary>
    /// Shares the UILabel_UpdateDescriptions token with ImportUpdateGeneralDescriptions but is
    /// stored under IUD, while the other uses ImpDescr, so the two hold independent values.
    /// </summary>
    [JsonProperty(PropertyName = "IUD")]
    [FieldToken("UILabel_UpdateDescriptions")]
    [DatabaseField]
    public bool ImportUpdateDescriptions
    {
        get => this.importUpdateDescriptions;

        set
        {
            if (this.importUpdateDescriptions == value)
            {
                return;
            }

            this.importUpdateDescriptions = value;
            NotifyOfPropertyChange(nameof(this.ImportUpdateDescriptions));
        }
    }

    /// <summary>
    /// Folder id for new coefficient sets. The companion is named ImportCoefficientSetsFolder, and
    /// because the setter raises it through nameof, renaming that property keeps the notification
    /// in step.
    /// </summary>
    [JsonProperty(PropertyName = "IFFNCS")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("Field_FolderForNewCoefficientSets")]
    public int? ImportCoefficientSetFolderId
    {
        get => this.importCoefficientSetFolderId;

        set
        {
            if (Equals(this.importCoefficientSetFolderId, value))
            {
                return;
            }

            this.importCoefficientSetFolderId = value;
            NotifyOfPropertyChange(nameof(this.ImportCoefficientSetsFolder));
            NotifyOfPropertyChange(nameof(this.ImportCoefficientSetFolderId));
        }
    }

    [JsonIgnore]
    public ListFolder? ImportCoefficientSetsFolder =>
        GetListObject<ListFolder>(
            this.ImportCoefficientSetFolderId,
            true);

    /// <summary>
    /// Switch persisted under ICNC with the usual equality guard before storing.
    /// </summary>
    [JsonProperty(PropertyName = "ICNC")]
    [FieldToken("UILabel_CreateNewCoefficients")]
    [DatabaseField]
    public bool ImportCreateNewCoefficients
    {
        get => this.importCreateNewCoefficients;

        set
        {
            if (this.importCreateNewCoefficients == value)
            {
                return;
            }

            this.importCreateNewCoefficients = value;
            NotifyOfPropertyChange(nameof(this.ImportCreateNewCoefficients));
        }
    }

    /// <summary>
    /// Coefficient counterpart of the stock and forecast delete switches, with its own label token
    /// and key DCVBU.
    /// </summary>
    [JsonProperty(PropertyName = "DCVBU")]
    [FieldToken("UILabel_DeleteCoefficientValuesBeforeUpdate")]
    [DatabaseField]
    public bool DeleteCoefficientValuesBeforeUpdate
    {
        get => this.deleteCoefficientValuesBeforeUpdate;

        set
        {
            if (this.deleteCoefficientValuesBeforeUpdate == value)
            {
                return;
            }

            this.deleteCoefficientValuesBeforeUpdate = value;
            NotifyOfPropertyChange(nameof(this.DeleteCoefficientValuesBeforeUpdate));
        }
    }

    /// <summary>
    /// Kept under the key ImpDescr, which unlike its neighbours is not an upper-case abbreviation;
    /// the key must stay as written for stored blobs to map back.
    /// </summary>
    [JsonProperty(PropertyName = "ImpDescr")]
    [FieldToken("UILabel_UpdateDescriptions")]
    [DatabaseField]
    public bool ImportUpdateGeneralDescriptions
    {
        get => this.importUpdateGeneralDescriptions;

        set
        {
            if (this.importUpdateGeneralDescriptions == value)
            {
                return;
            }

            this.importUpdateGeneralDescriptions = value;
            NotifyOfPropertyChange(nameof(this.ImportUpdateGeneralDescriptions));
        }
    }

    /// <summary>
    /// Changing the language raises three names: the resolved ListDataLanguage,
    /// MapToAllLanguagesIfEntityNew, which reads this id, and the id itself.
    /// </summary>
    [JsonProperty(PropertyName = "LANG")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("Field_Language")]
    public int? LanguageId
    {
        get => this.languageId;

        set
        {
            if (Equals(this.languageId, value))
            {
                return;
            }

            this.languageId = value;
            NotifyOfPropertyChange(nameof(this.Language));
            // Without this line, a view bound to MapToAllLanguagesIfEntityNew would not learn that
            // setting or clearing the language changed its result.
            NotifyOfPropertyChange(nameof(this.MapToAllLanguagesIfEntityNew));
            NotifyOfPropertyChange(nameof(this.LanguageId));
        }
    }

    [JsonIgnore]
    public ListDataLanguage? Language => GetListObject<ListDataLanguage>(
        this.LanguageId,
        true);

    /// <summary>
    /// True whenever a language is set, whatever the layout. With LanguageId null, the result comes
    /// from the layout named by ImportFileLayoutName. Example: LanguageId 7 gives true and
    /// short-circuits, so the layout check is never called; null with a layout for which
    /// DoesNotSupportMultiLanguageDescriptions returns false gives false. Because
    /// ImportFileLayoutName also feeds this value, a layout change can alter it as well.
    /// </summary>
    [JsonIgnore]
    public bool MapToAllLanguagesIfEntityNew =>
        this.LanguageId.HasValue
        || BestmixImportExportFileLayoutType.DoesNotSupportMultiLanguageDescriptions(this.ImportFileLayoutName);

    /// <summary>
    /// Folder id for new recipes, resolved through ImportRecipeFolder.
    /// </summary>
    [JsonProperty(PropertyName = "IFFNR")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("Field_FolderForNewRecipes")]
    public int? ImportRecipeFolderId
    {
        get => this.importRecipeFolderId;

        set
        {
            if (Equals(this.importRecipeFolderId, value))
            {
                return;
            }

            this.importRecipeFolderId = value;
            NotifyOfPropertyChange(nameof(this.ImportRecipeFolder));
            NotifyOfPropertyChange(nameof(this.ImportRecipeFolderId));
        }
    }

    [JsonIgnore]
    public ListFolder? ImportRecipeFolder => GetListObject<ListFolder>(
        this.ImportRecipeFolderId,
        true);

    /// <summary>
    /// Template id for new products, resolved to a ListProductMasterTemplate.
    /// </summary>
    [JsonProperty(PropertyName = "INPMT")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("UILabel_TemplateForNewProducts")]
    public int? ImportNewProductMasterTemplateId
    {
        get => this.importNewProductMasterTemplateId;

        set
        {
            if (Equals(this.importNewProductMasterTemplateId, value))
            {
                return;
            }

            this.importNewProductMasterTemplateId = value;
            NotifyOfPropertyChange(nameof(this.ImportNewProductMasterTemplate));
            NotifyOfPropertyChange(nameof(this.ImportNewProductMasterTemplateId));
        }
    }

    [JsonIgnore]
    public ListProductMasterTemplate? ImportNewProductMasterTemplate =>
        GetListObject<ListProductMasterTemplate>(this.ImportNewProductMasterTemplateId, true);

    /// <summary>
    /// Template for new absolute recipes. It resolves to the same ListRecipeTemplate type as the
    /// percentual template, and only the stored id tells the two apart.
    /// </summary>
    [JsonProperty(PropertyName = "INART")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("UILabel_TemplateForNewAbsoluteRecipes")]
    public int? ImportNewAbsoluteRecipeTemplateId
    {
        get => this.importNewAbsoluteRecipeTemplateId;

        set
        {
            if (Equals(this.importNewAbsoluteRecipeTemplateId, value))
            {
                return;
            }

            this.importNewAbsoluteRecipeTemplateId = value;
            NotifyOfPropertyChange(nameof(this.ImportNewAbsoluteRecipeTemplate));
            NotifyOfPropertyChange(nameof(this.ImportNewAbsoluteRecipeTemplateId));
        }
    }

    [JsonIgnore]
    public ListRecipeTemplate? ImportNewAbsoluteRecipeTemplate => GetListObject<ListRecipeTemplate>(
        this.ImportNewAbsoluteRecipeTemplateId,
        true);

    /// <summary>
    /// Percentual counterpart, persisted under INPRT, so the two recipe kinds can use different
    /// templates.
    /// </summary>
    [JsonProperty(PropertyName = "INPRT")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("UILabel_TemplateForNewPercentualRecipes")]
    public int? ImportNewPercentualRecipeTemplateId
    {
        get => this.importNewPercentualRecipeTemplateId;

        set
        {
            if (Equals(this.importNewPercentualRecipeTemplateId, value))
            {
                return;
            }

            this.importNewPercentualRecipeTemplateId = value;
            NotifyOfPropertyChange(nameof(this.ImportNewPercentualRecipeTemplate));
            NotifyOfPropertyChange(nameof(this.ImportNewPercentualRecipeTemplateId));
        }
    }

    [JsonIgnore]
    public ListRecipeTemplate? ImportNewPercentualRecipeTemplate => GetListObject<ListRecipeTemplate>(
        this.ImportNewPercentualRecipeTemplateId,
        true);

    /// <summary>
    /// Folder id for new products, resolved through ImportProductFolder.
    /// </summary>
    [JsonProperty(PropertyName = "IFFNP")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("Field_FolderForNewProducts")]
    public int? ImportProductFolderId
    {
        get => this.importProductFolderId;

        set
        {
            if (Equals(this.importProductFolderId, value))
            {
                return;
            }

            this.importProductFolderId = value;
            NotifyOfPropertyChange(nameof(this.ImportProductFolder));
            NotifyOfPropertyChange(nameof(this.ImportProductFolderId));
        }
    }

    [JsonIgnore]
    public ListFolder? ImportProductFolder => GetListObject<ListFolder>(
        this.ImportProductFolderId,
        true);

    /// <summary>
    /// Folder id for new ration templates, following the same store-and-notify pattern.
    /// </summary>
    [JsonProperty(PropertyName = "IRTF")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("Field_FolderForNewRationTemplates")]
    public int? ImportRationTemplateFolderId
    {
        get => this.importRationTemplateFolderId;

        set
        {
            if (Equals(this.importRationTemplateFolderId, value))
            {
                return;
            }

            this.importRationTemplateFolderId = value;
            NotifyOfPropertyChange(nameof(this.ImportRationTemplateFolder));
            NotifyOfPropertyChange(nameof(this.ImportRationTemplateFolderId));
        }
    }

    [JsonIgnore]
    public ListFolder? ImportRationTemplateFolder => GetListObject<ListFolder>(
        this.ImportRationTemplateFolderId,
        true);

    /// <summary>
    /// Carries no FieldToken, unlike the other folder ids in this part. Otherwise it follows the
    /// same equality guard and raises the resolved ListFolder and then the id.
    /// </summary>
    [JsonProperty(PropertyName = "ICRF")]
    [DatabaseField]
    [ProtectedField]
    public int? ImportCompendiumRuleFolderId
    {
        get => this.importCompendiumRuleFolderId;

        set
        {
            if (Equals(this.importCompendiumRuleFolderId, value))
            {
                return;
            }

            this.importCompendiumRuleFolderId = value;
            NotifyOfPropertyChange(nameof(this.ImportCompendiumRuleFolder));
            NotifyOfPropertyChange(nameof(this.ImportCompendiumRuleFolderId));
        }
    }

    [JsonIgnore]
    public ListFolder? ImportCompendiumRuleFolder => GetListObject<ListFolder>(
        this.ImportCompendiumRuleFolderId,
        true);

    /// <summary>
    /// Library folder id, likewise without a FieldToken, persisted under ILF.
    /// </summary>
    [JsonProperty(PropertyName = "ILF")]
    [DatabaseField]
    [ProtectedField]
    public int? ImportLibraryFolderId
    {
        get => this.importLibraryFolderId;

        set
        {
            if (Equals(this.importLibraryFolderId, value))
            {
                return;
            }

            this.importLibraryFolderId = value;
            NotifyOfPropertyChange(nameof(this.ImportLibraryFolder));
            NotifyOfPropertyChange(nameof(this.ImportLibraryFolderId));
        }
    }

    [JsonIgnore]
    public ListFolder? ImportLibraryFolder => GetListObject<ListFolder>(
        this.ImportLibraryFolderId,
        true);

    /// <summary>
    /// Switch persisted under IUGD, with its own token distinct from the description switches.
    /// </summary>
    [JsonProperty(PropertyName = "IUGD")]
    [FieldToken("UILabel_UpdateGeneralData")]
    [DatabaseField]
    public bool ImportUpdateGeneralData
    {
        get => this.importUpdateGeneralData;

        set
        {
            if (this.importUpdateGeneralData == value)
            {
                return;
            }

            this.importUpdateGeneralData = value;
            NotifyOfPropertyChange(nameof(this.ImportUpdateGeneralData));
        }
    }

    /// <summary>
    /// Switch persisted under IUCOM; an unchanged value returns without notification.
    /// </summary>
    [JsonProperty(PropertyName = "IUCOM")]
    [FieldToken("UiLabel_UpdateComposition")]
    [DatabaseField]
    public bool ImportUpdateComposition
    {
        get => this.importUpdateComposition;

        set
        {
            if (this.importUpdateComposition == value)
            {
                return;
            }

            this.importUpdateComposition = value;
            NotifyOfPropertyChange(nameof(this.ImportUpdateComposition));
        }
    }

    /// <summary>
    /// Switch persisted under IUCON, independent of ImportUpdateComposition.
    /// </summary>
    [JsonProperty(PropertyName = "IUCON")]
    [FieldToken("UiLabel_UpdateConstraints")]
    [DatabaseField]
    public bool ImportUpdateConstraints
    {
        get => this.importUpdateConstraints;

        set
        {
            if (this.importUpdateConstraints == value)
            {
                return;
            }

            this.importUpdateConstraints = value;
            NotifyOfPropertyChange(nameof(this.ImportUpdateConstraints));
        }
    }

    /// <summary>
    /// Switch persisted under IVD.
    /// </summary>
    [JsonProperty(PropertyName = "IVD")]
    [FieldToken("UiLabel_SetVersionAsDefault")]
    [DatabaseField]
    public bool ImportSetVersionAsDefault
    {
        get => this.importSetVersionAsDefault;

        set
        {
            if (this.importSetVersionAsDefault == value)
            {
                return;
            }

            this.importSetVersionAsDefault = value;
            NotifyOfPropertyChange(nameof(this.ImportSetVersionAsDefault));
        }
    }

    /// <summary>
    /// Unit system id. A change raises the resolved ListUnitSystem before the id, as with the other
    /// nullable ids.
    /// </summary>
    [JsonProperty(PropertyName = "USYS")]
    [DatabaseField]
    [ProtectedField]
    [FieldToken("Field_UnitSystem")]
    public int? UnitSystemId
    {
        get => this.unitSystemId;

        set
        {
            if (Equals(this.unitSystemId, value))
            {
                return;
            }

            this.unitSystemId = value;
            NotifyOfPropertyChange(nameof(this.UnitSystem));
            NotifyOfPropertyChange(nameof(this.UnitSystemId));
        }
    }

    [JsonIgnore]
    public ListUnitSystem? UnitSystem => GetListObject<ListUnitSystem>(
        this.UnitSystemId,
        true);

    /// <summary>
    /// Holds a name of BestmixFormulaMaterialConstraintType, as the EnumNameField attribute marks.
    /// No derived enum property exists in this part, so only this name is raised.
    /// </summary>
    [JsonProperty(PropertyName = "MCT")]
    [DatabaseField]
    [FieldToken("Field_ConstraintType")]
    [EnumNameField("BestmixFormulaMaterialConstraintType")]
    public string? MaterialConstraintTypeName
    {
        get => this.materialConstraintTypeName;

        set
        {
            // Same case-sensitive ordinal guard as ImportForecastOnName, so a difference only in
            // letter case is stored and notified.
            if (string.Equals(this.materialConstraintTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            this.materialConstraintTypeName = value;
            NotifyOfPropertyChange(nameof(this.MaterialConstraintTypeName));
        }
    }

    /// <summary>
    /// Main and sub variants share the UseOneLanguageForAll label but persist separately, under
    /// MOLFA and SOLFA.
    /// </summary>
    [JsonProperty(PropertyName = "MOLFA")]
    [DatabaseField]
    [FieldToken("UILabel_UseOneLanguageForAll")]
    public bool ImportMainUseOneLanguageForAll
    {
        get => this.importMainUseOneLanguageForAll;

        set
        {
            if (this.importMainUseOneLanguageForAll == value)
            {
                return;
            }

            this.importMainUseOneLanguageForAll = value;
            NotifyOfPropertyChange(nameof(this.ImportMainUseOneLanguageForAll));
        }
    }

    /// <summary>
    /// Sub variant; its setter raises only its own name, so changing it leaves
    /// ImportMainUseOneLanguageForAll untouched.
    /// </summary>
    [JsonProperty(PropertyName = "SOLFA")]
    [DatabaseField]
    [FieldToken("UILabel_UseOneLanguageForAll")]
    public bool ImportSubUseOneLanguageForAll
    {
        get => this.importSubUseOneLanguageForAll;

        set
        {
            if (this.importSubUseOneLanguageForAll == value)
            {
                return;
            }

            this.importSubUseOneLanguageForAll = value;
            NotifyOfPropertyChange(nameof(this.ImportSubUseOneLanguageForAll));
        }
    }
}
