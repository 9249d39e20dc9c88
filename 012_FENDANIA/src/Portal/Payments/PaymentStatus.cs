using System;

namespace FENDANIA.Portal.Payments
{
    /// <summary>
    /// Stav online platby objednávky (sloupec PaymentStatus objednávky jako int).
    /// </summary>
    public enum PaymentStatus
    {
        /// <summary>Stav není znám (platba ještě nezačala nebo brána neodpověděla).</summary>
        Unknown = 0,
        /// <summary>Platba byla založena, ale zákazník ji nedokončil.</summary>
        Incomplete = 1,
        /// <summary>Platba čeká na potvrzení brány nebo banky.</summary>
        Pending = 2,
        /// <summary>Zaplaceno.</summary>
        Completed = 3,
        /// <summary>Zaplaceno (totéž co Completed).</summary>
        Success = Completed,
        /// <summary>Platba byla zrušena.</summary>
        Cancelled = 4,
        /// <summary>Platba byla vrácena.</summary>
        Refunded = 5,
        /// <summary>Brána hlásí chybu; platbu lze opakovat.</summary>
        Error = 6,
        /// <summary>Zákazník je právě na platební bráně.</summary>
        Running = 7,
        /// <summary>Platba se nezdařila.</summary>
        Failed = 8
    }

    /// <summary>
    /// Platební prostředek, jímž byla objednávka zaplacena (sloupec PaymentInstrument objednávky);
    /// pořadí je pořadí prostředků GoPay, jehož index GoPayProvider do objednávky zapisuje.
    /// </summary>
    public enum PaymentInstruments
    {
        BankAccount = 0,
        Card = 1,
        GlobalCard = 2,
        OfflineBankTransfer = 3,
        OfflinePaymentCard = 4,
        OfflineMicropayment = 5,
        Paypal = 6,
        TrustlyCard = 7,
        Applepay = 8,
        AlzaPay = 9,
        Bitcoin = 10,
        Psc = 11,
        /// <summary>Dobírka placená online (GoPayPaymentReplay); číslo žádný kód neudává, dostalo další volné.</summary>
        OnlineCashOnDelivery = 12
    }
}
