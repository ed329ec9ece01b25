/*
 * Lists serial devices through a WMI query on Windows Plug and Play entities whose names contain
 * CH340. From those display names it takes COM port names for a list or a ComboBox. It also reads
 * whatever bytes a SerialPort currently has buffered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows.Forms;

namespace Tool
{
    public static class SerialHelper
    {
        /// <summary>
        /// 获取串口设备列表
        /// </summary>
        /// <returns></returns>
        public static List<string> GetSerialList()
        {
            List<string> comList = new List<string>();

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_PnPEntity where Name like '%CH340%'"))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // Entities with no Name are skipped.
                    if (queryObj.Properties["Name"].Value != null)
                    {
                        comList.Add(queryObj.Properties["Name"].Value.ToString());
                    }
                }
            }

            return comList;
        }
        public static List<string> GetPortNameList()
        {
            var tempList = GetSerialList();
            List<string> comList = new List<string>();
            foreach (var i in tempList)
            {
                // Takes the text from "COM" up to the first closing parenthesis, so a name like
                // "USB-SERIAL CH340 (COM3)" yields "COM3".
                int start = i.IndexOf("COM");
                int end = i.IndexOf(")");
                string s = i.Substring(start, end - start);
                comList.Add(s);
            }
            return comList;
        }
        public static void FillPortNameToCombox(this ComboBox comboBox)
        {
            var tempList = GetSerialList();
            comboBox.Items.Clear();
            foreach (var i in tempList)
            {
                int start = i.IndexOf("COM");
                int end = i.IndexOf(")");
                string s = i.Substring(start, end - start);
                comboBox.Items.Add(s);
            }
            // Selects the first port only when at least one was found. With none, the box is left
            // empty and unselected.
            if(comboBox.Items.Count != 0)
            {
                comboBox.SelectedIndex = 0;
            }
        }
        public static byte[] ReadAllBytes(this System.IO.Ports.SerialPort serial)
        {
            // Returns an empty array rather than null when nothing is waiting.
            if (serial.BytesToRead == 0)
                return new byte[] { };

            // The count is read once to size the buffer, so bytes that arrive later are left for
            // the next call.
            byte[] data = new byte[serial.BytesToRead];
            serial.Read(data, 0, data.Length);
            return data;
        }
    }
}
