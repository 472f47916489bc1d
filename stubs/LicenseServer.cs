// Stand-in for the maker's licence server, which can't be had here: it refuses every key.
namespace batterymeter
{
    internal static class LicenseServer
    {
        public static bool Check(string key) {
            return false;
        }
    }
}
