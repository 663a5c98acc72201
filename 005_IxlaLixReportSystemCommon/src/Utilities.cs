/*
 * Computes a file's MD5 hash as lowercase hex, two characters per byte, so the result is 32
 * characters long; for example, a byte 0x0A becomes "0a".
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace IxlaLix.ReportSystem.Common
{
	public class Utilities
	{
	    [MethodImpl(MethodImplOptions.NoInlining)]
	    public static string GetMD5HashFromFile(string fileName)
		{
			using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				try
				{
					MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
					byte[] retVal = md5.ComputeHash(file);
					file.Close();

					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < retVal.Length; i++)
					{
						sb.Append(retVal[i].ToString("x2"));
					}
					return sb.ToString();
				}
				catch (Exception ex)
				{
					// Errors thrown while hashing are rethrown as a plain Exception that keeps
					// only the original message. Opening the file happens before the try block, so
					// failures there are not wrapped.
					throw new Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
				}
			}
		}
	}
}
