namespace FENDANIA.Portal.Payments.PayPal
{
    /// <summary>
    /// Stav platby v odpovědi PayPalu (pole payment_status velkými písmeny); INVALID, když
    /// PayPal odpověď neověřil.
    /// </summary>
    public enum PayPalReplyStatus
    {
        INVALID,
        VERIFIED,
        CANCELED_REVERSAL,
        COMPLETED,
        CREATED,
        DENIED,
        EXPIRED,
        FAILED,
        PENDING,
        REFUNDED,
        REVERSED,
        PROCESSED,
        VOIDED
    }
}
