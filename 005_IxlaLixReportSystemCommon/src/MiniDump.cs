/*
 * Writes a snapshot of the current process to a file by passing the file's native handle to
 * MiniDumpWriteDump from dbghelp.dll. Dump makes sure the target directory exists, then creates or
 * overwrites the file. It closes the file whether or not the native call throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IxlaLix.ReportSystem.Common
{
	public class MiniDump
	{
		internal enum MINIDUMP_TYPE
		{
			MiniDumpNormal = 0,
			MiniDumpWithDataSegs = 1,
			MiniDumpWithFullMemory = 2,
			MiniDumpWithHandleData = 4,
			MiniDumpFilterMemory = 8,
			MiniDumpScanMemory = 0x10,
			MiniDumpWithUnloadedModules = 0x20,
			MiniDumpWithIndirectlyReferencedMemory = 0x40,
			MiniDumpFilterModulePaths = 0x80,
			MiniDumpWithProcessThreadData = 0x100,
			MiniDumpWithPrivateReadWriteMemory = 0x200,
			MiniDumpWithoutOptionalData = 0x400,
			MiniDumpWithFullMemoryInfo = 0x800,
			MiniDumpWithThreadInfo = 0x1000,
			MiniDumpWithCodeSegs = 0x2000
		}

		[DllImport("dbghelp.dll")]
		private static extern bool MiniDumpWriteDump(IntPtr hProcess, Int32 ProcessId, IntPtr hFile, MINIDUMP_TYPE DumpType, IntPtr ExceptionParam, IntPtr UserStreamParam, IntPtr CallackParam);

		/// <summary>
		/// 生成进程快照
		/// </summary>
		/// <param name="filePath">生成的文件名</param>
		public static void Dump(string filePath)
		{
			// Calling GetFullPath first means a bare file name still yields a directory to check,
			// namely the current one.
			string dir = Path.GetDirectoryName(Path.GetFullPath(filePath));
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
			FileStream fs = File.Open(filePath, FileMode.Create);
			try
			{
				Process process = Process.GetCurrentProcess();
				// This flag adds memory that locals and stack data point to on top of a normal
				// dump. The FileStream must stay open during the call because its handle is passed
				// as a raw IntPtr.
				MiniDumpWriteDump(process.Handle, process.Id, fs.SafeFileHandle.DangerousGetHandle(), MINIDUMP_TYPE.MiniDumpWithIndirectlyReferencedMemory, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			}
			finally
			{
				fs.Close();
			}
		}
	}
}
