// Stand-in for WMI (System.Management), which Mono does not implement. Compiled only when not
// building on Windows. A serial device is a link named COM<n> in the working folder; each is
// reported as the Plug and Play entity "USB-SERIAL CH340 (COM<n>)", filtered by the query's
// "Name like '...'" clause.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public List<ManagementObject> Get()
        {
            var like = Regex.Match(query, @"Name\s+like\s+'([^']*)'", RegexOptions.IgnoreCase);
            var pattern = like.Success
                ? new Regex("^" + Regex.Escape(like.Groups[1].Value).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase)
                : new Regex("");
            return new DirectoryInfo(Environment.CurrentDirectory).GetFileSystemInfos("COM*")
                .Select(f => f.Name)
                .Where(n => Regex.IsMatch(n, @"^COM\d+$"))
                .OrderBy(n => int.Parse(n.Substring(3)))
                .Select(n => $"USB-SERIAL CH340 ({n})")
                .Where(n => pattern.IsMatch(n))
                .Select(n => new ManagementObject(n))
                .ToList();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        public ManagementObject(string name)
        {
            Properties = new Dictionary<string, PropertyData> { { "Name", new PropertyData { Value = name } } };
        }

        public Dictionary<string, PropertyData> Properties { get; }
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }
}
