/*
 * Shape of the remote update JSON; field initializers apply when a key is absent.
 */
namespace FirmwareCenter
{
    public class RemoteConfig
    {
        public BRALADEX_FirmwareCenter braladex_firmwareCenter;
    }



    public class BRALADEX_FirmwareCenter
    {
        public bool enable = false;
        public int latestVersionCode = 0;
        public string link = "";
    }
}
