// Stand-in for the maker's patient data library MasterDataComponents: the places a wireless sensor
// can be assigned to in a device set.
namespace MasterDataComponents.TackMasterDatabase.TackMDataSensors
{
    /// <summary>Place a sensor is assigned to.</summary>
    public enum SensorPlacementType
    {
        /// <summary>The sensor is the connection (anchor) of the client.</summary>
        ePlacement_ClientConnection = 0,
        /// <summary>The sensor sits at the impact position.</summary>
        ePlacement_ImpactPosition = 1
    }
}
