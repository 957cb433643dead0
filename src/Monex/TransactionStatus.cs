namespace WelsaTro.Monex
{
    /// <summary>
    /// Transaction outcome.
    /// </summary>
    public enum TransactionStatus
    {
        /// <summary>
        /// Partial approval sits between full approval and decline, so callers must handle an
        /// approved amount lower than the request.
        /// </summary>
        Approved,
        PartiallyApproved,
        Declined
    }
}
