namespace ALBELOR.API
{
    /// <summary>
    /// An API message that carries the version of the side that wrote it.
    /// </summary>
    public interface IMessage
    {
        int Version { get; }

        /// <summary>
        /// Returns true if the message's version is the one this client speaks.
        /// </summary>
        bool DoesVersionMatch();

        int GetCurrentVersion();
    }
}
