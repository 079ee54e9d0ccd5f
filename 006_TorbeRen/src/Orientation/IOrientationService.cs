namespace TorbeRen.Orientation
{
    /// <summary>
    /// Platform service that locks or frees the screen orientation.
    /// </summary>
    public interface IOrientationService
    {
        void Portrait();
        void FreeRotation();
    }
}
