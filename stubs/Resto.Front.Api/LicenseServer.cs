// Stand-in for the front's licence server, which cannot be had here: it refuses every module,
// whatever it is asked. See the README.
namespace Resto.Front.Api.Licensing
{
    public static class LicenseServer
    {
        public static bool IsModuleLicensed(int moduleId) => false;
    }
}
