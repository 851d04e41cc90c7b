/*
 * Defines the right stump-shape device parameter for the PlantaPress CC variant, together with six
 * render-parameter classes (normal, wide and stump shapes, left and right) that only forward to
 * their V30 bases. The default constructor reads the assembly name from the running VisuPressApp.
 * It then installs the matching CC render parameter and loads three sensor icons from that
 * assembly's resources. Copies come from Clone through the copy constructor, which builds new
 * Master, Client and Sensor objects from the source and copies its render parameter as the CC
 * stump right type.
 */
using DC = MasterDataComponents;
using FTD2XX_NET;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Helpers.Extensions;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;

namespace VisuPress
{
  // A DeviceParameter_PlantaPressCC_* is the (only) Operator Interface (content) within the 
  // Master- and Client-Configuration.
  //
  // The DeviceParameter_PlantaPressCC_*-Objects are instantiated and used within C# code but
  // WILL NOT be serialized as divice parameters.
  
  public class DeviceParameter_PlantaPressCC_StumpShapeV10_Right : DeviceParameter_PlantaPress_StumpShapeV30_Right
  {
    /// <summary>
    /// Holds the name of the assembly whose resources the icons below are loaded from; it stays
    /// empty until the default constructor fills it.
    /// </summary>
    string AssemblyName = "";

    public DeviceParameter_PlantaPressCC_StumpShapeV10_Right()
    {
      // The cast requires Application.Current to be a VisuPressApp, so this constructor only works
      // inside the running application.
      AssemblyName = ((VisuPressApp)Application.Current).VisuPressAssemblyName;
      // Replaces the sensor's render parameter with the CC stump right one; the copy constructor's
      // cast relies on this type being present.
      Sensor.RenderParameter = new RenderParameter_PlantaPressCC_StumpShapeV10_Right();

      // Icons are looked up by resource file name in the assembly named above, so AssemblyName
      // must be set first, and each lookup must yield a BitmapSource for the cast to succeed.
      Sensor.Icon = (BitmapSource)ImageUtil.GetImageSourceFromResource("sensor_right.png", AssemblyName);
      Sensor.IconUnknown = (BitmapSource)ImageUtil.GetImageSourceFromResource("sensor_right_unknown.png", AssemblyName);
      Sensor.IconCompatible = (BitmapSource)ImageUtil.GetImageSourceFromResource("sensor_right_found.png", AssemblyName);
    }

    /// <summary>
    /// Its body builds the copy from new Master, Client and Sensor objects made from those of
    /// other, and it does not read Application.Current itself.
    /// </summary>
    public DeviceParameter_PlantaPressCC_StumpShapeV10_Right(DeviceParameter_PlantaPressCC_StumpShapeV10_Right other)
    {
      Master = new MasterParameterBase(other.Master);
      Client = new ClientParameterBase(other.Client);

      // The cast requires other.Sensor.RenderParameter to be a
      // RenderParameter_PlantaPressCC_StumpShapeV10_Right, as the default constructor sets it; any
      // other type throws InvalidCastException.
      Sensor = new SensorParameterBase_PlantaPress(other.Sensor) { RenderParameter = new RenderParameter_PlantaPressCC_StumpShapeV10_Right((RenderParameter_PlantaPressCC_StumpShapeV10_Right)other.Sensor.RenderParameter) };

    }

    /// <summary>
    /// Returns a new instance built by the copy constructor, so the copy keeps the CC type.
    /// </summary>
    public override object Clone()
    {
      return new DeviceParameter_PlantaPressCC_StumpShapeV10_Right(this);
    }
  }

  /// <summary>
  /// This and each following render-parameter class adds no state: its copy constructor forwards to
  /// the base copy constructor, and Clone returns a new instance of the same class, so clones keep
  /// the CC type rather than the V30 base type.
  /// </summary>
  public class RenderParameter_PlantaPressCC_NormalShapeV10_Left : RenderParameter_PlantaPress_NormalShapeV30_Left
  {
    public RenderParameter_PlantaPressCC_NormalShapeV10_Left() : base() { }

    public RenderParameter_PlantaPressCC_NormalShapeV10_Left(RenderParameter_PlantaPressCC_NormalShapeV10_Left other) : base(other) { }

    public override object Clone()
    {
      return new RenderParameter_PlantaPressCC_NormalShapeV10_Left(this);
    }
  }

  public class RenderParameter_PlantaPressCC_NormalShapeV10_Right : RenderParameter_PlantaPress_NormalShapeV30_Right
  {
    public RenderParameter_PlantaPressCC_NormalShapeV10_Right() : base() { }

    public RenderParameter_PlantaPressCC_NormalShapeV10_Right(RenderParameter_PlantaPressCC_NormalShapeV10_Right other) : base(other) {}

    public override object Clone()
    {
      return new RenderParameter_PlantaPressCC_NormalShapeV10_Right(this);
    }
  }

  public class RenderParameter_PlantaPressCC_WideShapeV10_Left : RenderParameter_PlantaPress_WideShapeV30_Left
  {
    public RenderParameter_PlantaPressCC_WideShapeV10_Left() : base() { }

    public RenderParameter_PlantaPressCC_WideShapeV10_Left(RenderParameter_PlantaPressCC_WideShapeV10_Left other) : base(other) { }

    public override object Clone()
    {
      return new RenderParameter_PlantaPressCC_WideShapeV10_Left(this);
    }
  }

  public class RenderParameter_PlantaPressCC_WideShapeV10_Right : RenderParameter_PlantaPress_WideShapeV30_Right
  {
    public RenderParameter_PlantaPressCC_WideShapeV10_Right() : base() { }

    public RenderParameter_PlantaPressCC_WideShapeV10_Right(RenderParameter_PlantaPressCC_WideShapeV10_Right other) : base(other) { }

    public override object Clone()
    {
      return new RenderParameter_PlantaPressCC_WideShapeV10_Right(this);
    }
  }

  public class RenderParameter_PlantaPressCC_StumpShapeV10_Left : RenderParameter_PlantaPress_StumpShapeV30_Left
  {
    public RenderParameter_PlantaPressCC_StumpShapeV10_Left() : base() { }

    public RenderParameter_PlantaPressCC_StumpShapeV10_Left(RenderParameter_PlantaPressCC_StumpShapeV10_Left  other) : base(other) { }

    public override object Clone()
    {
      return new RenderParameter_PlantaPressCC_StumpShapeV10_Left(this);
    }
  }

  public class RenderParameter_PlantaPressCC_StumpShapeV10_Right : RenderParameter_PlantaPress_StumpShapeV30_Right
  {
    public RenderParameter_PlantaPressCC_StumpShapeV10_Right() : base() { }

    public RenderParameter_PlantaPressCC_StumpShapeV10_Right(RenderParameter_PlantaPressCC_StumpShapeV10_Right other) : base(other) { }

    public override object Clone()
    {
      return new RenderParameter_PlantaPressCC_StumpShapeV10_Right(this);
    }
  }
}
