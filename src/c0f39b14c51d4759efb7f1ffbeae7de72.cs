namespace Embedded.Resources
{
    /// <summary>
    /// Marker type of the embedded resources; only its type handle is used.
    /// </summary>
    internal class c0f39b14c51d4759efb7f1ffbeae7de72
    {
    }
}
