/*
 * Reads a label definition's report layout XML and derives information from the controls in it:
 * data-request arguments for layout components, used parameters with their format settings,
 * nutrient ids, referenced entities, and export-XML layout entries. Each public method parses the
 * XML again with XDocument after removing a UTF-8 header. Labeling controls are recognised by a
 * ControlType attribute that starts with the labeling namespace prefix followed by one of the
 * control type names below. Some methods scan every descendant element in one flat pass. Others
 * walk the Bands, Controls and SubBands tree recursively and pass one shared collection down,
 * where duplicates are dropped by id and type or by DomainKey. The static
 * TraverseAndUpdateLabelDefinitionForControls rewrites language-option attributes in place and
 * stores the XML back on the definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Labeling;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Helpers
{
    /// <summary>
    /// Instances keep no state between calls, so one instance can serve any number of label
    /// definitions. Results come only from the XML string passed in through the definition or
    /// layout.
    /// </summary>
    public class LabelDefinitionReferenceHelper
    {
        /// <summary>
        /// Every type test in this class is a StartsWith check on this prefix joined to a type
        /// name. A ControlType value with extra text after the class name, such as an
        /// assembly-qualified name, therefore still matches.
        /// </summary>
        public static string LabelControlNameSpace = "Bestmix.Frontend.Views.ReportControls.Labeling.";

        /// <summary>
        /// Each class name is matched as a suffix of LabelControlNameSpace. A labeling control
        /// whose type is missing from GetLabelDataArg's lists makes that method throw.
        /// </summary>
        public static string CompositionLayoutControlType = "ReportCompositionLayoutControl";
        public static string AnalysisLayoutControlType = "ReportAnalysisLayoutControl";
        public static string TextLayoutControlType = "ReportTextLayoutControl";
        public static string ConditionalTextControlType = "ReportConditionalTextLayoutControl";
        public static string CombinationLayoutControlType = "ReportCombinationLayoutControl";
        public static string GhsLayoutControlType = "ReportGhsLayoutControl";
        public static string AllergenLayoutControlType = "ReportAllergenLayoutControl";
        public static string ClaimLayoutControlType = "ReportClaimLayoutControl";
        public static string ServingLayoutControlType = "ReportServingLayoutControl";
        public static string GhsPictogramControlType = "ReportGhsPictogramControl";
        public static string BarcodeControlType = "ReportParameterBarcodeControl";
        public static string NutrientPropertyControlType = "ReportLabelingNutrientControl";
        public static string ServingPropertyControlType = "ReportLabelingServingControl";
        public static string ParameterPropertyControlType = "ReportLabelingParameterControl";
        public static string TableParameterPropertyControlType = "ReportLabelingTableParameterControl";
        public static string ProductFieldControlType = "ReportLabelingProductFieldControl";
        public static string ReportLibraryFormattedTextControlType = "ReportLibraryFormattedTextControl";
        public static string ReportLibraryMultilineTextControlType = "ReportLibraryMultilineTextControl";
        public static string ReportLibraryImageControlType = "ReportLibraryImageControl";
        public static string CompendiumLayoutControlType = "ReportCompendiumLayoutControl";
        public static string PackagingLayoutControlType = "ReportPackagingLayoutControl";


        /// <summary>
        /// An ExpressionBindings expression that starts with this literal text is treated as a
        /// product-bound field in ProcessEntityDataMemberForExportXml.
        /// </summary>
        public static string ProductType = "[Product].";
        /// <summary>
        /// Removed from the split expression segments before they are joined into an export
        /// ItemDetail.
        /// </summary>
        public static string ProductSpecification = "ProductSpecification";


        public LabelDefinitionReferenceHelper()
        {
            
        }

        /// <summary>
        /// Returns an empty list when ReportLayoutXml is null. Otherwise the list holds one
        /// argument per layout-component control, in document order. Controls for which
        /// GetLabelDataArg returns null are left out. An unknown labeling control type throws and
        /// aborts the whole call.
        /// </summary>
        public List<GetLayoutComponentDataArg> GetLayoutComponentDataArgs(LabelDefinition labelDefinition, LabelPrintSettings printSettings, LabelDeclaration declaration, bool useDefaultDeclaration)
        {
            var getLayoutComponentDataArgs = new List<GetLayoutComponentDataArg>();
            string reportLayoutXml = labelDefinition.ReportLayoutXml;
            if (reportLayoutXml != null)
            {
                var doc = XDocument.Parse(reportLayoutXml.RemoveUTF8Header());
                // The null-conditional chain with "?? false" skips elements that have no
                // ControlType attribute instead of throwing. Controls nested at any depth are
                // included.
                var labelingLayoutControls = doc.Descendants().Where(x => x.Attribute("ControlType")?.Value?.StartsWith(LabelControlNameSpace) ?? false);
                foreach (var layoutControl in labelingLayoutControls)
                {
                    var arg = GetLabelDataArg(layoutControl, printSettings, declaration, useDefaultDeclaration);
                    if (arg != null)
                    {
                        getLayoutComponentDataArgs.Add(arg);
                    }
                }
            }
            return getLayoutComponentDataArgs;
        }
        /// <summary>
        /// Builds the data-request argument for one labeling control, or returns null for control
        /// kinds that are not layout components. Missing integer attributes default to 0, except
        /// NutrientSetForRiId, which stays null. A missing language option falls back to
        /// MainAndExtraLanguages.
        /// </summary>
        private GetLayoutComponentDataArg GetLabelDataArg(XElement layoutControl, LabelPrintSettings printSettings, LabelDeclaration declaration, bool useDefaultDeclaration)
        {
            string controlType = layoutControl.Attribute("ControlType")?.Value;
            // A missing LayoutComponentId attribute, or a value that ToNullableInt turns into
            // null, becomes 0 through the "?? 0".
            var layoutId = layoutControl.Attribute("LayoutComponentId")?.Value.ToNullableInt() ?? 0;
            var labelLanguageName = layoutControl.Attribute("LabelLanguageOptionName")?.Value.ToString() ?? BestmixLabelLanguageOption.MainAndExtraLanguages.Name;
            var languageId = layoutControl.Attribute("LanguageId")?.Value.ToNullableInt() ?? 0;
            var nutrientSetId = layoutControl.Attribute("NutrientSetId")?.Value.ToNullableInt() ?? 0;
            // No "?? 0" here, so a control without a reference-intake nutrient set passes null on
            // to the argument.
            var nutrientSetForRiId = layoutControl.Attribute("NutrientSetForRiId")?.Value.ToNullableInt();
            var allergenSetId = layoutControl.Attribute("AllergenSetId")?.Value.ToNullableInt() ?? 0;
            var claimSetId = layoutControl.Attribute("ClaimSetId")?.Value.ToNullableInt() ?? 0;
            var parameterIdsXml = layoutControl.Attribute("ParameterIds")?.Value;
            // ParameterIds is a comma-separated list, for example "3,7" gives [3, 7]. int.Parse
            // throws a FormatException on an empty or non-numeric entry, so "3,,7" fails the whole
            // call.
            var parameterIds = parameterIdsXml == null ? new List<int>() : parameterIdsXml.Split(",").Select(int.Parse).ToList();
            // Settings are built for this one control from the shared printSettings plus the
            // control's own language option and language id. The declaration flag is then set on
            // the returned object.
            var printSettingsCopy = LabelPrintSettings.CreatePrintSettings(printSettings, labelLanguageName, languageId);
            printSettingsCopy.UseDefaultDeclarationSettings = useDefaultDeclaration;
            // All branches below pass the same arguments and differ only in the layout component
            // type name. StartsWith is used, so the test order matters only if one type name began
            // with another.
            if (controlType.StartsWith(LabelControlNameSpace + CompositionLayoutControlType))
            {
                return new GetLayoutComponentDataArg(printSettingsCopy, BestmixLayoutComponentType.LayoutComponentComposition.Name, layoutId, declaration, nutrientSetId, nutrientSetForRiId, allergenSetId, claimSetId, parameterIds);
            }
            if (controlType.StartsWith(LabelControlNameSpace + AnalysisLayoutControlType))
            {
                return new GetLayoutComponentDataArg(printSettingsCopy, BestmixLayoutComponentType.LayoutComponentAnalysis.Name, layoutId, declaration, nutrientSetId, nutrientSetForRiId, allergenSetId, claimSetId, parameterIds);
            }
            if (controlType.StartsWith(LabelControlNameSpace + ConditionalTextControlType))
            {
                return new GetLayoutComponentDataArg(printSettingsCopy, BestmixLayoutComponentType.LayoutComponentConditionalText.Name, layoutId, declaration, nutrientSetId, nutrientSetForRiId, allergenSetId, claimSetId, parameterIds);
            }
            if (controlType.StartsWith(LabelControlNameSpace + TextLayoutControlType))
            {
                return new GetLayoutComponentDataArg(printSettingsCopy, BestmixLayoutComponentType.LayoutComponentText.Name, layoutId, declaration, nutrientSetId, nutrientSetForRiId, allergenSetId, claimSetId, parameterIds);
            }
            if (controlType.StartsWith(LabelControlNameSpace + CombinationLayoutControlType))
            {
                return new GetLayoutComponentDataArg(printSettingsCopy, BestmixLayoutComponentType.LayoutComponentCombination.Name, layoutId, declaration, nutrientSetId, nutrientSetForRiId, allergenSetId, claimSetId, parameterIds);
            }
            if (controlType.StartsWith(LabelControlNameSpace + GhsLayoutControlType))
            {
                return new GetLayoutComponentDataArg(printSettingsCopy, BestmixLayoutComponentType.LayoutComponentGhs.Name, layoutId, declaration, nutrientSetId, nutrientSetForRiId, allergenSetId, claimSetId, parameterIds);
            }
            if (controlType.StartsWith(LabelControlNameSpace + CompendiumLayoutControlType))
            {
                return new GetLayoutComponentDataArg(printSettingsCopy, BestmixLayoutComponentType.LayoutComponentCompendium.Name, layoutId, declaration, nutrientSetId, nutrientSetForRiId, allergenSetId, claimSetId, parameterIds);
            }
            if (controlType.StartsWith(LabelControlNameSpace + AllergenLayoutControlType))
            {
                return new GetLayoutComponentDataArg(printSettingsCopy, BestmixLayoutComponentType.LayoutComponentAllergens.Name, layoutId, declaration, nutrientSetId, nutrientSetForRiId, allergenSetId, claimSetId, parameterIds);
            }
            if (controlType.StartsWith(LabelControlNameSpace + ServingLayoutControlType))
            {
                return new GetLayoutComponentDataArg(printSettingsCopy, BestmixLayoutComponentType.LayoutComponentServing.Name, layoutId, declaration, nutrientSetId, nutrientSetForRiId, allergenSetId, claimSetId, parameterIds);
            }
            if (controlType.StartsWith(LabelControlNameSpace + ClaimLayoutControlType))
            {
                return new GetLayoutComponentDataArg(printSettingsCopy, BestmixLayoutComponentType.LayoutComponentClaim.Name, layoutId, declaration, nutrientSetId, nutrientSetForRiId, allergenSetId, claimSetId, parameterIds);
            }
            if (controlType.StartsWith(LabelControlNameSpace + PackagingLayoutControlType))
            {
                return new GetLayoutComponentDataArg(printSettingsCopy, BestmixLayoutComponentType.LayoutComponentPackaging.Name, layoutId, declaration, nutrientSetId, nutrientSetForRiId, allergenSetId, claimSetId, parameterIds);
            }
            // Barcode, pictogram, property, product-field and library controls are labeling
            // controls but not layout components. They yield null, and GetLayoutComponentDataArgs
            // drops them.
            if (controlType.StartsWith(LabelControlNameSpace + BarcodeControlType) ||
                controlType.StartsWith(LabelControlNameSpace + GhsPictogramControlType) ||

                controlType.StartsWith(LabelControlNameSpace + ProductFieldControlType) ||
                controlType.StartsWith(LabelControlNameSpace + NutrientPropertyControlType) ||
                controlType.StartsWith(LabelControlNameSpace + ServingPropertyControlType) ||
                controlType.StartsWith(LabelControlNameSpace + ParameterPropertyControlType) ||

                controlType.StartsWith(LabelControlNameSpace + ReportLibraryFormattedTextControlType) ||
                controlType.StartsWith(LabelControlNameSpace + ReportLibraryImageControlType) ||
                controlType.StartsWith(LabelControlNameSpace + ReportLibraryMultilineTextControlType) ||
                controlType.StartsWith(LabelControlNameSpace + TableParameterPropertyControlType))
            {
                return null;
            }

            // Reached by any control whose type has the labeling prefix but is in neither group
            // above.
            throw new ArgumentException("Unknown layout control type \'" + controlType + "\' in LabelDefinitionReferenceHelper.GetLayoutComponentDataArg()");
        }

        /// <summary>
        /// Collects parameters in three passes: parameter property controls with format settings
        /// read from attributes, then table parameter controls with default settings, then barcode
        /// controls. Barcode controls are added only when their id is not in the list yet. The
        /// first two passes do not deduplicate, so two parameter controls that both reference id 5
        /// give two entries. A barcode with id 5 then adds nothing.
        /// </summary>
        public List<(int paramId, LabelValueFormatSettings formatSettings)> GetUsedParameters(LabelDefinition labelDefinition, LabelPrintSettings printSettings)
        {
            var usedParameters = new List<(int paramId, LabelValueFormatSettings formatSettings)>();
            string reportLayoutXml = labelDefinition.ReportLayoutXml;
            if (reportLayoutXml != null)
            {
                var doc = XDocument.Parse(reportLayoutXml.RemoveUTF8Header());
                var parameterControls = doc.Descendants().Where(x => x.Attribute("ControlType")?.Value?.StartsWith(LabelControlNameSpace + ParameterPropertyControlType) ?? false);
                foreach (var paramControl in parameterControls)
                {
                    // A missing ReferenceObjectId gives 0, and the entry is still added with id 0.
                    var paramId = paramControl.Attribute("ReferenceObjectId")?.Value.ToNullableInt() ?? 0;
                    var overrideUnitId = paramControl.Attribute("OverrideUnitId")?.Value.ToNullableInt();
                    var overrideLanguageId = paramControl.Attribute("LanguageId")?.Value.ToNullableInt();
                    // A control with its own LanguageId is formatted for that language only.
                    // Otherwise every language returned by printSettings.GetLanguageIds is used.
                    var languageIds = overrideLanguageId == null ? printSettings.GetLanguageIds() : new HashSet<int> { overrideLanguageId.Value };
                    // Missing decimal and rounding attributes become 0. A missing RoundingMethod
                    // is passed on as null.
                    var minDecimals = paramControl.Attribute("MinDecimals")?.Value.ToNullableInt() ?? 0;
                    var maxDecimals = paramControl.Attribute("MaxDecimals")?.Value.ToNullableInt() ?? 0;
                    var roundingFactor = paramControl.Attribute("RoundingFactor")?.Value.ToNullableDouble() ?? 0;
                    var roundingMetod = paramControl.Attribute("RoundingMethod")?.Value;
                    usedParameters.Add((paramId, new LabelValueFormatSettings(languageIds, 
                        minDecimals, maxDecimals, roundingMetod,
                        roundingFactor, overrideUnitId)));
                }
                var tableParameterControls = doc.Descendants().Where(x => x.Attribute("ControlType")?.Value?.StartsWith(LabelControlNameSpace + TableParameterPropertyControlType) ?? false);
                foreach (var tableParamControl in tableParameterControls)
                {
                    var paramId = tableParamControl.Attribute("ParameterId")?.Value.ToNullableInt();
                    // Table parameters are listed only for a positive ParameterId. Barcode
                    // controls below accept 0 as well.
                    if (paramId != null && paramId > 0)
                    {
                        usedParameters.Add((paramId.Value, LabelValueFormatSettings.Default(printSettings.GetLanguageIds())));
                    }
                }
                var barcodeControls = doc.Descendants().Where(x => x.Attribute("ControlType")?.Value?.StartsWith(LabelControlNameSpace + BarcodeControlType) ?? false);
                foreach (var barcodeControl in barcodeControls)
                {
                    var paramId = barcodeControl.Attribute("ParameterId")?.Value.ToNullableInt() ?? 0;
                    // The duplicate check runs against everything collected so far. This includes
                    // earlier barcodes, so two barcodes with id 9 add a single entry, and a
                    // parameter control already listing 9 blocks both.
                    if (usedParameters.Count(x => x.paramId == paramId) == 0)
                    {
                        usedParameters.Add((paramId, LabelValueFormatSettings.Default(printSettings.GetLanguageIds())));
                    }
                }
            }
            return usedParameters;
        }

        /// <summary>
        /// propertyControlType is a type-name suffix such as NutrientPropertyControlType or
        /// ServingPropertyControlType. Ids are taken from ReferenceObjectId, with 0 for a missing
        /// id. Distinct removes repeats and keeps first-seen order, for example [4, 4, 0] gives [4,
        /// 0]. A null layout XML gives an empty list.
        /// </summary>
        public List<int> GetUsedNutrients(LabelDefinition labelDefinition, string propertyControlType)
        {
            var nutrientIds = new List<int>();
            string reportLayoutXml = labelDefinition.ReportLayoutXml;
            if (reportLayoutXml != null)
            {
                var doc = XDocument.Parse(reportLayoutXml.RemoveUTF8Header());
                var propertyControls = doc.Descendants().Where(x => x.Attribute("ControlType")?.Value?.StartsWith(LabelControlNameSpace + propertyControlType) ?? false);
                foreach (var propertyControl in propertyControls)
                {
                    var referenceObjectId = propertyControl.Attribute("ReferenceObjectId")?.Value.ToNullableInt() ?? 0;
                    nutrientIds.Add(referenceObjectId);
                }
            }
            return nutrientIds.Distinct().ToList();
        }

        /// <summary>
        /// Uses the definition's Layout object rather than its ReportLayoutXml property.
        /// </summary>
        public NorrorelObservableCollection<UsedEntity> GetUsedEntities(LabelDefinition labelDefinition)
        {
            return GetUsedEntities(labelDefinition.Layout);
        }

        /// <summary>
        /// Works in two stages. A recursive walk from the root's Bands element collects layout
        /// components, referenced objects, table captions, table parameters and libraries. A flat
        /// scan over all labeling controls then adds their nutrient sets. Both stages share one
        /// collection, and AddUsedEntities keeps each (id, type) pair once.
        /// </summary>
        public NorrorelObservableCollection<UsedEntity> GetUsedEntities(LabelDefinitionLayout labelDefinitionLayout)
        {
            string reportLayoutXml = labelDefinitionLayout.Xml;
            NorrorelObservableCollection<UsedEntity> usedEntities = new NorrorelObservableCollection<UsedEntity>();
            if (reportLayoutXml != null)
            {
                XDocument xmlDocument = XDocument.Parse(reportLayoutXml.RemoveUTF8Header());
                // Only the first Bands element under the root is walked. A document without a root
                // or without Bands yields no band entries, but the nutrient-set scan below still
                // runs.
                var bands = xmlDocument.Root?.Elements("Bands").FirstOrDefault()?.Elements() ?? new List<XElement>();
                foreach (XElement element in bands)
                {
                    ProcessBandForUsedEntities(element, usedEntities);
                }
                var controls = xmlDocument.Descendants().Where(x => x.Attribute("ControlType")?.Value?.StartsWith(LabelControlNameSpace) ?? false);
                foreach (var control in controls)
                {
                    int nutrientSetId = control.Attribute("NutrientSetId")?.Value.ToNullableInt() ?? 0;
                    // Only positive set ids count. Both the normal and the reference-intake set
                    // are stored under the same "NutrientSet" type name, so equal ids merge into
                    // one entry.
                    if (nutrientSetId > 0) { AddUsedEntities(nutrientSetId, "NutrientSet", usedEntities); }
                    int nutrientSetForRiId = control.Attribute("NutrientSetForRiId")?.Value.ToNullableInt() ?? 0;
                    if (nutrientSetForRiId > 0) { AddUsedEntities(nutrientSetForRiId, "NutrientSet", usedEntities); }
                }
            }
            return usedEntities;
        }

        /// <summary>
        /// Linear search on each add: the pair (Id, DomainTypeName) is the identity, so the same id
        /// under two type names gives two entries.
        /// </summary>
        private void AddUsedEntities(int id, string domainTypeName, NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            if (!usedEntities.Any(x => x.Id == id && x.DomainTypeName == domainTypeName))
            {
                usedEntities.Add(new UsedEntity() { Id = id, DomainTypeName = domainTypeName });
            }
        }

        /// <summary>
        /// Recursive walk over one band. An XRPanel control is handled like a band: its own
        /// Controls are walked, and "continue" skips the per-control processors for the panel
        /// element itself. Every other control goes through all five processors, and each adds an
        /// entry only when its own attribute is present and usable. Nested Bands and SubBands are
        /// then walked in turn, and only the first container of each name is read.
        /// </summary>
        private void ProcessBandForUsedEntities(XElement band, NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            var controls = band.Elements("Controls").FirstOrDefault()?.Elements() ?? new List<XElement>();
            foreach (XElement control in controls)
            {
                if (control.CompareControlType("XRPanel"))
                {
                    ProcessBandForUsedEntities(control, usedEntities);
                    continue;
                }

                ProcessLayoutComponentForUsedEntities(control, usedEntities);
                ProcessControl(control, usedEntities);
                ProcessTableControl(control, usedEntities);
                ProcessTableParameterControl(control, usedEntities);
                ProcessLibraryControlForUsedEntities(control, usedEntities);
            }
            var nestedbands = band.Elements("Bands").FirstOrDefault()?.Elements() ?? new List<XElement>();
            foreach (XElement element in nestedbands)
            {
                ProcessBandForUsedEntities(element, usedEntities);
            }
            var subbands = band.Elements("SubBands").FirstOrDefault()?.Elements() ?? new List<XElement>();
            foreach (XElement element in subbands)
            {
                ProcessBandForUsedEntities(element, usedEntities);
            }
        }

        private void ProcessLayoutComponentForUsedEntities(XElement control, NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            // Any control carrying a LayoutComponentId is recorded, whatever its control type.
            AddControlUsedEntities(usedEntities, control.Attribute("LayoutComponentId")?.Value, BestmixDomainType.LayoutComponent.Name);
        }

        private void ProcessLibraryControlForUsedEntities(XElement control, NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            AddControlUsedEntities(usedEntities, control.Attribute("LibraryId")?.Value, BestmixDomainType.Library.Name);
        }

        private void ProcessControl(XElement control, NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            // The entity type comes from the control's own ReferenceObjectType attribute. A
            // control lacking either attribute adds nothing.
            AddControlUsedEntities(usedEntities, control.Attribute("ReferenceObjectId")?.Value, control.Attribute("ReferenceObjectType")?.Value);
        }

        private void ProcessTableParameterControl(XElement control, NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            AddControlUsedEntities(usedEntities, control.Attribute("ParameterId")?.Value, BestmixDomainType.Parameter.Name);
        }

        private void ProcessTableControl(XElement control, NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            // Only table controls are handled, matched against the full assembly-qualified type
            // name through CompareControlType.
            if (!control.CompareControlType("Bestmix.Frontend.Views.ReportControls.ReportTableControl, Bestmix.Frontend.Views, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"))
            {
                return;
            }

            // For each caption property name P from DomainReportHelper, the attribute named P +
            // "Id" is read and recorded as a Library reference.
            DomainReportHelper.GetReportTableCaptionProperties().ForEach(x => AddControlUsedEntities(usedEntities, control.Attribute(x + "Id")?.Value, BestmixDomainType.Library.Name));
        }

        /// <summary>
        /// Shared by all used-entity processors. It skips the control when the id is null, equals
        /// "-1" or is not an integer, or when the type name is missing. For example "12" with the
        /// Parameter type adds id 12, while "-1" adds nothing and "0" is still added.
        /// </summary>
        private void AddControlUsedEntities(NorrorelObservableCollection<UsedEntity> usedEntities, string referenceObjectId, string referenceObjectType)
        {
            if (referenceObjectId != null && referenceObjectId != "-1" && referenceObjectType != null && int.TryParse(referenceObjectId, out int id))
            {
                // The type name is passed through NorrorelDomainType so the stored name is the
                // domain type's own Name.
                AddUsedEntities(id, NorrorelDomainType.GetByName(referenceObjectType).Name, usedEntities);
            }
        }

        /// <summary>
        /// Treats a null stored ExportXMLLayout as empty. It then compares only the number of
        /// entries and whether each stored DomainKey appears among the freshly computed keys. Entry
        /// fields that are not part of DomainKey are not compared here.
        /// </summary>
        public bool IsExportXmlInSyncWithLabelDefinition(LabelDefinition labelDefinition)
        {
            var exportXmlValues = labelDefinition.ExportXMLLayout ?? new ExportXMLLayoutCollection();
            var currentExportXmlValues = GetExportXmlLayoutValues(labelDefinition);
            if (exportXmlValues.Count != currentExportXmlValues.Count)
            {
                return false;
            }

            foreach (var element in exportXmlValues)
            {
                if (!currentExportXmlValues.ContainsKey(element.DomainKey))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads Layout.Xml rather than ReportLayoutXml. The dictionary is keyed by DomainKey, so
        /// the first control producing a given key wins and later duplicates are ignored.
        /// </summary>
        public Dictionary<string, ExportXMLLayoutValue> GetExportXmlLayoutValues(LabelDefinition labelDefinition)
        {
            string reportLayoutXml = labelDefinition.Layout.Xml;
            var exportXmlLayoutValues = new Dictionary<string, ExportXMLLayoutValue>();
            if (reportLayoutXml != null)
            {
                XDocument xmlDocument = XDocument.Parse(reportLayoutXml.RemoveUTF8Header());
                var bands = xmlDocument.Root?.Elements("Bands").FirstOrDefault()?.Elements() ?? new List<XElement>();
                foreach (XElement element in bands)
                {
                    ProcessBandForExportXml(element, exportXmlLayoutValues, labelDefinition.ProductId, labelDefinition.PrintSettings);
                }
            }
            return exportXmlLayoutValues;
        }

        /// <summary>
        /// Same tree walk as ProcessBandForUsedEntities: XRPanel recursion, then nested Bands and
        /// SubBands. Each non-panel control is offered to six processors in a fixed order. One
        /// control can add several entries, for example a layout component id and a library id.
        /// </summary>
        private void ProcessBandForExportXml(XElement band, Dictionary<string, ExportXMLLayoutValue> exportXmlLayoutValues, int? productId, LabelPrintSettings printSettings)
        {
            var controls = band.Elements("Controls").FirstOrDefault()?.Elements() ?? new List<XElement>();
            foreach (XElement control in controls)
            {
                if (control.CompareControlType("XRPanel"))
                {
                    ProcessBandForExportXml(control, exportXmlLayoutValues, productId, printSettings);
                    continue;
                }

                ProcessLayoutComponentForExportXml(control, exportXmlLayoutValues, printSettings);
                ProcessPictogramForExportXml(control, exportXmlLayoutValues);
                ProcessLibraryControlsForExportXml(control, exportXmlLayoutValues);
                ProcessParameterControlForExportXml(control, exportXmlLayoutValues, productId);
                ProcessTableParameterControlForExportXml(control, exportXmlLayoutValues, productId);
                ProcessEntityDataMemberForExportXml(control, exportXmlLayoutValues, productId);
            }
            var nestedbands = band.Elements("Bands").FirstOrDefault()?.Elements() ?? new List<XElement>();
            foreach (XElement element in nestedbands)
            {
                ProcessBandForExportXml(element, exportXmlLayoutValues, productId, printSettings);
            }
            var subbands = band.Elements("SubBands").FirstOrDefault()?.Elements() ?? new List<XElement>();
            foreach (XElement element in subbands)
            {
                ProcessBandForExportXml(element, exportXmlLayoutValues, productId, printSettings);
            }
        }

        private void ProcessLayoutComponentForExportXml(XElement control, Dictionary<string, ExportXMLLayoutValue> exportXmlLayoutValues, LabelPrintSettings printSettings)
        {
            // An unparsable, missing or zero LayoutComponentId adds no entry.
            if (int.TryParse(control.Attribute("LayoutComponentId")?.Value, out int layoutId) && layoutId != 0)
            {

                // Unlike GetLabelDataArg, missing set and language ids stay null here instead of
                // becoming 0.
                var nutrientSetId = control.Attribute("NutrientSetId")?.Value.ToNullableInt();
                var nutrientSetForRiId = control.Attribute("NutrientSetForRiId")?.Value.ToNullableInt();
                var allergenSetId = control.Attribute("AllergenSetId")?.Value.ToNullableInt();
                var claimSetId = control.Attribute("ClaimSetId")?.Value.ToNullableInt();
                var labelLanguageName = control.Attribute("LabelLanguageOptionName")?.Value.ToString() ?? BestmixLabelLanguageOption.MainAndExtraLanguages.Name;
                var languageId = control.Attribute("LanguageId")?.Value.ToNullableInt();
                // Replaces the raw attribute with the language the option actually resolves to. An
                // unknown option name throws from GetLanguageIdForControl.
                languageId = GetLanguageIdForControl(labelLanguageName, languageId, printSettings);

                var exportXmlLayoutValue = new ExportXMLLayoutValue()
                {
                    Id = layoutId,
                    ItemDetail = nutrientSetId != null ? nutrientSetId.ToString() : allergenSetId != null ? allergenSetId.ToString() : claimSetId != null ? claimSetId.ToString() : null,
                    NutrientSetId = nutrientSetId,
                    NutrientSetForRiId = nutrientSetForRiId,
                    AllergenSetId = allergenSetId,
                    ClaimSetId = claimSetId,
                    LanguageId = languageId,
                    ItemTypeName = ExportDefinitionItemType.LayoutComponent.Name,
                    ExportTypeName = ExportDefinitionExportType.Individual.Name,
                    LabelLanguageOptionName = labelLanguageName
                };
                if (!exportXmlLayoutValues.ContainsKey(exportXmlLayoutValue.DomainKey))
                {
                    exportXmlLayoutValues.Add(exportXmlLayoutValue.DomainKey, exportXmlLayoutValue);
                }
            }
        }

        /// <summary>
        /// Maps a language option name to one language id. MainAndExtraLanguages gives null,
        /// meaning no single language. MainLanguage gives the print settings' Language1Id, and
        /// FixedLanguage gives the control's own id. Any other name, including one added to the
        /// option list later, throws NotImplementedException.
        /// </summary>
        private int? GetLanguageIdForControl(string labelLanguageName, int? languageId, LabelPrintSettings printSettings)
        {
            switch (labelLanguageName)
            {
                case "MainAndExtraLanguages": return null;
                case "MainLanguage": return printSettings.Language1Id;
                case "FixedLanguage": return languageId;
            }
            throw new NotImplementedException($"LabelLanguageName: {labelLanguageName} is unknown, did you forget to add it in the LabelDefinitionReferenceHelper?");
        }

        private void ProcessPictogramForExportXml(XElement control, Dictionary<string, ExportXMLLayoutValue> exportXmlLayoutValues)
        {
            // Applies to any control with an integer PictogramIndex attribute, whatever its
            // control type. Index 2 gives ItemDetail "PictogramIndex:2".
            if (int.TryParse(control.Attribute("PictogramIndex")?.Value, out int pictogramIndex))
            {
                var exportXmlLayoutValue = new ExportXMLLayoutValue()
                {
                    ItemDetail = "PictogramIndex:" + pictogramIndex,
                    Index = pictogramIndex,
                    ItemTypeName = ExportDefinitionItemType.Pictogram.Name,
                    ExportTypeName = ExportDefinitionExportType.Individual.Name,

                };
                if (!exportXmlLayoutValues.ContainsKey(exportXmlLayoutValue.DomainKey))
                {
                    exportXmlLayoutValues.Add(exportXmlLayoutValue.DomainKey, exportXmlLayoutValue);
                }
            }
        }

        private void ProcessLibraryControlsForExportXml(XElement control, Dictionary<string, ExportXMLLayoutValue> exportXmlLayoutValues)
        {
            // Library controls are exported under the Product item type, with ItemDetail like
            // "Library:7".
            if (int.TryParse(control.Attribute("LibraryId")?.Value, out int libraryId))
            {
                var exportXmlLayoutValue = new ExportXMLLayoutValue()
                {
                    ItemDetail = "Library:" + libraryId,
                    LibraryId = libraryId,
                    ItemTypeName = ExportDefinitionItemType.Product.Name,
                    ExportTypeName = ExportDefinitionExportType.Individual.Name,
                };
                if (!exportXmlLayoutValues.ContainsKey(exportXmlLayoutValue.DomainKey))
                {
                    exportXmlLayoutValues.Add(exportXmlLayoutValue.DomainKey, exportXmlLayoutValue);
                }
            }
        }

        private void ProcessParameterControlForExportXml(XElement control, Dictionary<string, ExportXMLLayoutValue> exportXmlLayoutValues, int? productId)
        {
            string controlType = control.Attribute("ControlType")?.Value;
            // Parameter property controls and barcode controls produce the same kind of entry.
            if (controlType?.StartsWith(LabelControlNameSpace + ParameterPropertyControlType) == true || controlType?.StartsWith(LabelControlNameSpace + BarcodeControlType) == true)
            {
                // ReferenceObjectId is tried first and ParameterId second. If neither yields a
                // number, parameterId stays null and the string concatenation gives ItemDetail
                // "Parameter:".
                int? parameterId = control.Attribute("ReferenceObjectId")?.Value.ToNullableInt() ?? control.Attribute("ParameterId")?.Value.ToNullableInt();
                var exportXmlLayoutValue = new ExportXMLLayoutValue()
                {
                    ItemDetail = "Parameter:" + parameterId,
                    ParameterId = parameterId,
                    ItemTypeName = ExportDefinitionItemType.Product.Name,
                    ExportTypeName = ExportDefinitionExportType.Individual.Name,
                    IsExportTypeReadonly = true
                };

                if (!exportXmlLayoutValues.ContainsKey(exportXmlLayoutValue.DomainKey))
                {
                    exportXmlLayoutValues.Add(exportXmlLayoutValue.DomainKey, exportXmlLayoutValue);
                }
            }
        }

        private void ProcessTableParameterControlForExportXml(XElement control, Dictionary<string, ExportXMLLayoutValue> exportXmlLayoutValues, int? productId)
        {
            string controlType = control.Attribute("ControlType")?.Value;
            // Table parameters get their own TableParameterId field and a "TableParameter:"
            // prefix, so their entries are kept apart from plain parameters with the same number.
            if (controlType?.StartsWith(LabelControlNameSpace + TableParameterPropertyControlType) == true)
            {
                int? tableParameterId = control.Attribute("ParameterId")?.Value.ToNullableInt();
                var exportXmlLayoutValue = new ExportXMLLayoutValue()
                {
                    ItemDetail = "TableParameter:" + tableParameterId,
                    TableParameterId = tableParameterId,
                    ItemTypeName = ExportDefinitionItemType.Product.Name,
                    ExportTypeName = ExportDefinitionExportType.Individual.Name,
                    IsExportTypeReadonly = true
                };

                if (!exportXmlLayoutValues.ContainsKey(exportXmlLayoutValue.DomainKey))
                {
                    exportXmlLayoutValues.Add(exportXmlLayoutValue.DomainKey, exportXmlLayoutValue);
                }
            }
        }

        /// <summary>
        /// Turns a control's first expression binding into an export entry named after the bound
        /// field path. The expression is split on '[', ']' and '.'. Segments equal to the Product
        /// or Label domain type names or to ProductSpecification are dropped, and the rest is
        /// joined with dots. Expressions starting with "[Product]." become Product items, and all
        /// others become Label items.
        /// </summary>
        private void ProcessEntityDataMemberForExportXml(XElement control, Dictionary<string, ExportXMLLayoutValue> exportXmlLayoutValues, int? productId)
        {
            if (control.HasElements)
            {
                // Only the first child of the first ExpressionBindings element is read. Any
                // further bindings on the same control add nothing.
                string expression = control.Elements("ExpressionBindings").FirstOrDefault()?.Elements().FirstOrDefault()?.Attribute("Expression")?.Value;
                if (expression != null)
                {
                    var splits = expression.SplitAndTrim(new char[] { '[', ']', '.' }).Where(x => x != BestmixDomainType.Product.Name && x != BestmixDomainType.Label.Name && x != ProductSpecification);
                    var result = string.Join(".", splits);
                    bool isProduct = expression.StartsWith(ProductType);
                    if (isProduct)
                    {
                        // These three product paths add no entry here.
                        if (result == "Analysis" || result == "Servings" || result == "ParameterValues")
                        {
                            return;
                        }
                    }
                    var exportXmlLayoutValue = new ExportXMLLayoutValue()
                    {
                        ItemDetail = result,
                        ItemTypeName = isProduct ? ExportDefinitionItemType.Product.Name : ExportDefinitionItemType.Label.Name,
                        ExportTypeName = ExportDefinitionExportType.Individual.Name,
                        IsExportTypeReadonly = true
                    };

                    if (!exportXmlLayoutValues.ContainsKey(exportXmlLayoutValue.DomainKey))
                    {
                        exportXmlLayoutValues.Add(exportXmlLayoutValue.DomainKey, exportXmlLayoutValue);
                    }
                }
            }
        }

        /// <summary>
        /// Static, and it changes the definition itself. For each listed control type it sets
        /// LabelLanguageOptionName to FixedLanguage when the control has a non-zero language id,
        /// otherwise to MainAndExtraLanguages. Any existing value of that attribute is overwritten.
        /// Control types not listed keep whatever attribute they had.
        /// </summary>
        public static void TraverseAndUpdateLabelDefinitionForControls(LabelDefinition labelDefinition)
        {
            string reportLayoutXml = labelDefinition.ReportLayoutXml;
            if (reportLayoutXml != null)
            {
                var doc = XDocument.Parse(reportLayoutXml.RemoveUTF8Header());
                var labelingLayoutControls = doc.Descendants().Where(x => x.Attribute("ControlType")?.Value?.StartsWith(LabelControlNameSpace) ?? false);
                foreach (var layoutControl in labelingLayoutControls)
                {
                    var controlType = layoutControl.Attribute("ControlType")?.Value;

                    // Layout components and formatted library text read their language from
                    // LanguageId.
                    if (controlType.StartsWith(LabelControlNameSpace + CompositionLayoutControlType) ||
                        controlType.StartsWith(LabelControlNameSpace + AnalysisLayoutControlType) ||
                        controlType.StartsWith(LabelControlNameSpace + ConditionalTextControlType) ||
                        controlType.StartsWith(LabelControlNameSpace + TextLayoutControlType) ||
                        controlType.StartsWith(LabelControlNameSpace + CombinationLayoutControlType) ||
                        controlType.StartsWith(LabelControlNameSpace + GhsLayoutControlType) ||
                        controlType.StartsWith(LabelControlNameSpace + CompendiumLayoutControlType) ||
                        controlType.StartsWith(LabelControlNameSpace + AllergenLayoutControlType) ||
                        controlType.StartsWith(LabelControlNameSpace + ServingLayoutControlType) ||
                        controlType.StartsWith(LabelControlNameSpace + ClaimLayoutControlType) ||
                        controlType.StartsWith(LabelControlNameSpace + ReportLibraryFormattedTextControlType))
                    {
                        if (layoutControl.Attribute("LanguageId")?.Value != null &&
                            layoutControl.Attribute("LanguageId")?.Value.ToNullableInt() != 0)
                        {
                            layoutControl.SetAttributeValue("LabelLanguageOptionName", "FixedLanguage");
                        }
                        else
                        {
                            layoutControl.SetAttributeValue("LabelLanguageOptionName", "MainAndExtraLanguages");
                        }
                    }
                    // Multiline library text follows the same LanguageId rule as the group above.
                    if (controlType.StartsWith(LabelControlNameSpace + ReportLibraryMultilineTextControlType))
                    {
                        if (layoutControl.Attribute("LanguageId")?.Value != null &&
                            layoutControl.Attribute("LanguageId")?.Value.ToNullableInt() != 0)
                        {
                            layoutControl.SetAttributeValue("LabelLanguageOptionName", "FixedLanguage");
                        }
                        else
                        {
                            layoutControl.SetAttributeValue("LabelLanguageOptionName", "MainAndExtraLanguages");
                        }
                    }

                    // Product field controls use OverrideLanguageId instead of LanguageId for the
                    // same decision.
                    if (controlType.StartsWith(LabelControlNameSpace + ProductFieldControlType))
                    {
                        if (layoutControl.Attribute("OverrideLanguageId")?.Value != null &&
                            layoutControl.Attribute("OverrideLanguageId")?.Value.ToNullableInt() != 0)
                        {
                            layoutControl.SetAttributeValue("LabelLanguageOptionName", "FixedLanguage");
                        }
                        else
                        {
                            layoutControl.SetAttributeValue("LabelLanguageOptionName", "MainAndExtraLanguages");
                        }
                    }


                }

                // The XML is written back even when no attribute changed. XDocument.ToString omits
                // the XML declaration and re-indents, so the stored text can differ from the
                // input.
                labelDefinition.ReportLayoutXml = doc.ToString();
            }
        }

    }
}
