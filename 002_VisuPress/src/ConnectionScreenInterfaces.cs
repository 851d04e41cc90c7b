namespace VisuPress
{
    /// <summary>
    /// The connection screen of the foot plate measurement page.
    /// </summary>
    public interface IPlantaPressConnectionScreen
    {
    }

    /// <summary>
    /// The connection screen of the seat mat measurement page.
    /// </summary>
    public interface ISeatMatConnectionScreen
    {
    }
}
