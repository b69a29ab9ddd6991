/*
 * Presents one swing material deviation as an editable row: material details are read live from
 * the deviation's list object through capability interfaces, while the type name and bounds are
 * copied once at construction into settable properties that are not written back.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Management {
    public class AnimalTypeSwingMaterialRow : INotifyPropertyChanged {
        private readonly SwingMaterialDeviation _materialDeviation;

        public AnimalTypeSwingMaterialRow(SwingMaterialDeviation materialDeviation) {
            _materialDeviation = materialDeviation;
            // Copied rather than forwarded, so later edits to the row leave the underlying
            // deviation unchanged.
            SwingDeviationTypeName = _materialDeviation.SwingDeviation.SwingDeviationTypeName;
            VisualLower = materialDeviation.SwingDeviation.Lower;
            VisualUpper = materialDeviation.SwingDeviation.Upper;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore]
        public IListObject ListObject => _materialDeviation.ListObject;

        public NorrorelTypedId MaterialTypedId => _materialDeviation.MaterialTypedId;

        public NorrorelImage? Image {
            // The direct cast throws when the list object lacks an image; a null list object
            // yields null.
            get => ((IHasImage)ListObject)?.Image;
        }

        public string MaterialCode {
            // Unlike Customer or Site, code and description assume the list object implements the
            // interface and is not null.
            get => (ListObject as IHasCode).Code;
        }

        public string MaterialDescription {
            get => (ListObject as IHasDescription).DescriptionText;
        }

        public string Customer {
            get => (ListObject as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
        }

        public string Site {
            get => (ListObject as IHasSite)?.Site?.DescriptionOrNoDescription;
        }

        public int? Version {
            get => (ListObject as IHasVersion)?.Version;
        }

        public double? VisualLower { get; set; }
        public double? VisualUpper { get; set; }

        public string SwingDeviationTypeName { get; set; } 

        public BestmixSwingDeviationType SwingDeviationType {
            // Resolved by name on every read; setting null stores a null name.
            get => BestmixSwingDeviationType.GetByName(SwingDeviationTypeName);
            set => SwingDeviationTypeName = value?.Name;
        }
    }
}
