/*
 * Creates a Windows .lnk shortcut through the Windows Script Host COM shell object, filling in
 * target, arguments, window style, working directory, description and icon before saving it. When
 * elevation is requested, it then patches one byte of the saved file.
 */
using IWshRuntimeLibrary;
using System;
using System.IO;

namespace SupervisionAssistant
{
    public class ShortcutCreator
    {
        /// <summary>
        /// 创建快捷方式
        /// </summary>
        /// <param name="directory">快捷方式存放的地址</param>
        /// <param name="shortcutName">快捷方式名称，后缀".lnk"</param>
        /// <param name="targetPath">快捷方式指向的程序目标地址</param>
        /// <param name="startPara">程序启动执行的参数</param>
        /// <param name="runAsAdmin">是否以管理员身份启动</param>
        /// <param name="description">快捷方式描述</param>
        public static void CreateShortcut(string directory, string shortcutName, string targetPath,
            string startPara = null, bool runAsAdmin = false, string description = null, string iconLocation = null)
        {
            // The folder is created on demand so that Save has somewhere to write, and
            // CreateDirectory also builds any missing parent folders.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // The extension is appended here, so callers pass a bare name: "Tool" becomes
            // "Tool.lnk".
            string shortcutPath = Path.Combine(directory, string.Format("{0}.lnk", shortcutName));//快捷方式的路径
            WshShell shell = (WshShell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);

            //设置快捷方式的目标所在的位置(源程序完整路径) 
            shortcut.TargetPath = targetPath;
            shortcut.Arguments = startPara;
            shortcut.WindowStyle = 1; //目标应用程序的窗口状态，1为正常窗口
            // The working directory is the target's folder, so C:\App\run.exe gives C:\App.
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath); //应用程序的工作目录 当一个应用程序的熟悉依赖另一些应用程序时，必须设置工作目录 
            shortcut.Description = description;
            // A null or blank icon falls back to the target, which shows the program's own icon.
            shortcut.IconLocation = string.IsNullOrWhiteSpace(iconLocation) ? targetPath : iconLocation;
            shortcut.Save();

            if (runAsAdmin)
            {
                // This must run after Save, because it edits the file that Save wrote. The byte at
                // offset 0x15 is overwritten whole with 0x22.
                using (FileStream fsShortCut = new FileStream(shortcutPath, FileMode.Open, FileAccess.ReadWrite))
                {
                    fsShortCut.Seek(0x15, SeekOrigin.Begin);
                    fsShortCut.WriteByte(0x22);
                }
            }
        }
    }
}
