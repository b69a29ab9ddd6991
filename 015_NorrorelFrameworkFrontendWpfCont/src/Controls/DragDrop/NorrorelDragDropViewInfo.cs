/*
 * Extends the DevExpress drag-drop view info with the values a drag preview template binds to: a
 * header text token, an icon, a header brush, whether the drop-target row text shows, and the
 * snapshots of the dragged rows. When the inherited DropTargetType dependency property changes,
 * the dependency-property OnPropertyChanged override switches the header token, icon, brush and
 * row visibility together between a "cannot drop" state and an "insert" state. Each wrapper setter
 * skips equal values and otherwise both writes the dependency property and raises
 * INotifyPropertyChanged.PropertyChanged. Bindings can therefore observe these values either way.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Utils;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.DragDrop
{
    public class NorrorelDragDropViewInfo : DragDropViewInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the list of row snapshot objects shown under the header. It defaults to null, and
        /// the template then shows no snapshots.
        /// </summary>
        public static readonly DependencyProperty DraggingRowsProperty = DependencyPropertyManager.Register("DraggingRows", typeof(IList), typeof(NorrorelDragDropViewInfo), new UIPropertyMetadata(null));
        /// <summary>
        /// This is a plain field, not a dependency property, so only the PropertyChanged event
        /// reports changes to it.
        /// </summary>
        private bool onlyAllowDropIntoNode;

        /// <summary>
        /// The defaults of this and the next three properties match the "allow drop" branch below.
        /// The preview therefore starts in the insert style until DropTargetType first changes.
        /// </summary>
        public static readonly DependencyProperty DropTargetRowVisibilityProperty = DependencyProperty.Register(nameof(DropTargetRowVisibility), typeof(Visibility), typeof(NorrorelDragDropViewInfo), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty HeaderTokenProperty = DependencyProperty.Register(nameof(HeaderToken), typeof(NorrorelTranslateToken), typeof(NorrorelDragDropViewInfo), new PropertyMetadata(NorrorelTranslateToken.GridControl_DragDropInsert));

        public static readonly DependencyProperty NorrorelImageProperty = DependencyProperty.Register(nameof(NorrorelImage), typeof(NorrorelImage), typeof(NorrorelDragDropViewInfo), new PropertyMetadata(NorrorelImage.Ok));

        /// <summary>
        /// This default brush is created once, when the property is registered, and every instance
        /// shares it until a value is set.
        /// </summary>
        public static readonly DependencyProperty HeaderColorBrushProperty = DependencyProperty.Register(nameof(HeaderColorBrush), typeof(SolidColorBrush), typeof(NorrorelDragDropViewInfo), new PropertyMetadata(NorrorelColor.Grid_DragDropHeaderAllowDrop.ToSolidColorBrush()));

        public event PropertyChangedEventHandler? PropertyChanged;

        public bool OnlyAllowDropIntoNode
        {
            get => onlyAllowDropIntoNode;
            set
            {
                if (onlyAllowDropIntoNode == value) return;
                onlyAllowDropIntoNode = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OnlyAllowDropIntoNode)));
            }
        }

        public Visibility DropTargetRowVisibility
        {
            get => (Visibility)GetValue(DropTargetRowVisibilityProperty);
            set
            {
                // An unchanged value returns early, so neither SetValue nor the notification runs
                // and repeated assignments from the DropTargetType handler stay quiet.
                if (DropTargetRowVisibility == value) return;
                SetValue(DropTargetRowVisibilityProperty, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DropTargetRowVisibility)));
            }
        }

        public NorrorelTranslateToken HeaderToken
        {
            get => (NorrorelTranslateToken)GetValue(HeaderTokenProperty);
            set
            {
                if (Equals(HeaderToken, value)) return;
                SetValue(HeaderTokenProperty, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HeaderToken)));
            }
        }

        public NorrorelImage NorrorelImage
        {
            get => (NorrorelImage)GetValue(NorrorelImageProperty);
            set
            {
                if (Equals(NorrorelImage, value)) return;
                SetValue(NorrorelImageProperty, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NorrorelImage)));
            }
        }

        public SolidColorBrush HeaderColorBrush
        {
            get => (SolidColorBrush)GetValue(HeaderColorBrushProperty);
            set
            {
                if (Equals(HeaderColorBrush, value)) return;
                SetValue(HeaderColorBrushProperty, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HeaderColorBrush)));
            }
        }

        public IList DraggingRows
        {
            get => (IList)GetValue(DraggingRowsProperty);
            set
            {
                if (Equals(DraggingRows, value)) return;
                SetValue(DraggingRowsProperty, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DraggingRows)));
            }
        }
        /// <summary>
        /// This overrides the dependency-property change hook, not the INotifyPropertyChanged
        /// overload further down. It calls the base first, then reacts only to DropTargetType.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (Equals(e.Property, DropTargetTypeProperty))
            {
                // The token is set before the branch, through a helper that makes the same None
                // test.
                HeaderToken = GetHeaderTokenForDropTargetType();

                // Over a spot where no drop is possible, DropTargetType is None: the row text
                // collapses, the icon becomes Cancel and the brush becomes the cannot-drop color.
                // Every other target type gets Visible, Ok and the allow-drop brush.
                if (DropTargetType == DropTargetType.None)
                {
                    DropTargetRowVisibility = Visibility.Collapsed;
                    NorrorelImage = NorrorelImage.Cancel;
                    HeaderColorBrush = NorrorelColor.Grid_DragDropHeaderCannotDrop.ToSolidColorBrush();
                }
                else
                {
                    DropTargetRowVisibility = Visibility.Visible;
                    NorrorelImage = NorrorelImage.Ok;
                    HeaderColorBrush = NorrorelColor.Grid_DragDropHeaderAllowDrop.ToSolidColorBrush();
                }
            }
        }

        /// <summary>
        /// There are only two outcomes: the cannot-drop token for None, and the insert token for
        /// every other target type.
        /// </summary>
        private NorrorelTranslateToken GetHeaderTokenForDropTargetType()
        {
            return DropTargetType == DropTargetType.None ? NorrorelTranslateToken.GridControl_DragDropCannotDrop : NorrorelTranslateToken.GridControl_DragDropInsert;
        }

        /// <summary>
        /// Raises PropertyChanged. It is called by each wrapper setter after its value actually
        /// changed.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
