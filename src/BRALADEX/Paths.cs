/*
 * Constant absolute Windows paths, all under one home folder, for the image, collection, G-code
 * image, executable and cache folders, plus the local JSON config and the log file.
 */
namespace BRALADEX
{
    public static class Paths{
        public const string homePath = @"C:\BRALADEX";
        public const string remoteImagePath = @"C:\BRALADEX\image";
        public const string collectionPath = @"C:\BRALADEX\collection";
        public const string remoteGcodePath = @"C:\BRALADEX\gcodeImage";
        public const string exePath = @"C:\BRALADEX\exe";
        public const string cachePath = @"C:\BRALADEX\cache";
        public const string localConfigPath = @"C:\BRALADEX\config.json";
        public const string logFilePath = @"C:\BRALADEX\logV2.log";
    }
}
