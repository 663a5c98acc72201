using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace GarteLix
{
	/// <summary>
	/// Starts or reuses Word, and returns an instance only once the add-in is connected.
	/// </summary>
	internal class WordHelper
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static NetOffice.WordApi.Application StartupWord(bool reuseAppInstance = true)
		{
			// Returns the first running instance at 12.0 or later whose add-in connects. Other
			// running instances are left alone.
			if (reuseAppInstance)
			{
				NetOffice.WordApi.Application[] activeInstances = NetOffice.WordApi.Application.GetActiveInstances();
				if (activeInstances != null && activeInstances.Length > 0)
				{
					foreach (NetOffice.WordApi.Application application in activeInstances)
					{
						if (double.Parse(application.Version, CultureInfo.InvariantCulture) >= 12.0)
						{
							WordHelper.EnableAddIn(application.Version);
							if (WordHelper.IsAddInConnected(application))
							{
								return application;
							}
						}
					}
				}
			}
			try
			{
				NetOffice.WordApi.Application application;
				application = new NetOffice.WordApi.Application();
				// An instance below 12.0, or one without the add-in, is quit before the
				// install-folder fallback runs.
				if (double.Parse(application.Version, CultureInfo.InvariantCulture) < 12.0)
				{
					application.Quit();
					App.LogHelper.LogWarnMsg(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29890), new object[0]);
					application = null;
				}
				else
				{
					WordHelper.EnableAddIn(application.Version);
					if (WordHelper.IsAddInConnected(application))
					{
						return application;
					}
					application.Quit();
					App.LogHelper.LogWarnMsg(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29914), new object[0]);
					application = null;
				}
				string version = null;
				string officeInstallPath = WinHelper.GetOfficeInstallPath(out version);
				if (!string.IsNullOrEmpty(officeInstallPath))
				{
					string text = Path.Combine(officeInstallPath, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29964));
					if (System.IO.File.Exists(text))
					{
						// Here EnableAddIn gets the mapped version string, while the other calls
						// pass application.Version.
						WordHelper.EnableAddIn(WinHelper.GetMappedOfficeVersion(version));
						Process process = Process.Start(text);
						if (process != null)
						{
							process.WaitForInputIdle();
						}
						NetOffice.WordApi.Application application3 = NetOffice.WordApi.Application.GetActiveInstance(false);
						if (application3 != null && double.Parse(application3.Version, CultureInfo.InvariantCulture) >= 12.0 && WordHelper.IsAddInConnected(application3))
						{
							return application3;
						}
					}
				}
			}
			catch
			{
				// Runs the same install-folder fallback when creating or checking Word throws.
				string version = null;
				string officeInstallPath2 = WinHelper.GetOfficeInstallPath(out version);
				if (!string.IsNullOrEmpty(officeInstallPath2))
				{
					string text2 = Path.Combine(officeInstallPath2, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29964));
					if (System.IO.File.Exists(text2))
					{
						WordHelper.EnableAddIn(WinHelper.GetMappedOfficeVersion(version));
						Process process2 = Process.Start(text2);
						if (process2 != null)
						{
							process2.WaitForInputIdle();
						}
						NetOffice.WordApi.Application application4 = NetOffice.WordApi.Application.GetActiveInstance(false);
						if (application4 != null && double.Parse(application4.Version, CultureInfo.InvariantCulture) >= 12.0 && WordHelper.IsAddInConnected(application4))
						{
							return application4;
						}
					}
				}
			}
			// Null means no path produced Word 12.0 or later with the add-in connected.
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void EnableAddIn(string version)
		{
			// Deletes subkey e8Z2cyNK3(30026) under this per-user path if it exists. Every
			// exception is swallowed, so a failed delete is not reported.
			string text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29778) + version + e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29990);
			if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey(text, false) != null)
			{
				using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(text, true))
				{
					if (registryKey != null)
					{
						try
						{
							if (registryKey.OpenSubKey(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(30026)) != null)
							{
								registryKey.DeleteSubKey(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(30026));
							}
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsAddInConnected(NetOffice.WordApi.Application app)
		{
			string progID;
			try
			{
				progID = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(30056);
				// 64-bit Word is matched against a different ProgId.
				if (WordHelper.Is64Bit(app))
				{
					progID = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(30102);
				}
				foreach (NetOffice.OfficeApi.COMAddIn cOMAddIn in app.COMAddIns)
				{
					if (cOMAddIn.ProgId == progID)
					{
						// Side effect: finding the add-in makes Word visible and connects the
						// add-in.
						if (!app.Visible)
						{
							app.Visible = true;
						}
						if (!cOMAddIn.Connect)
						{
							cOMAddIn.Connect = true;
						}
						// Returns the state Word reports after the assignment, so a refused
						// connect yields false.
						return cOMAddIn.Connect;
					}
				}
			}
			catch (Exception ex)
			{
				if (App.LogHelper != null)
				{
					App.LogHelper.LogErrMsg(ex, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(30148), new object[0]);
				}
			}
			// Reached both when the add-in is not listed and after an exception, so both cases log
			// this error.
			App.LogHelper.LogErrMsg(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(30186), new object[0]);
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool Is64Bit(NetOffice.WordApi.Application app)
		{
			// A 32-bit OS, or version 12.0 and below, is treated as 32-bit without a registry
			// read.
			if (!Environment.Is64BitOperatingSystem)
			{
				return false;
			}
			double num = double.Parse(app.Version, CultureInfo.InvariantCulture);
			if (num <= 12.0)
			{
				return false;
			}
			// Uses the raw app.Version, not the mapped form IsOfficeInstalled puts under the same
			// prefix. A missing key counts as 32-bit.
			string name = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29674) + app.Version + e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(30222);
			using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(name))
			{
				if (registryKey == null)
				{
					return false;
				}
				string value = registryKey.GetValue(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(30242)) as string;
				// Compared case-insensitively with e8Z2cyNK3(30260). A missing or non-string value
				// gives false.
				return string.Equals(value, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(30260), StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
