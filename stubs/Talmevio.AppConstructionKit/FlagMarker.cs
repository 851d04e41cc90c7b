// Stand-in for the maker's app framework Talmevio.AppConstructionKit: the flag that shows a
// reference marker on a canvas over a sensor view, written from the calls the program makes.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Talmevio.AppConstructionKit.AppControls
{
    /// <summary>
    /// A small flag on a canvas whose pin tip stands on a place given relative to the canvas size
    /// (0 to 1 in both directions).
    /// </summary>
    public class FlagMarker : UserControl
    {
        #region Fields
        private const double FlagWidth = 30.0;
        private const double FlagHeight = 40.0;

        private readonly Canvas m_Canvas;
        private readonly string m_strLabel;
        private double? m_dRotationAngle = null;
        private bool m_bIsSetFlagMode = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates the flag of a reference marker for the given canvas; it still has to be added
        /// to the canvas' children.
        /// </summary>
        public FlagMarker(Canvas canvas, ReferenceMarkerItem refMarker)
        {
            m_Canvas = canvas;
            m_strLabel = refMarker.Label;
            Id = refMarker.Id;
            BuildFlag();
        }

        /// <summary>
        /// Creates a copy of a flag (same marker, canvas and place) that is not on a canvas.
        /// </summary>
        public FlagMarker(FlagMarker source)
        {
            m_Canvas = source.m_Canvas;
            m_strLabel = source.m_strLabel;
            Id = source.Id;
            Location = source.Location;
            BuildFlag();
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when the flag is clicked while the page is in set-flag mode.
        /// </summary>
        public event MouseButtonEventHandler OnClickFlagmarker;
        #endregion

        #region Properties
        /// <summary>
        /// Id of the reference marker.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Place of the pin tip relative to the canvas size.
        /// </summary>
        public Point Location { get; set; }

        /// <summary>
        /// Horizontal distance from the flag's left edge to its pin tip.
        /// </summary>
        public double PinTipXOffset
        {
            get { return 2.0; }
        }

        /// <summary>
        /// Vertical distance from the flag's top edge to its pin tip.
        /// </summary>
        public double PinTipYOffset
        {
            get { return FlagHeight; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The element name of the flag of the marker with the given id.
        /// </summary>
        public static string GetFlagMarkerNameFromGuid(Guid markerId)
        {
            return "FlagMarker_" + markerId.ToString("N");
        }

        /// <summary>
        /// In set-flag mode the flag reacts to clicks (the page removes it); otherwise clicks pass
        /// through it.
        /// </summary>
        public void SetMode(bool bIsSetFlagMode)
        {
            m_bIsSetFlagMode = bIsSetFlagMode;
            IsHitTestVisible = bIsSetFlagMode;
            Cursor = bIsSetFlagMode ? Cursors.Hand : null;
        }

        /// <summary>
        /// Puts the pin tip on Location of the canvas.
        /// </summary>
        public void UpdateCanvasPosition()
        {
            m_dRotationAngle = null;
            SetCanvasPosition(Location);
        }

        /// <summary>
        /// Puts the pin tip on Location turned by the given angle (degrees) around the canvas
        /// centre, for views that show the sensor turned.
        /// </summary>
        public void UpdateRotatedCanvasPosition(double rotationAngle)
        {
            m_dRotationAngle = rotationAngle;
            double dRad = rotationAngle * Math.PI / 180.0;
            double dx = Location.X - 0.5;
            double dy = Location.Y - 0.5;
            Point rotated = new Point(0.5 + dx * Math.Cos(dRad) - dy * Math.Sin(dRad),
                                      0.5 + dx * Math.Sin(dRad) + dy * Math.Cos(dRad));
            SetCanvasPosition(rotated);
        }

        /// <summary>
        /// Takes the flag off its canvas.
        /// </summary>
        public void RemoveFromCanvas()
        {
            if (m_Canvas != null)
            {
                m_Canvas.SizeChanged -= Canvas_SizeChanged;
                m_Canvas.Children.Remove(this);
            }
        }
        #endregion

        #region Helpers
        private void BuildFlag()
        {
            Name = GetFlagMarkerNameFromGuid(Id);
            Width = FlagWidth;
            Height = FlagHeight;
            IsHitTestVisible = false;

            Grid grid = new Grid();
            grid.Children.Add(new Line { X1 = PinTipXOffset, Y1 = 0, X2 = PinTipXOffset, Y2 = FlagHeight, Stroke = Brushes.Black, StrokeThickness = 2 });
            grid.Children.Add(new Polygon
            {
                Points = new PointCollection { new Point(PinTipXOffset, 0), new Point(FlagWidth, 8), new Point(PinTipXOffset, 16) },
                Fill = Brushes.OrangeRed
            });
            grid.Children.Add(new TextBlock { Text = m_strLabel, FontSize = 9, Margin = new Thickness(PinTipXOffset + 2, 17, 0, 0), Foreground = Brushes.Black });
            Content = grid;

            MouseLeftButtonUp += FlagMarker_MouseLeftButtonUp;
            if (m_Canvas != null)
            {
                m_Canvas.SizeChanged += Canvas_SizeChanged;
            }
        }

        private void SetCanvasPosition(Point relativePosition)
        {
            if (m_Canvas == null)
            {
                return;
            }

            Canvas.SetLeft(this, relativePosition.X * m_Canvas.ActualWidth - PinTipXOffset);
            Canvas.SetTop(this, relativePosition.Y * m_Canvas.ActualHeight - PinTipYOffset);
        }

        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_dRotationAngle.HasValue)
            {
                UpdateRotatedCanvasPosition(m_dRotationAngle.Value);
            }
            else
            {
                UpdateCanvasPosition();
            }
        }

        private void FlagMarker_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_bIsSetFlagMode)
            {
                OnClickFlagmarker?.Invoke(this, e);
                e.Handled = true;
            }
        }
        #endregion
    }
}
