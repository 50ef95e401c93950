namespace ALBELOR.API
{
    /// <summary>
    /// The base of each implementation's message type, which says the version it speaks.
    /// </summary>
    public abstract class Message<T> : IMessage
    {
        public int Version { get; set; }
        public T? Data { get; set; }

        public abstract int GetCurrentVersion();

        public bool DoesVersionMatch()
        {
            return Version == GetCurrentVersion();
        }
    }
}
