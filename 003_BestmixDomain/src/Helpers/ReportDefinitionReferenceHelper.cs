/*
 * Walks a report layout XML and collects each distinct pair of entity id and domain type name that
 * its controls reference. GetUsedEntities parses the layout and takes each top-level band through
 * ProcessBand, which reads the band's controls and nested bands recursively, and through
 * ProcessSubBand. Every control that is not a panel goes through four extractors, each reading
 * different attributes. All of them feed AddControlUsedEntities, which drops unusable ids and
 * unknown type names. AddUsedEntities then skips pairs that are already present. The same
 * collection is passed down the whole walk and filled in place.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Helpers
{
    public class ReportDefinitionReferenceHelper
    {
        /// <summary>
        /// Duplicate check is a linear scan on both id and type name, so a pair referenced by many
        /// controls is stored once.
        /// </summary>
        void AddUsedEntities(int id, string domainTypeName, NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            if (!usedEntities.Any(x => x.Id == id && x.DomainTypeName == domainTypeName))
            {
                usedEntities.Add(new UsedEntity() { Id = id, DomainTypeName = domainTypeName });
            }
        }

        public NorrorelObservableCollection<UsedEntity> GetUsedEntities(string layout)
        {
            var usedEntities = new NorrorelObservableCollection<UsedEntity>();

            // A null layout gives an empty collection; malformed XML is not caught and throws from
            // XDocument.Parse.
            if (layout != null)
            {
                var reportSetting = XDocument.Parse(layout.RemoveUTF8Header()).Root;

                // Only the first Bands element under the root is read; a layout without one yields
                // no bands and an empty result.
                var bands = reportSetting.Elements("Bands")
                    .FirstOrDefault()?.Elements() ?? new List<XElement>();

                foreach (var band in bands)
                {
                    ProcessBand(band, usedEntities);
                    // SubBands are read only for top-level bands here; ProcessBand does not call
                    // ProcessSubBand for the nested bands it reaches.
                    ProcessSubBand(band, usedEntities);
                }
            }

            return usedEntities;
        }

        void ProcessBand(XElement band, NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            var bandControls = band.Elements("Controls").FirstOrDefault()?.Elements() ?? new List<XElement>();

            foreach (var bandControl in bandControls)
            {
                // A panel is treated as a container: it is recursed like a band so its inner
                // controls are read, and its own attributes are not checked.
                if (DomainReportHelper.CompareControlType(bandControl, "XRPanel"))
                {
                    ProcessBand(bandControl, usedEntities);
                    continue;
                }

                // Each extractor adds only when its attribute is present and parses, so one
                // control can contribute several entities or none.
                ProcessControl(bandControl, usedEntities);
                ProcessTableControl(bandControl, usedEntities);
                ProcessTableParameterControl(bandControl, usedEntities);
                ProcessChartControl(bandControl, usedEntities);
            }

            var bands = band.Elements("Bands").FirstOrDefault()?.Elements() ?? new List<XElement>();

            foreach (var childBand in bands)
            {
                ProcessBand(childBand, usedEntities);
            }
        }

        void ProcessSubBand(XElement band, NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            var subBands = band.Elements("SubBands").FirstOrDefault()?.Elements() ?? new List<XElement>();

            foreach (var subBandObjects in subBands)
            {
                ProcessBand(subBandObjects, usedEntities);
            }
        }

        void ProcessControl(XElement control, NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            AddControlUsedEntities(usedEntities, control.Attribute("ReferenceObjectId")?.Value, control.Attribute("ReferenceObjectType")?.Value);
        }

        void ProcessTableParameterControl(XElement control, NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            // ParameterId is always typed as Parameter, whatever the control's kind.
            AddControlUsedEntities(usedEntities, control.Attribute("ParameterId")?.Value, BestmixDomainType.Parameter.Name);
        }

        void ProcessChartControl(XElement control, NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            // Nutrient and library ids are read independently; either can be added without the
            // other.
            AddControlUsedEntities(usedEntities, control.Attribute("NutrientId")?.Value, BestmixDomainType.Nutrient.Name);
            AddControlUsedEntities(usedEntities, control.Attribute("LibraryId")?.Value, BestmixDomainType.Library.Name);
        }

        void ProcessTableControl(XElement control, NorrorelObservableCollection<UsedEntity> usedEntities)
        {
            // Only these two control types, matched by full assembly-qualified type name, carry
            // caption references.
            if (
                !DomainReportHelper.CompareControlType(control, "Bestmix.Frontend.Views.ReportControls.ReportTableControl, Bestmix.Frontend.Views, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null")
                &&
                !DomainReportHelper.CompareControlType(control, "Bestmix.Frontend.Views.ReportControls.ReportRationInterpolationControl, Bestmix.Frontend.Views, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null")
                )
            {
                return;
            }

            // For each caption property name P, the attribute "PId" is read and its id is always
            // stored as a Library reference.
            DomainReportHelper.GetReportTableCaptionProperties()
                .ForEach(x => { AddControlUsedEntities(usedEntities, control.Attribute(x + "Id")?.Value, BestmixDomainType.Library.Name); });
        }

        void AddControlUsedEntities(NorrorelObservableCollection<UsedEntity> usedEntities, string referenceObjectId, string referenceObjectType)
        {
            // "-1" is rejected explicitly, as are missing or non-integer ids, so "12" passes as 12
            // while "abc" or "" is dropped.
            if (
                referenceObjectId == null || referenceObjectId == "-1"
                ||
                referenceObjectType == null
                ||
                !int.TryParse(referenceObjectId, out int controlReferenceObjectId)
            )
            {
                return;
            }

            // The stored name comes from the resolved domain type, not the raw attribute; a name
            // that GetByName cannot resolve (null) is ignored.
            var referenceObjectDomainType = Norrorel.Framework.NorrorelEnums.NorrorelDomainType.GetByName(referenceObjectType);

            if (referenceObjectDomainType != null)
            {
                AddUsedEntities(controlReferenceObjectId, referenceObjectDomainType.Name, usedEntities);
            }
        }
    }
}
