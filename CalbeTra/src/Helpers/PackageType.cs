/*
 * Three tiers numbered from 0, so Basic is the default value.
 */
namespace CalbeTra.Helpers
{
    public enum PackageType
    {
        Basic = 0,
        Standard = 1,
        Advance = 2
    }
}
