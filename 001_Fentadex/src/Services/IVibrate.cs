namespace Fentadex.Services
{
    /// <summary>
    /// Device vibration service.
    /// </summary>
    public interface IVibrate
    {
        /// <summary>
        /// Vibration the specified milliseconds.
        /// </summary>
        /// <param name="milliseconds">Milliseconds.</param>
        void Vibration(int milliseconds = 500);
    }
}
