namespace Intel.DigitalFence
{
    /// <summary>
    /// Event ids that the service writes to the Application log and the UI watches for.
    /// </summary>
    public enum EventLogEvents
    {
        ConfigurationChangedSuccessfully = 2
    }

    /// <summary>
    /// Event id of the service's own messages, which the UI shows as its history.
    /// </summary>
    public enum LoggerEvent
    {
        INITIAL = 1
    }
}
