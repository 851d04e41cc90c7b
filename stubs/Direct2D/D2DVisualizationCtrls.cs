// Plain stand-in for the Direct2D renderer's pressure visualisation controls: they keep the images,
// values, centre-of-pressure points and settings the pages give them and draw nothing into their
// host element.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

namespace Direct2D.Controls.PressureVisualization
{
    /// <summary>
    /// What the sensor visualisation and the centre-of-pressure visualisation share.
    /// </summary>
    public abstract class D2DVisualizationCtrlBase : IDisposable
    {
        #region Constructor

        /// <summary>
        /// Creates a visualisation on the given host element.
        /// </summary>
        protected D2DVisualizationCtrlBase(Direct2DControl hostControl)
        {
            HostControl = hostControl;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The element the visualisation renders into.
        /// </summary>
        protected Direct2DControl HostControl { get; }

        /// <summary>
        /// Whether the centre-of-pressure points are shown.
        /// </summary>
        public bool ShowMasspoints { get; set; }

        /// <summary>
        /// Whether rendering was started and the visualisation is not disposed.
        /// </summary>
        public bool IsRendering { get; private set; }

        /// <summary>
        /// Whether the visualisation was disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Starts rendering into the host element.
        /// </summary>
        public void StartRender()
        {
            IsRendering = !IsDisposed;
        }

        /// <summary>
        /// Asks for the visualisation to be drawn again with its current content.
        /// </summary>
        public virtual void UpdateContent()
        {
            if (IsRendering)
            {
                HostControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// Clears the visualisation to the given colour; nothing is drawn.
        /// </summary>
        public virtual void ResetVisualization(Color clearColor)
        {
        }

        /// <summary>
        /// Stops rendering and releases the visualisation.
        /// </summary>
        public void Dispose()
        {
            IsRendering = false;
            IsDisposed = true;
        }

        #endregion
    }

    /// <summary>
    /// Pressure image of one sensor with its centre-of-pressure points.
    /// </summary>
    public class D2DVisualizationCtrlSensor : D2DVisualizationCtrlBase
    {
        #region Constructor

        /// <summary>
        /// Creates the visualisation on the given host element.
        /// </summary>
        public D2DVisualizationCtrlSensor(Direct2DControl hostControl)
            : base(hostControl)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Centre-of-pressure points shown as a trace.
        /// </summary>
        public List<Point2F> MasspointHistory { get; set; } = new List<Point2F>();

        /// <summary>
        /// Radius of a centre-of-pressure point.
        /// </summary>
        public float MasspointRadius { get; set; }

        /// <summary>
        /// Whether the trace shows the progress over time.
        /// </summary>
        public bool VisualizeHistoricProgress { get; set; }

        /// <summary>
        /// Rotation of the image in degrees.
        /// </summary>
        public float RotationAngle { get; set; }

        /// <summary>
        /// Width in pixels of <see cref="RenderBitmapSource"/>.
        /// </summary>
        public int RenderWidth { get; set; }

        /// <summary>
        /// Height in pixels of <see cref="RenderBitmapSource"/>.
        /// </summary>
        public int RenderHeight { get; set; }

        /// <summary>
        /// Pixels of the pressure image to show.
        /// </summary>
        public byte[] RenderBitmapSource { get; set; }

        /// <summary>
        /// Pixels of the pressure image last given to the control.
        /// </summary>
        public byte[] LastRenderedBitmap { get { return RenderBitmapSource; } }

        /// <summary>
        /// Number of renders since it was last set to zero.
        /// </summary>
        public int RenderCounter { get; set; }

        /// <summary>
        /// Rate of <see cref="Render"/> calls.
        /// </summary>
        public Helpers.CalculateFPS RenderRate { get; } = new Helpers.CalculateFPS();

        /// <summary>
        /// Rate of <see cref="UpdateContent"/> calls while rendering.
        /// </summary>
        public Helpers.CalculateFPS RedrawRate { get; } = new Helpers.CalculateFPS();

        #endregion

        #region Methods

        /// <summary>
        /// Takes new sensor values to show; <paramref name="preRenderingHook"/>, if given, is called with
        /// them first. Returns false while the control is not rendering.
        /// </summary>
        public bool Render(float[] sensorValues, Action<float[]> preRenderingHook)
        {
            if (!IsRendering)
            {
                return false;
            }

            preRenderingHook?.Invoke(sensorValues);
            RenderCounter++;
            RenderRate.Calculate();
            return true;
        }

        /// <summary>
        /// Takes the image to show instead of the pressure image; nothing is drawn.
        /// </summary>
        public void ShowImage(BitmapSource image)
        {
        }

        /// <summary>
        /// Asks for the visualisation to be drawn again with its current content.
        /// </summary>
        public override void UpdateContent()
        {
            if (IsRendering)
            {
                RedrawRate.Calculate();
            }
            base.UpdateContent();
        }

        /// <summary>
        /// Clears the image and the trace to the given colour.
        /// </summary>
        public override void ResetVisualization(Color clearColor)
        {
            base.ResetVisualization(clearColor);
            RenderBitmapSource = null;
            MasspointHistory.Clear();
        }

        #endregion
    }

    /// <summary>
    /// Common centre of pressure of two sensors: a sensor visualisation whose trace holds the common
    /// centre of pressure of both.
    /// </summary>
    public class D2DVisualizationCtrlCop2Sensors : D2DVisualizationCtrlSensor
    {
        #region Constructor

        /// <summary>
        /// Creates the visualisation on the given host element for the two given sensor
        /// visualisations, interpolated to <paramref name="interpolationWidth"/> pixels.
        /// </summary>
        public D2DVisualizationCtrlCop2Sensors(Direct2DControl hostControl, D2DVisualizationCtrlSensor firstSensor, D2DVisualizationCtrlSensor secondSensor, int interpolationWidth)
            : base(hostControl)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Space in pixels between the left and the right sensor.
        /// </summary>
        public double LeftToRightOffset { get; set; }

        /// <summary>
        /// Whether the coordinate system is shown.
        /// </summary>
        public bool ShowCoordinateSystem { get; set; }

        /// <summary>
        /// Size of the host element.
        /// </summary>
        public Size CanvasSize { get { return new Size(HostControl.ActualWidth, HostControl.ActualHeight); } }

        #endregion
    }
}
