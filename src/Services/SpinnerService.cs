namespace CyteNix.Services
{
    /// <summary>
    /// Handed to the batch view model; nothing calls it yet.
    /// </summary>
    public class SpinnerService
    {
    }
}
