/*
 * Lists document statuses, each with a Description attribute that holds its display text. The
 * members are not declared in numeric order, so code must not rely on declaration order for
 * sorting. No member has the value 0, so an unset DocStatus is undefined rather than any listed
 * status.
 */
using System.ComponentModel;

namespace CalbeTra.Helpers
{
    public enum DocStatus
    {
        [Description("Uspešno poslato na SEF")]
        Sent = 200,
        [Description("Odobreno")]
        Aproved = 202,
        // Error occured while trying to send document
        [Description("Greška prilikom slanja na SEF")]
        SefError = 500,
        [Description("Odbijeno")]
        Rejected = 502,
        [Description("Otkazano")]
        Cancelled = 503,
        [Description("Pripremljeno za slanje na SEF")]
        WaitSef = 100,
        [Description("Neispravan UBL format")]
        UblError = 400,
        [Description("Uspešno konvertovan u UBL")]
        SuccessfullyEdex = 201,
        // Error occured while trying to send document
        [Description("Nije poslat na EDEX")]
        EdexError = 501,
        /// <summary>
        /// The EDEX statuses sit one above their SEF counterparts: 101, 201 and 501 next to 100,
        /// 200 and 500.
        /// </summary>
        [Description("Pripremljeno za slanje na EDEX")]
        WaitEdex = 101,
        [Description("Neuspešno konvertovan u UBL")]
        ConversionError = 401,
        // Unknown status
        [Description("Nepoznato")]
        UnknownStatus = 300
    }
}
