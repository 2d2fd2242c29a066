namespace PelleDor.Discovery
{
    /// <summary>
    /// One device found by a discovery method; each method casts it back to its own result type.
    /// </summary>
    public interface IDiscoveryResult
    {
    }
}
