/*
 * Converts images between files, byte arrays and Base64 text, with an optional data URI prefix.
 */
using System;
using System.IO;
using Us.Standard.UsTools;

namespace Us.Standard.Ext
{
    public  class KExtTools
    {
        

        /// <summary>
        /// 图片转 Base64
        /// </summary>
        /// <param name="imagePath">图片路径</param>
        /// <returns>Base64 字符串（不含 data: 前缀）</returns>
        public static string ToBase64FromFile(string imagePath)
        {
            // A blank path or a missing file returns "" instead of throwing.
            if (string.IsNullOrWhiteSpace(imagePath))
            {
                return "";
            }


            if (!File.Exists(imagePath))
            {
                return "";
            }

            // The whole file is read into memory before encoding.
            byte[] bytes = File.ReadAllBytes(imagePath);
            return Convert.ToBase64String(bytes);
        }


        public static string ToBase64(byte[] imageBytes, string mimeType = null)
        {
            if (imageBytes == null || imageBytes.Length == 0)
            {
                return "";
            }
            var b64 = Convert.ToBase64String(imageBytes);
            // With a mime type such as "image/png" the result is "data:image/png;base64,...",
            // otherwise plain Base64.
            return string.IsNullOrWhiteSpace(mimeType) ? b64 : $"data:{mimeType};base64,{b64}";
        }

        public static void SaveBase64ImageToFile(string base64, string filePath)
        {
            if (string.IsNullOrWhiteSpace(base64))
            {
                return;
            }


            if (string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }

            // 支持 data:image/xxx;base64,
            var comma = base64.IndexOf(',');
            // The prefix is removed only when the text starts with "data:" and contains a comma.
            if (base64.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma > 0)
                base64 = base64.Substring(comma + 1);

            // Invalid Base64 makes Convert.FromBase64String throw a FormatException, which is not
            // caught here.
            byte[] imageBytes = Convert.FromBase64String(base64);

            // 确保目录存在
            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                // Creates missing parent folders. Nothing happens when they already exist.
                Directory.CreateDirectory(directory);
            }

            // Any existing file at the path is overwritten.
            File.WriteAllBytes(filePath, imageBytes);
        }
    }
}
