/*
 * Decides whether a Word document can be exported to PDF, and returns false only when an actual
 * export attempt fails. When the hosting application reports version "16.0", it gathers one string
 * value from each subkey of two LocalMachine registry keys. The key paths and the value name are
 * decrypted at runtime by StringCipher.Decrypt. If no gathered entry contains "WORD" or "WPS", it
 * exports to a temporary file and returns whether that worked; every other case returns true
 * without exporting.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using NetOffice.WordApi;
using XBRLKernel;
using NetOffice.WordApi.Enums;

namespace GarteLix.Addin
{
    class PdfHotfixCheck
    {
        /// <summary>
        /// 检查Pdf补丁包
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckPdfHotfix(Document wordDoc)
        {
            //如果word版本为16，检查Pdf补丁包是否已经安装，如果没有安装就进行导出检查有没有抛出异常
            if (wordDoc.Application.Version == "16.0")
            {
                List<string> softwares = GetInstalledSoftwares();
                // ToUpper makes the test case-insensitive and the substrings may appear anywhere,
                // so a single matching entry among all collected ones is enough to skip the
                // export.
                bool isContainsword = softwares.Any(i => i.ToUpper().Contains("WORD") || i.ToUpper().Contains("WPS"));
                if (!isContainsword)
                {
                    return TrySaveTempPdf(wordDoc);
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// 获取已安装轫件列表
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<string> GetInstalledSoftwares()
        {
            List<string> rtn = new List<string>();

            RegistryKey _rgU = Registry.LocalMachine.OpenSubKey(StringCipher.Decrypt("3Q1iSruRHWRb2EVr2sgdPR89rZptZZGJA57f8JBfO052zJQt59SqslwuJ1gAvcBgu2J0CNUBG8MfABWBRYgjyQ=="));//64位系统读取的路径
            RegistryKey _zRgU = Registry.LocalMachine.OpenSubKey(StringCipher.Decrypt("3Q1iSruRHWRb2EVr2sgdPR89rZptZZGJA57f8JBfO0518XdWkzDcnDZuBd81v1dngfls61T7V8jQ68eNvcrie6cRfotpWPNnrfNFHz3XN08PnVmYhPLuKRU8pz+O5j8hj5OqLkIwold+IkU8f2yOq2J+7Y/7c6aJoI1yKzIQvQ85gVcT9MVK30DoJuvC1nbKyVUJz3I8JMpnO53l+UWGgUrGAKdtO40LlrH0bIKWY8TkNOeQAdkFNPHCo+8hjpxL1ViMg5yyOT9tEABShGqfRISgRFGVU9XmEf+Ro3SBqEziO2KabIBNspfUoNxwwuPOATXY0/PbEr6Y4Snid1kRaW60MYGxaBl/9ah++UrTqn6BFTQUCynWOP69koKiLKyEvsNLQgSIlmLhYbOiB6D7Sf99mzJHvTiZVnBqS+PlTmw="));//32位系统读取的路径

            // Both keys append to the same list; duplicate entries are kept, and a key that could
            // not be opened adds nothing.
            GetInstalledSoftwares(rtn, _rgU);
            GetInstalledSoftwares(rtn, _zRgU);

            return rtn;
        }

        /// <summary>
        /// 获取已安装轫件列表
        /// </summary>
        /// <param name="rtn"></param>
        /// <param name="pregkey"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetInstalledSoftwares(List<string> rtn, RegistryKey pregkey)
        {
            // OpenSubKey returns null for a missing key, and this guard lets the caller pass
            // either result straight in.
            if (pregkey == null)
                return;

            //获取指定注册表下一级子项目名称组
            foreach (string subkey in pregkey.GetSubKeyNames())
            {
                // A subkey without the value makes GetValue return null and ToString throw; the
                // empty catch drops that subkey and continues with the next.
                try
                {
                    RegistryKey _subregkey = pregkey.OpenSubKey(subkey);

                    string _disvalue = _subregkey.GetValue(StringCipher.Decrypt("yRSvLkLU+DOGww1p2YVDoeX+8RmD6/O+")).ToString();
                    rtn.Add(_disvalue);
                }
                catch { }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TrySaveTempPdf(Document wordDoc)
        {
            string tempPath = System.IO.Path.GetTempFileName();

            try
            {
                wordDoc.ExportAsFixedFormat(tempPath, WdExportFormat.wdExportFormatPDF);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
