using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace XwaInstallerLib
{
    static class Helpers
    {
        public static T ReadJsonFile<T>(string path)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr StrFormatByteSizeW(long qdw, StringBuilder pszBuf, int cchBuf);

        /// <summary>
        /// The shell's size text, for example "1.50 MB".
        /// </summary>
        public static string StrFormatByteSize(long size)
        {
            var sb = new StringBuilder(32);
            StrFormatByteSizeW(size, sb, sb.Capacity);
            return sb.ToString();
        }
    }
}
