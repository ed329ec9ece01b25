//------------------------------------------------------------------------------
// 资源类，与 Resources.resx 对应（强类型资源访问）。
//------------------------------------------------------------------------------

namespace FirmwareCenter.Properties {
    using System;

    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("FirmwareCenter.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static byte[] bin_master_5_0 {
            get { return ((byte[])(ResourceManager.GetObject("bin_master_5_0", resourceCulture))); }
        }

        internal static byte[] bin_master_6_2 {
            get { return ((byte[])(ResourceManager.GetObject("bin_master_6_2", resourceCulture))); }
        }

        internal static byte[] bin_master_7_1 {
            get { return ((byte[])(ResourceManager.GetObject("bin_master_7_1", resourceCulture))); }
        }

        internal static byte[] master_eeprom {
            get { return ((byte[])(ResourceManager.GetObject("master_eeprom", resourceCulture))); }
        }

        internal static string comment_v5_0 {
            get { return ResourceManager.GetString("comment_v5_0", resourceCulture); }
        }

        internal static string comment_v6_2 {
            get { return ResourceManager.GetString("comment_v6_2", resourceCulture); }
        }

        internal static string comment_v7_1 {
            get { return ResourceManager.GetString("comment_v7_1", resourceCulture); }
        }
    }
}
