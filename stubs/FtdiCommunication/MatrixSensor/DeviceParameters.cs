// Stand-in for the device library FtdiCommunication: the device parameter data types (master,
// client and sensor parameters, render parameters) that the product's DeviceParameter_* and
// RenderParameter_* classes derive from. They only hold data; no device is involved.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace FtdiCommunication.MatrixSensor.Pressure
{
    /// <summary>
    /// Parameters of the USB master of a device set.
    /// </summary>
    public class MasterParameterBase
    {
        /// <summary>Creates master parameters.</summary>
        public MasterParameterBase()
        {
        }

        /// <summary>Copies master parameters.</summary>
        public MasterParameterBase(MasterParameterBase other)
        {
        }
    }

    /// <summary>
    /// Parameters of a wireless client of a device set.
    /// </summary>
    public class ClientParameterBase
    {
        /// <summary>Creates client parameters.</summary>
        public ClientParameterBase()
        {
        }

        /// <summary>Copies client parameters.</summary>
        public ClientParameterBase(ClientParameterBase other)
        {
        }
    }

    /// <summary>
    /// Parameters of a sensor: its icons and icon label and its render parameters.
    /// </summary>
    public class SensorParameterBase
    {
        /// <summary>Creates sensor parameters.</summary>
        public SensorParameterBase()
        {
        }

        /// <summary>Copies sensor parameters; the render parameters are cloned, the icons shared.</summary>
        public SensorParameterBase(SensorParameterBase other)
        {
            Icon = other.Icon;
            IconUnknown = other.IconUnknown;
            IconCompatible = other.IconCompatible;
            IconLabelText = other.IconLabelText;
            IconLabelFontSize = other.IconLabelFontSize;
            IconLabelOffsetX = other.IconLabelOffsetX;
            IconLabelOffsetY = other.IconLabelOffsetY;
            RenderParameter = other.RenderParameter == null ? null : (MatrixSensorRenderParametersBase)other.RenderParameter.Clone();
            GenericRenderParameter = other.GenericRenderParameter == null ? null : new GenericMatrixSensorRenderParametersBase(other.GenericRenderParameter);
        }

        /// <summary>Icon of the sensor.</summary>
        public ImageSource Icon { get; set; }

        /// <summary>Icon of an unknown sensor.</summary>
        public ImageSource IconUnknown { get; set; }

        /// <summary>Icon of a found, compatible sensor.</summary>
        public ImageSource IconCompatible { get; set; }

        /// <summary>Label drawn on the icon.</summary>
        public string IconLabelText { get; set; } = "";

        /// <summary>Font size of the icon label.</summary>
        public double IconLabelFontSize { get; set; } = 10.0;

        /// <summary>Horizontal offset of the icon label.</summary>
        public double IconLabelOffsetX { get; set; }

        /// <summary>Vertical offset of the icon label.</summary>
        public double IconLabelOffsetY { get; set; }

        /// <summary>Render parameters of the sensor type.</summary>
        public MatrixSensorRenderParametersBase RenderParameter { get; set; }

        /// <summary>Render parameters read from the sensor itself, null when it has none.</summary>
        public GenericMatrixSensorRenderParametersBase GenericRenderParameter { get; set; }
    }

    /// <summary>
    /// Master, client and sensor parameters of one sensor connection.
    /// </summary>
    public abstract class MatrixSensorDeviceParametersBase : ICloneable
    {
        /// <summary>Creates parameters with empty master, client and sensor parts.</summary>
        protected MatrixSensorDeviceParametersBase()
        {
        }

        /// <summary>Master parameters.</summary>
        public MasterParameterBase Master { get; set; } = new MasterParameterBase();

        /// <summary>Client parameters.</summary>
        public ClientParameterBase Client { get; set; } = new ClientParameterBase();

        /// <summary>Sensor parameters.</summary>
        public SensorParameterBase Sensor { get; set; } = new SensorParameterBase();

        /// <summary>Copies the parameters.</summary>
        public abstract object Clone();
    }

    /// <summary>
    /// Render parameters of a sensor type. The grid values x, y (render size), n (sensor cells),
    /// m and q are taken from the tokens of the rendering data file's suffix
    /// (e.g. "_x192_y600_n215_m257_q297").
    /// </summary>
    public abstract class MatrixSensorRenderParametersBase : ICloneable
    {
        /// <summary>Render width.</summary>
        public int x;
        /// <summary>Render height.</summary>
        public int y;
        /// <summary>Number of sensor cells.</summary>
        public int n;
        /// <summary>Grid value m of the rendering data.</summary>
        public int m;
        /// <summary>Grid value q of the rendering data.</summary>
        public int q;

        /// <summary>
        /// Reads the grid values from FileSuffix.
        /// </summary>
        protected MatrixSensorRenderParametersBase()
        {
            string strSuffix = FileSuffix ?? "";
            foreach (string strToken in strSuffix.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int nValue;
                if (strToken.Length < 2 || !int.TryParse(strToken.Substring(1), out nValue))
                {
                    continue;
                }
                switch (strToken[0])
                {
                    case 'x': x = nValue; break;
                    case 'y': y = nValue; break;
                    case 'n': n = nValue; break;
                    case 'm': m = nValue; break;
                    case 'q': q = nValue; break;
                }
            }
        }

        /// <summary>Number of sensor cells.</summary>
        public int SensorCellCount
        {
            get { return n; }
        }

        /// <summary>Size the sensor is rendered with.</summary>
        public Size VisualizationRenderSize
        {
            get { return new Size(x, y); }
        }

        /// <summary>Prefix of the rendering data file.</summary>
        public abstract string FilePrefix { get; }
        /// <summary>Suffix of the rendering data file.</summary>
        public abstract string FileSuffix { get; }
        /// <summary>Extension of the rendering data file.</summary>
        public abstract string FileExtension { get; }
        /// <summary>Mirror on the horizontal axis.</summary>
        public abstract bool MirrorHorizontal { get; set; }
        /// <summary>Mirror on the vertical axis.</summary>
        public abstract bool MirrorVertical { get; set; }
        /// <summary>Sensor type name.</summary>
        public abstract string SensorTypeString { get; set; }
        /// <summary>Sensor sub type name.</summary>
        public abstract string SensorSubTypeString { get; set; }
        /// <summary>Sensor variant name.</summary>
        public abstract string SensorVariantString { get; set; }
        /// <summary>Contour file name.</summary>
        public abstract string ContourFile { get; }
        /// <summary>Taxel positions file name.</summary>
        public abstract string TaxelPositionsFile { get; }
        /// <summary>Copies the render parameters.</summary>
        public abstract object Clone();
    }

    /// <summary>
    /// Render parameters a sensor describes itself with in its properties.
    /// </summary>
    public class GenericMatrixSensorRenderParametersBase
    {
        /// <summary>Creates them from sensor properties.</summary>
        public GenericMatrixSensorRenderParametersBase(Dictionary<ushort, byte[]> sensorProperties)
            : this(sensorProperties, System.Drawing.Size.Empty)
        {
        }

        /// <summary>Creates them from sensor properties and the matrix dimension to render in.</summary>
        public GenericMatrixSensorRenderParametersBase(Dictionary<ushort, byte[]> sensorProperties, System.Drawing.Size sensorMatrixDimension)
        {
            SensorProperties = sensorProperties == null ? new Dictionary<ushort, byte[]>() : new Dictionary<ushort, byte[]>(sensorProperties);
            SensorMatrixDimension = sensorMatrixDimension;
        }

        /// <summary>Copies them.</summary>
        public GenericMatrixSensorRenderParametersBase(GenericMatrixSensorRenderParametersBase other)
            : this(other.SensorProperties, other.SensorMatrixDimension)
        {
            FrontCellsStartIndex = other.FrontCellsStartIndex;
            RotationAngle = other.RotationAngle;
        }

        /// <summary>The sensor properties they were made from.</summary>
        public Dictionary<ushort, byte[]> SensorProperties { get; }

        /// <summary>Matrix dimension to render in.</summary>
        public System.Drawing.Size SensorMatrixDimension { get; }

        /// <summary>Index of the first cell of the front part, 0 when unknown.</summary>
        public int FrontCellsStartIndex { get; set; }

        /// <summary>Rotation of the rendering in degrees.</summary>
        public float RotationAngle { get; set; }
    }
}
