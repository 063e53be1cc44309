/*
 * Document types valued 380 to 387, with gaps at 382 and 385. Each Description holds a short code.
 * No member is 0, so the default value is undefined.
 */
using System.ComponentModel;

namespace CalbeTra.Helpers
{
    public enum DocType
    {
        // Commercial invoice
        [Description("KOMF")]
        ComericalInvoice = 380,
        // Credit note
        [Description("KO")]
        CreditNote = 381,
        // Book debt
        [Description("KZ")]
        BookDebt = 383,
        // Corrected invoice
        [Description("KF")]
        CorrectedInvoice = 384,
        // Prepaid invoice
        [Description("AF")]
        PrepaidInvoice = 386,

        [Description("NN")]
        UnknownType = 387
    }
}
