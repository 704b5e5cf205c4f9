namespace MachineManager.Models
{
    /// <summary>
    /// Unknown comes first, so it is the value zero and the default for any unset field of this
    /// type.
    /// </summary>
    public enum MachineStates
    {
        Unknown,
        Installing,
        Starting,
        Running,
        Stopped,
        Aborted
    }
}
