/*
 * Pairs license information with an integer status code, both visible only inside the assembly.
 */
namespace EngineCommon.Licensing
{
    public readonly unsafe struct sLicenseDetails
    {
        internal readonly int statusCode;
        internal readonly LicenseInfo license;
    }
}
