namespace MachineManager.Manager
{
    /// <summary>
    /// NotChecked comes first, so it is the value zero and the default for any unset field of this
    /// type.
    /// </summary>
    public enum StatusItemStates
    {
        NotChecked,
        Insufficient,
        BareMinimum,
        Passed
    }
}
