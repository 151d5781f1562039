namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// Event ids of the panel's traces on the control module trace source.
    /// </summary>
    public enum EventId
    {
        Description = 1,
        MemoryAllocated = 2
    }
}
