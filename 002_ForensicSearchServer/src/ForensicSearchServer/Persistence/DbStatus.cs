namespace ForensicSearchServer.Persistence
{
    /// <summary>
    /// Database status. If it is ready to receive data or an error has occurred
    /// </summary>
    public enum DbStatus
    {
        /// <summary>
        /// Database is ready and has at least one valid Video Object stored
        /// </summary>
        Ready,

        /// <summary>
        /// Database is inaccessible or has no valid Video Object
        /// </summary>
        Error
    }
}
