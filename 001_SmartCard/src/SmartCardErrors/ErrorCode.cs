namespace SmartCardErrors
{
    /// <summary>
    /// The kind of a card failure, and the statuses StatusCodeMapper maps to an ErrorCategory.
    /// </summary>
    public enum ErrorCode
    {
        UNDEFINED,
        OK,
        SENT,
        STORED,
        REJECTED,
        Unknown,
        ReaderUnavailable,
        RemovedCard,
        SharingViolation,
        Timeout
    }
}
