namespace MachineManager.Helpers.Network
{
    /// <summary>
    /// A mapped network drive. The program only names the type; the share is mounted with `net use`.
    /// </summary>
    public class NetworkDrive
    {
    }
}
