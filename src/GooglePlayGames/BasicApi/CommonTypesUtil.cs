namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Utility functions for the types declared in CommonTypes.cs.
    /// </summary>
    public class CommonTypesUtil
    {

        /// <summary>
        /// Return whether the status code indicates success.
        /// </summary>
        /// <returns><c>true</c>, if the status indicates success,
        /// <c>false</c> otherwise.</returns>
        /// <param name="status">Status.</param>
        public static bool StatusIsSuccess(ResponseStatus status)
        {
            // Only positive codes count as success; zero and every negative status return false.
            return (int)status > 0;
        }
    }
}
