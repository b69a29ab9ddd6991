/*
 * Report data source for label printing. It holds the product, deviating and label definition
 * data. When built with a label definition working copy, it takes print settings and declaration
 * from that copy before its own locally set values. SetProductData must run before
 * GetLayoutComponent, GetManualHtml or ToString, which dereference ProductData with the
 * null-forgiving operator. A layout component that cannot be found either fails Ensure in internal
 * scope or adds a message to ProductData.MissingLayoutComponents, and the lookup returns null.
 * ToString turns the current data into raw label JSON.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Labeling.RawData;

#nullable enable

namespace Bestmix.Domain.Dtos.Labeling
{
    public class LabelDataSource : NorrorelReportDataSource
    {
        public readonly LabelDefinition? WorkingCopyLabelDefinition;
        public LabelProductData? ProductData;
        public LabelDeviatingData? DeviatingData;
        public LabelDefinitionData? LabelDefinitionData;
        private LabelPrintSettings? _printSettings;
        private LabelDeclaration _declarationIds;

        public override bool UsedInLabeling => true;
        /// <summary>
        /// With no print settings, or no Language1Id in them, the language id falls back to 1.
        /// </summary>
        public override int LanguageId => PrintSettings?.Language1Id ?? 1;
        public LabelPrintSettings? PrintSettings
        {
            // A working copy takes precedence. The setter writes only the local field, so while a
            // working copy with print settings exists, assigning here does not change what the
            // getter returns.
            get => WorkingCopyLabelDefinition?.PrintSettings ?? _printSettings;
            set => _printSettings = value;
        }
        public LabelDeclaration DeclarationIds
        {
            // Uses the same precedence as PrintSettings: the working copy's declaration wins over
            // the locally set one.
            get => WorkingCopyLabelDefinition?.DeclarationIds ?? _declarationIds;
            set => _declarationIds = value;
        }
        /// <summary>
        /// A static list passed to the base constructor; every instance shares this same list
        /// object.
        /// </summary>
        public static List<Tuple<string, string>> PropertiesToReplace = new List<Tuple<string, string>>
        {
            Tuple.Create("Product group","Animal type"), 
            Tuple.Create("Product specification definition","Label definition")
        };

        public LabelDataSource(
            IListObjectRetriever listObjectRetriever,
            LabelDefinition workingCopyLabelDefinition,
            Dictionary<string, IApplicationSetting> applicationSettingsByKey,
            PermissionSet? permissions)
            : base(BestmixDomainType.LabelDefinition.Name, listObjectRetriever, applicationSettingsByKey, permissions, PropertiesToReplace)
        {
            // The name is translated once, at construction, through the token's translated value.
            Name = BestmixToken.UiLabel_LabelDataSource.TokenTranslatedValue;
            WorkingCopyLabelDefinition = workingCopyLabelDefinition;
            
            // A null definition is accepted. A non-null one must report HasWorkingCopy, otherwise
            // Ensure.That is called with a false condition.
            if(workingCopyLabelDefinition != null)
            {
                Ensure.That(workingCopyLabelDefinition.HasWorkingCopy, 
                    "Only pass LabelDefinition to the LabelDataSource when it has a working copy");
            }
        }

        public Bestmix.Domain.DomainObjects.LayoutComponent? GetLayoutComponent(int layoutComponentId)
        {
            var layoutComponent =
                ProductData!.LayoutComponents.GetValueForKey(layoutComponentId);

            if (layoutComponent == null)
            {
                // In internal scope Ensure.That is given a false condition. Elsewhere the miss is
                // recorded on ProductData and null is returned.
                if (NorrorelApplication.CurrentApplication.IsInternalScope)
                {
                    Ensure.That(layoutComponent != null,
                        $"The layout component id:{layoutComponentId} was not found in the LabelDataSource's ProductData!");
                }
                else
                {
                    ProductData.MissingLayoutComponents.Add(
                        $"The layout component id:{layoutComponentId} was not found in the LabelDataSource's ProductData!");
                }
            }

            return layoutComponent;
        }


        public string? GetManualHtml(ManualCompositionComponentsKey key)
        {
            // When the manual dictionary is null or empty, the method returns null without
            // attempting a lookup.
            if (ProductData!.LayoutComponentDataCache.ManualCompositionComponentsDictionary.IsNullOrEmpty())
            {
                return null;
            }

            // TryGetValue leaves manualHtml null when nothing matches. Matching relies on the key
            // type's equality and hash code.
            ProductData.LayoutComponentDataCache.ManualCompositionComponentsDictionary.TryGetValue(key, out string? manualHtml);

            return manualHtml;
        }

        public T? GetLayoutComponentData<T>(int layoutComponentId, LabelPrintSettings printSettings,
            int? nutrientSetId = null, int? allergenSetId = null, int? claimSetId = null, int? nutrientSetForRiId = null) where T : class
        {
            // Unlike GetLayoutComponent, a missing ProductData here yields null instead of being
            // dereferenced.
            if (ProductData == null)
            {
                return null;
            }

            // The cache is keyed by component id, a type name derived from T, the languages in the
            // given print settings, and the optional set ids. The "as T" cast returns null for an
            // entry of a different type, which is then handled like a missing entry.
            var result = ProductData!
                .LayoutComponentDataCache
                .GetLabelDataFromCache(layoutComponentId, BestmixLayoutComponentType.GetByComponentDataType(typeof(T)).Name,
                printSettings.GetLanguageIds(),
                nutrientSetId, allergenSetId, claimSetId, nutrientSetForRiId) as T;

            if (result == null)
            {
                if(NorrorelApplication.CurrentApplication.IsInternalScope)
                {
                    Ensure.That(result != null,
                   $"The layout component {typeof(T).FullName} id:{layoutComponentId} was not found in the LabelDataSource cache!");
                }
                else
                {
                    ProductData.MissingLayoutComponents.Add(
                        $"The layout component {typeof(T).FullName} id:{layoutComponentId} was not found in the LabelDataSource cache!");
                }
            }

            return result;
        }

        public void SetProductData(LabelProductAndDeviatingData data, bool isProductSpecification)
        {
            ProductData = data.ProductData;
            DeviatingData = data.DeviatingData;

            // Product data is registered under "Product", and deviating data under
            // "ProductSpecification" or "Label" depending on the flag.
            Add("Product", data.ProductData);
            Add(isProductSpecification ? "ProductSpecification" : "Label", data.DeviatingData);
        }
        public override string ToString()
        {
            // Wraps the current product and deviating data, maps them to raw label data, and
            // returns that data as JSON.
            var data = new LabelProductAndDeviatingData(ProductData!, DeviatingData!);
            var rawData = RawLabelData.MapFromLabelData(data);
            return rawData.ToJson();

        }
    }
}
