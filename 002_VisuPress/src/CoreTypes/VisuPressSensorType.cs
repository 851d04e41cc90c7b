using System.ComponentModel;

namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Sensor types of the program, as the devices report them (sensor property
    /// <see cref="BaseConstants.PROP_SENSOR_TYPE"/>) and as records and record infos store them.
    /// Several names stand for the same type; they compare equal, and all of them carry the
    /// first name as description, so <c>Stringified()</c> gives the same text for each.
    /// </summary>
    public enum VisuPressSensorType
    {
        /// <summary>No or an unknown sensor type.</summary>
        [Description("UndefinedOrInvalid")]
        UndefinedOrInvalid = -1,

        /// <summary>Foot plate sensor of the first generation (standard matrix sensor).</summary>
        [Description("PlantaPress_Sensor0")]
        PlantaPress_Sensor0 = 1,
        /// <summary>Same as <see cref="PlantaPress_Sensor0"/>.</summary>
        [Description("PlantaPress_Sensor0")]
        PLANTAPRESS_V1 = PlantaPress_Sensor0,
        /// <summary>Same as <see cref="PlantaPress_Sensor0"/>.</summary>
        [Description("PlantaPress_Sensor0")]
        StandardMatrixSensor = PlantaPress_Sensor0,
        /// <summary>Same as <see cref="PlantaPress_Sensor0"/>.</summary>
        [Description("PlantaPress_Sensor0")]
        VPSTYPE_PRESSReinforcementMat = PlantaPress_Sensor0,
        /// <summary>Same as <see cref="PlantaPress_Sensor0"/>.</summary>
        [Description("PlantaPress_Sensor0")]
        VisuPressSensorType_PressureEdge_1D = PlantaPress_Sensor0,

        /// <summary>Foot plate sensor (pair of left and right plate), hardware v20/v21/v30.</summary>
        [Description("PlantaPress")]
        PlantaPress = 2,
        /// <summary>Same as <see cref="PlantaPress"/>.</summary>
        [Description("PlantaPress")]
        PlantaPress_Sensor1 = PlantaPress,
        /// <summary>Same as <see cref="PlantaPress"/>.</summary>
        [Description("PlantaPress")]
        PLANTAPRESS = PlantaPress,
        /// <summary>Same as <see cref="PlantaPress"/>.</summary>
        [Description("PlantaPress")]
        PLANTA_PRO = PlantaPress,
        /// <summary>Same as <see cref="PlantaPress"/>.</summary>
        [Description("PlantaPress")]
        GOLFSENS = PlantaPress,
        /// <summary>Same as <see cref="PlantaPress"/>.</summary>
        [Description("PlantaPress")]
        PlanataC = PlantaPress,
        /// <summary>Same as <see cref="PlantaPress"/>.</summary>
        [Description("PlantaPress")]
        PlanataP = PlantaPress,
        /// <summary>Same as <see cref="PlantaPress"/>.</summary>
        [Description("PlantaPress")]
        TakktilFeet = PlantaPress,
        /// <summary>Same as <see cref="PlantaPress"/>.</summary>
        [Description("PlantaPress")]
        MainMatrixSensor = PlantaPress,
        /// <summary>Same as <see cref="PlantaPress"/>.</summary>
        [Description("PlantaPress")]
        VPSTYPE_PRESSTMatrix = PlantaPress,
        /// <summary>Same as <see cref="PlantaPress"/>.</summary>
        [Description("PlantaPress")]
        VisuPressSensorType_PressureEdge_2D = PlantaPress,

        /// <summary>Seat mat (one sensor).</summary>
        [Description("SeatMat")]
        SeatMat = 3,
        /// <summary>Same as <see cref="SeatMat"/>.</summary>
        [Description("SeatMat")]
        SEATMAT = SeatMat,
        /// <summary>Same as <see cref="SeatMat"/>.</summary>
        [Description("SeatMat")]
        SEAT_MAT = SeatMat,
        /// <summary>Same as <see cref="SeatMat"/>.</summary>
        [Description("SeatMat")]
        Bartacco = SeatMat,
        /// <summary>Same as <see cref="SeatMat"/>.</summary>
        [Description("SeatMat")]
        Type_Welvivia_Seatmat = SeatMat,
        /// <summary>Same as <see cref="SeatMat"/>.</summary>
        [Description("SeatMat")]
        VPSTYPE_SEATMAT = SeatMat,
        /// <summary>Same as <see cref="SeatMat"/>.</summary>
        [Description("SeatMat")]
        VisuPressSensorType_SeatMatPressure = SeatMat,

        /// <summary>Seat mat divided into sections.</summary>
        [Description("SmartSeatSensor")]
        SmartSeatSensor = 4,
        /// <summary>Same as <see cref="SmartSeatSensor"/>.</summary>
        [Description("SmartSeatSensor")]
        VisuPressSensorType_SeatMatPressureSection = SmartSeatSensor,

        /// <summary>Socket mat.</summary>
        [Description("VPSTYPE_SOCKETMAT")]
        VPSTYPE_SOCKETMAT = 5,

        /// <summary>Insole sensor with wireless client (BT).</summary>
        [Description("PlantaPressBT")]
        PlantaPressBT = 6,
        /// <summary>Insole sensor with cable client (CC).</summary>
        [Description("PlantaPressCC")]
        PlantaPressCC = 7,

        /// <summary>Single insole: one sensor, shown in a reference and a current column.</summary>
        [Description("SingleInsole")]
        SingleInsole = 8,
        /// <summary>Podiatry pair: sensor 0 is the foot plate, sensor 1 has no comparable values.</summary>
        [Description("Podiatrie")]
        Podiatrie = 9,
        /// <summary>Health check sensor; it gets no side letter in report headers.</summary>
        [Description("HallixHealthCheck4_5")]
        HallixHealthCheck4_5 = 10,
        /// <summary>RS100 sensor; it gets no side letter in export headlines.</summary>
        [Description("RS100")]
        RS100 = 11
    }
}
