/*
 * Keeps string settings in a dictionary and converts them to and from a text form in which each
 * entry reads <key> = <value>; on its own line. GetAllConfig and Save write that form, and the
 * text constructor parses it back through InitConfigFromText, so the saved text, passed back in,
 * restores the same pairs.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Tool
{
    public class Config
    {
        private Dictionary<string, string> configList = new Dictionary<string, string>();

        /// <summary>
        /// 构造
        /// </summary>
        public Config()
        {

        }

        /// <summary>
        /// 根据字符串初始化配置列表
        /// </summary>
        /// <param name="configText"></param>
        public Config(string configText)
        {
            // configText must not be null, since Split is called on it.
            configList = InitConfigFromText(configText);
        }

        /// <summary>
        /// add or modify config
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddOrModify(string key, string value)
        {
            if (configList.ContainsKey(key))
            {
                configList[key] = value;
            }
            else
            {
                configList.Add(key, value);
            }
        }

        /// <summary>
        /// delete special config
        /// </summary>
        /// <param name="key"></param>
        public void Delete(string key)
        {
            if (configList.ContainsKey(key))
            {
                configList.Remove(key);
            }
        }

        /// <summary>
        /// check if contains special config
        /// </summary>
        /// <param name="key"></param>
        public bool Contains(string key)
        {
            return configList.ContainsKey(key);
        }

        /// <summary>
        /// get config if exists, otherwise return ""
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetConfig(string key)
        {
            // A missing key and a stored empty value both return "", so use Contains to tell them
            // apart.
            if (configList.ContainsKey(key))
            {
                return configList[key];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// save config to file
        /// </summary>
        /// <param name="fileName"></param>
        public void Save(string fileName)
        {
            // FileMode.Create replaces any existing file, and the finally closes the writer and
            // stream even when writing throws.
            FileStream fileStream = new FileStream(fileName, FileMode.Create);
            StreamWriter sw = new StreamWriter(fileStream);
            try
            {
                sw.Write(GetAllConfig());
                sw.Flush();
            }
            finally
            {
                sw.Close();
                fileStream.Close();
            }
        }

        /// <summary>
        /// 获取存储的可执行表达式格式的配置列表
        /// </summary>
        /// <returns></returns>
        public string GetAllConfig()
        {
            StringBuilder result = new StringBuilder();
            foreach (var config in configList)
            {
                // A key or value containing '>' or ';' does not read back unchanged, because the
                // parser splits at ';' and stops at the first '>'.
                result.Append("<" + config.Key + "> = <" + config.Value + ">;\r\n");
            }
            return result.ToString();
        }

        /// <summary>
        /// 从文本读取配置列表
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private Dictionary<string, string> InitConfigFromText(string text)
        {
            Dictionary<string, string> configList = new Dictionary<string, string>();
            // Each ';'-separated piece that contains '=' is read with the key inside the first
            // <...> and the value inside the next <...>. For example, "<port> = <COM3>" gives key
            // port with value COM3. Pieces lacking any of the four brackets are skipped, and a
            // repeated key keeps its first value.
            string[] sentences = text.Split(';');
            foreach (string item in sentences)
            {
                if (item.Contains("="))
                {
                    int left = item.IndexOf('<');
                    int right = item.IndexOf('>', left + 1);
                    int left1 = item.IndexOf('<', right + 1);
                    int right1 = item.IndexOf('>', left1 + 1);
                    if (left != -1 && right != -1 && left1 != -1 && right1 != -1)
                    {
                        string key = item.Substring(left + 1, right - left - 1);
                        string value = item.Substring(left1 + 1, right1 - left1 - 1);
                        if (!configList.ContainsKey(key))
                        {
                            configList.Add(key, value);
                        }
                    }
                }
            }
            return configList;
        }
    }
}
