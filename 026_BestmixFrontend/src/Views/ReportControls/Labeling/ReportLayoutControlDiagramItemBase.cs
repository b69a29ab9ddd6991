/*
 * Holds what all layout-control diagram items share. This covers the builder and application
 * services kept for their smart tags, an icon built once from the image each subclass passes in,
 * and a fixed default size.
 */
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Frontend.Reporting.Common;
using System.Windows;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Bestmix.Frontend.Views.ReportControls.Labeling
{
    public abstract class ReportLayoutControlDiagramItemBase : NorrorelDiagramItemBase
    {
        protected readonly IBuilderServices _builderServices;

        protected readonly IApplicationServices _appServices;

        private ImageSource _icon;

        /// <summary>
        /// The image is turned into a 16 px icon here, so subclasses only choose which image to
        /// use.
        /// </summary>
        public ReportLayoutControlDiagramItemBase(IBuilderServices builderServices, IApplicationServices appServices, NorrorelImage image)
        {
            _builderServices = builderServices;
            _appServices = appServices;
            Icon = image.ToImageSource(Norrorel.Framework.Enums.NorrorelImageSize.Px_16);
        }

        public ImageSource Icon
        {
            get { return _icon; }
            // Change notification is raised only when the new icon differs from the old one.
            set { if (object.Equals(_icon, value)) return; _icon = value; RaisePropertyChanged(nameof(Icon)); }
        }


        public static Size GetDefaultSize(DevExpress.Xpf.Reports.UserDesigner.XRDiagram.XRDiagramControl ctrl) => new Size(300, 23);

    }

}
