/*
 * Plain data classes that Newtonsoft.Json maps to and from JSON by field name. LocalConfig holds
 * the outcome of the last flash and is read back when Form1 loads. RemoteConfig nests a Windows
 * section with server, update, broadcast, notice and link settings. Setting is a value type
 * holding six byte-sized machine settings.
 */
namespace BRALADEX
{
    /// <summary>
    /// The field initializer gives the default instance a non-null ispInfo, and Form1 falls back to
    /// that instance when no file is read.
    /// </summary>
    public class LocalConfig
    {
        public ISP_Info ispInfo = new ISP_Info();
    }

    public class ISP_Info
    {
        /// <summary>
        /// When true, Form1_Load offers a re-flash, but only if deviceName exactly matches one of
        /// the two master names it checks.
        /// </summary>
        public bool failed = false;
        public string deviceName;
        public string log;
    }

    public class RemoteConfig
    {
        public Windows windows;
    }

    public class Windows
    {
        public Server server;
        public Update update;
        public Broadcast broadcast;
        public ImageBroadcast[] imageBroadcasts;
        public NoticeBoard[] noticeBoards;
        public Links links;
    }

    public class Server
    {
        public string ip_v1;
        public int port_v1;
    }

    public class Update
    {
        public bool enable;
        /// <summary>
        /// Update and Broadcast take integer version codes, while ImageBroadcast and NoticeBoard
        /// take strings, so the JSON for each section must use the matching type.
        /// </summary>
        public int[] targetVersionCode;
        public string content;
    }

    public class Broadcast
    {
        public bool enable;
        public int[] targetVersionCode;
        public string[] targetDevice;
        public string level;
        public string title;
        public string content;
    }

    public class ImageBroadcast
    {
        public bool enable;
        public string[] targetVersionCode;
        public string[] targetDevice;
        public string[] targetDeviceFirmwareVersion;
        public string[] targetDeviceHardwareVersion;
        public string imageURL;
        public string hyperLink;
    }

    public class NoticeBoard
    {
        public bool enable;
        public string[] targetVersionCode;
        public string[] targetDevice;
        public string[] targetDeviceFirmwareVersion;
        public string[] targetDeviceHardwareVersion;
        public string imageURL;
        public string hyperLink;
    }

    public class Links
    {
        public string index_kz2019;
        public string index_bl2019;
        public string index_masterV1;
        public string index_masterV2;
        public string remoteImageURL;
        public string remoteGcodeURL;
        public string scannerURL;
        public string feedbackURL;
        public string installDriverURL;
        public string initializationURL;
        public string softwareHome;
        public string cncIndex;
    }


    /// <summary>
    /// Because it is a struct, each field is a byte from 0 to 255, and copies are independent of
    /// each other.
    /// </summary>
    public struct Setting
    {
        public byte motorSpeed;
        public byte previewSpeed;
        public byte weakLevel;
        public byte senseLevel;

        public byte carvingTime;
        public byte pwmValue;

        /// <summary>
        /// Writes one "name:value" pair per line, separated by CRLF, with carvingTime first rather
        /// than in declaration order.
        /// </summary>
        public override string ToString()
        {
            return $"carvingTime:{carvingTime}\r\npwmValue:{pwmValue}\r\nweakLevel:{weakLevel}\r\nsenseLevel:{senseLevel}\r\nmotorSpeed:{motorSpeed}\r\npreviewSpeed:{previewSpeed}";
        }
    }
}
