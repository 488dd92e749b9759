namespace EmbeddedClientLite
{
    /// <summary>
    /// Status of a PAM controller (PamV3ControllerStatus). Nothing is called through it yet.
    /// </summary>
    public interface IControllerStatus
    {
    }
}
