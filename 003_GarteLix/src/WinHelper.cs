using Microsoft.Win32;
using System.IO;
using System.Runtime.CompilerServices;

namespace GarteLix
{
	/// <summary>
	/// Registry lookups for the Office install folder and the per-user macro project access
	/// setting.
	/// </summary>
	public class WinHelper
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetMappedOfficeVersion(string version)
		{
			// Maps a version string to the key name used in registry paths. e8Z2cyNK3(29424) and
			// e8Z2cyNK3(29448) map to the same key name. Any other input returns e8Z2cyNK3(29460),
			// which IsOfficeInstalled treats as no match.
			if (version == e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29352))
			{
				return e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29364);
			}
			if (version == e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29376))
			{
				return e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29388);
			}
			if (version == e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29400))
			{
				return e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29412);
			}
			if (version == e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29424))
			{
				return e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29436);
			}
			if (version == e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29448))
			{
				return e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29436);
			}
			return e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29460);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetOfficeInstallPath(out string version)
		{
			string result = null;
			// Versions are tried in this fixed order, and the first installed one wins. When none
			// is found, null is returned and version keeps the last value tried; it is not
			// cleared.
			version = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29448);
			if (WinHelper.IsOfficeInstalled(version, ref result))
			{
				return result;
			}
			version = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29400);
			if (WinHelper.IsOfficeInstalled(version, ref result))
			{
				return result;
			}
			version = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29376);
			if (WinHelper.IsOfficeInstalled(version, ref result))
			{
				return result;
			}
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsOfficeInstalled(string version, ref string installDir)
		{
			// installDir is written only on success. When this returns false, the caller's value
			// is kept.
			string mappedOfficeVersion = WinHelper.GetMappedOfficeVersion(version);
			if (mappedOfficeVersion != e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29460))
			{
				RegistryKey localMachine = Registry.LocalMachine;
				// The same lookup runs under two key prefixes, e8Z2cyNK3(29474) and then
				// e8Z2cyNK3(29674). A hit under the first skips the second.
				using (RegistryKey registryKey = localMachine.OpenSubKey(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29474) + mappedOfficeVersion + e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29530)))
				{
					// A key counts only if value e8Z2cyNK3(29572) is present. The folder stored on
					// the e8Z2cyNK3(29600) subkey is preferred over the one stored on this key.
					if (registryKey != null && registryKey.GetValue(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29572)) != null)
					{
						string text = null;
						using (RegistryKey registryKey2 = localMachine.OpenSubKey(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29474) + mappedOfficeVersion + e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29600)))
						{
							if (registryKey2 != null)
							{
								text = (registryKey2.GetValue(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29640)) as string);
								// A folder is accepted only if it is non-empty and holds the file
								// named by e8Z2cyNK3(29652). A path that fails this falls through
								// to the next candidate.
								if (!string.IsNullOrEmpty(text) && File.Exists(Path.Combine(text, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29652))))
								{
									installDir = text;
									return true;
								}
							}
						}
						text = (registryKey.GetValue(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29640)) as string);
						if (!string.IsNullOrEmpty(text) && File.Exists(Path.Combine(text, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29652))))
						{
							installDir = text;
							return true;
						}
					}
				}
				using (RegistryKey registryKey = localMachine.OpenSubKey(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29674) + mappedOfficeVersion + e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29530)))
				{
					if (registryKey != null && registryKey.GetValue(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29572)) != null)
					{
						string text = null;
						using (RegistryKey registryKey3 = localMachine.OpenSubKey(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29674) + mappedOfficeVersion + e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29600)))
						{
							if (registryKey3 != null)
							{
								text = (registryKey3.GetValue(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29640)) as string);
								if (!string.IsNullOrEmpty(text) && File.Exists(Path.Combine(text, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29652))))
								{
									installDir = text;
									return true;
								}
							}
						}
						text = (registryKey.GetValue(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29640)) as string);
						if (!string.IsNullOrEmpty(text) && File.Exists(Path.Combine(text, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29652))))
						{
							installDir = text;
							return true;
						}
					}
				}
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetWordAccessVBOM()
		{
			// Writes 1 for five key names. Three of them are outputs of GetMappedOfficeVersion.
			WinHelper.SetWordAccessVBOM(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29388), 1);
			WinHelper.SetWordAccessVBOM(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29754), 1);
			WinHelper.SetWordAccessVBOM(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29412), 1);
			WinHelper.SetWordAccessVBOM(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29436), 1);
			WinHelper.SetWordAccessVBOM(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29766), 1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int SetWordAccessVBOM(string version, int value)
		{
			// Returns the value found before any write, or 0 if the key or value is missing.
			int result = 0;
			RegistryKey currentUser = Registry.CurrentUser;
			using (RegistryKey registryKey = currentUser.OpenSubKey(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29778) + version + e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29834), false))
			{
				if (registryKey != null)
				{
					result = (int)registryKey.GetValue(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29866), 0, RegistryValueOptions.None);
				}
			}
			// Writes only when the stored value differs. CreateSubKey creates the path under HKCU
			// if it is absent.
			if (result != value)
			{
				using (RegistryKey registryKey2 = currentUser.CreateSubKey(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29778) + version + e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29834)))
				{
					registryKey2.SetValue(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(29866), value);
				}
			}
			return result;
		}
	}
}
