/*
 * Constant HTTP addresses for fetching the remote JSON configuration and for uploads.
 */
namespace BRALADEX
{
    public static class URLs{
        public const string remoteConfigURL = @"http://www.vendor-site.example/config_v2.json";
        public const string uploadURL = @"http://vendor-site.example/Upload_BRALADEX_Windows.php";
    }
}
