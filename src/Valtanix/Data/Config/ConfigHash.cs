/*
 * Holds one constant hash string for configuration data.
 */
namespace Valtanix.Data.Config
{
    public static class ConfigHash
    {
        public const string HashValue = "58f78e3a84c0b58df466d9c3ff5ad1a5";
    }
}
