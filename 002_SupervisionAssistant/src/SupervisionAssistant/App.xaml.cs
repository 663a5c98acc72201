/*
 * Runs the WPF client's startup sequence. Start logs, checks the FIPS registry policy, and can run
 * an upgrade window. It then syncs the stored version from the upgrade config and, unless a
 * restart was requested, registers the URL protocol and the Word add-in before showing MainWindow.
 * Steps that need administrator rights and lack them set the static Need* flags and NeedToRestart,
 * then call Shutdown(). Start reads NeedToRestart to skip building the main window. Versions are
 * read from XML configs under the base directory, and "0" stands for "unknown".
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using Log4cb;
using PRILATO.Common.Utils;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.AccessControl;
using System.IO;
using NetOffice.WordApi;
using System.Text;
using System.Runtime.CompilerServices;

namespace SupervisionAssistant
{
	/// <summary>
	/// App.xaml 的交互逻辑
	/// </summary>
	public partial class App
	{
		public static Log4cbHelper LogHelper;
		/// <summary>
		/// Set together with Shutdown() whenever a step cannot finish in this process; Start checks
		/// it after the upgrade and FIPS steps to decide whether to run MainWindow.
		/// </summary>
		public static bool NeedToRestart;
		public static bool NeedRegisterAddin;
		public static bool NeedRegisterProtocol;
		public static bool NeedUpgrade;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Start(bool upgrade = false)
		{
			App.LogHelper = new Log4cbHelper("PRILATOClient", null);
			ApplicationHelper.RegisterAppDomainExceptionHandler(LogHelper);
			LogHelper.LogDebugMsg("App 启动，升级标识：{0}", new object[]
			{
				upgrade
			});
			// A false result means the policy is on, the user is not an administrator, and
			// shutdown was already requested, so the upgrade is skipped.
			if (TryEnableFIPS())
			{
				if (upgrade && NeedToUpgrade())
				{
					// Keeps the application alive while the upgrade window opens and closes, since
					// no main window exists yet.
					ShutdownMode = ShutdownMode.OnExplicitShutdown;
					InitializeComponent();
					GarteLix.RunningWordProcesses.Start();
					UpgradeUtilities.UpgradeReport upgradeReport = new UpgradeUtilities.UpgradeWindow().StartUpgrade();
					App.LogHelper.LogDebugMsg(upgradeReport.Result.ToString(), new object[0]);
					// NoNeedToUpgrade and Cancel fall through to the normal start; only
					// NeedReRegisterAddIn forces a restart, and only UpgradeSucceed rewrites the
					// version here.
					if (upgradeReport.Result != UpgradeUtilities.UpgradeResult.NoNeedToUpgrade && upgradeReport.Result != UpgradeUtilities.UpgradeResult.Cancel)
					{
						if (upgradeReport.Result == UpgradeUtilities.UpgradeResult.NeedReRegisterAddIn)
						{
							NeedRegisterAddin = true;
							NeedToRestart = true;
							Shutdown();
						}
						else
						{
							if (upgradeReport.Result == UpgradeUtilities.UpgradeResult.UpgradeSucceed)
							{
								UpdateVersion();
							}
						}
					}
				}
			}
			// Runs on every path, including after a restart was requested, so AppConfig.config
			// follows the upgrade config's BuildVersion.
			UpdateVersion();
			if (!NeedToRestart)
			{
				InitializeComponent();
				Init();
				MainWindow win = new MainWindow();
				Run(win);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateVersion()
		{
			string appVersion = App.GetAppVersion("AppConfig.config", "appSettings/add[@key='AppVersion']");
			string appVersion2 = App.GetAppVersion("Upgrade/UpgradeConfig.config", "appSettings/add[@key='BuildVersion']");
			// Skipped when the build version is "0", the value GetAppVersion returns for a missing
			// file, node or failed read. Example: AppVersion "1.2" and BuildVersion "1.3" rewrites
			// AppConfig.config to "1.3".
			if (appVersion != appVersion2 && appVersion2 != "0")
			{
				SetVersionAfterUpgrade(appVersion2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool TryEnableFIPS()
		{
			// Returns true (continue) when the value is absent, is 0, or was reset to 0. Returns
			// false only when it is set and the process is not elevated. Read or write errors are
			// logged and also give true.
			try
			{
				object obj = Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Lsa\\FipsAlgorithmPolicy", "Enabled", null);
				if (obj == null)
				{
					return true;
				}
				// Assumes a DWORD value; any other type throws and is handled by the catch below
				// as "continue".
				if ((int)obj == 0)
				{
					return true;
				}
				if (ApplicationHelper.IsAdministrator())
				{
					Registry.SetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Lsa\\FipsAlgorithmPolicy", "Enabled", 0);
					return true;
				}
				NeedToRestart = true;
				Shutdown();
				return false;
			}
			catch (Exception e)
			{
				LogHelper.LogErrMsg(e);
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool NeedToUpgrade()
		{
			return GetUpgradeEnabledFromConfig();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool GetUpgradeEnabledFromConfig()
		{
			string text = Path.Combine(DllPathHelper.GetDllLocation(), "Upgrade/UpgradeConfig.config");
			bool result = false;
			if (File.Exists(text))
			{
				try
				{
					// Matches the raw text rather than parsing XML, so only an exact `<add
					// key="UpgradeEnabled" value="..."/>` form (any case, flexible spacing)
					// counts.
					Match match = Regex.Match(File.ReadAllText(text, Encoding.UTF8), "<add\\s*key\\s*=\\s*\"UpgradeEnabled\"\\s*value\\s*=\\s*\"([^\"]*)\"\\s*/>", RegexOptions.IgnoreCase);
					if (match.Success)
					{
						// bool.Parse accepts only "true"/"false" in any case; anything else throws
						// and yields false.
						return bool.Parse(match.Groups[1].Value);
					}
					return result;
				}
				catch
				{
					return result;
				}
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetAppVersion(string filename, string nodepath)
		{
			// Resolved against the AppDomain base directory, while GetUpgradeEnabledFromConfig
			// resolves the same upgrade config against the DLL location.
			string text = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename);
			if (File.Exists(text))
			{
				try
				{
					System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
					// Stops the loader from fetching external DTDs or entities referenced by the
					// file.
					xmlDocument.XmlResolver = null;
					xmlDocument.Load(text);
					// The XPath is absolute, so the root element must be <config>. For example,
					// nodepath "appSettings/add[@key='AppVersion']" selects
					// /config/appSettings/add[@key='AppVersion'].
					System.Xml.XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode("/config/" + nodepath);
					if (xmlNode != null)
					{
						string text2 = null;
						try
						{
							// A node without a "value" attribute throws NullReferenceException
							// here, and the element's text is used instead.
							text2 = xmlNode.Attributes["value"].Value;
						}
						catch
						{
							text2 = xmlNode.InnerText;
						}
						App.LogHelper.LogInfoMsg("获取当前程序版本号：{0}", new object[]
						{
							text2
						});
						return text2;
					}
				}
				catch (Exception ex)
				{
					// A malformed file shows the message and then falls through to return "0".
					ShowMessage(ex.Message);
				}
			}
			return "0";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetVersionAfterUpgrade(string version)
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppConfig.config");
			// Replaces the whole file with a single AppVersion entry, so any other settings in
			// AppConfig.config are lost. Write failures are silently ignored.
			string contents = string.Format("<?xml version=\"1.0\"?>\r\n\r\n<config>\r\n  <appSettings>\r\n    <add key=\"AppVersion\" value=\"{0}\" />\r\n  </appSettings>\r\n</config>", version);
			try
			{
				File.WriteAllText(path, contents, Encoding.UTF8);
			}
			catch
			{
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsRegisterFlagExist()
		{
			return File.Exists(Path.Combine(DllPathHelper.GetDllLocation(), "RegisterSwitch"));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TryRegisterProtocol()
		{
			// Writing happens only when a check fails. Without elevation, the registration is
			// deferred to a restart.
			if (this.IsProtocolRegistered())
			{
				return;
			}
			if (ApplicationHelper.IsAdministrator())
			{
				try
				{
					this.RegisterProtocol();
					return;
				}
				catch (Exception e)
				{
					App.LogHelper.LogErrMsg(e);
					MessageBox.Show("注册URL打开方式失败。");
					return;
				}
			}
			App.NeedRegisterProtocol = true;
			App.NeedToRestart = true;
			this.Shutdown();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsProtocolRegistered()
		{
			// Every expected value is built from the running executable's full path, so moving the
			// executable makes the check fail and triggers re-registration.
			string fileName = Process.GetCurrentProcess().MainModule.FileName;
			RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey("PRILATOClient");
			if (registryKey == null)
			{
				return false;
			}
			// The default value must be exactly "URL:PRILATO"; the other checks compare
			// case-insensitively.
			if (((registryKey.GetValue("") as string) ?? "") != "URL:PRILATO")
			{
				return false;
			}
			if (!string.Equals(registryKey.GetValue("URL Protocol") as string, fileName, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			RegistryKey registryKey2 = registryKey.OpenSubKey("DefaultIcon");
			if (registryKey2 == null)
			{
				return false;
			}
			// The icon entry has the form "<exe>,1", and the command has the form "\"<exe>\"
			// \"%1\"", which matches what RegisterProtocol writes.
			if (!string.Equals(registryKey2.GetValue("") as string, string.Format("{0},1", fileName), StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			RegistryKey registryKey3 = registryKey.OpenSubKey("shell");
			if (registryKey3 == null)
			{
				return false;
			}
			RegistryKey registryKey4 = registryKey3.OpenSubKey("open");
			if (registryKey4 == null)
			{
				return false;
			}
			RegistryKey registryKey5 = registryKey4.OpenSubKey("command");
			if (registryKey5 == null)
			{
				return false;
			}
			if (!string.Equals(registryKey5.GetValue("") as string, string.Format("\"{0}\" \"%1\"", fileName), StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RegisterProtocol()
		{
			string fileName = Process.GetCurrentProcess().MainModule.FileName;
			// Opened with write rights because it is written below. Any missing key in the chain
			// is created, so the method repairs partial registrations as well as fresh ones.
			RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey("PRILATOClient", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
			if (registryKey == null)
			{
				registryKey = Registry.ClassesRoot.CreateSubKey("PRILATOClient");
			}
			registryKey.SetValue("", "URL:PRILATO");
			registryKey.SetValue("URL Protocol", fileName);
			RegistryKey registryKey2 = registryKey.OpenSubKey("DefaultIcon", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
			if (registryKey2 == null)
			{
				registryKey2 = registryKey.CreateSubKey("DefaultIcon", RegistryKeyPermissionCheck.ReadWriteSubTree);
			}
			registryKey2.SetValue("", string.Format("{0},1", fileName));
			RegistryKey registryKey3 = registryKey.OpenSubKey("shell", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
			if (registryKey3 == null)
			{
				registryKey3 = registryKey.CreateSubKey("shell", RegistryKeyPermissionCheck.ReadWriteSubTree);
			}
			RegistryKey registryKey4 = registryKey3.OpenSubKey("open", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
			if (registryKey4 == null)
			{
				registryKey4 = registryKey3.CreateSubKey("open", RegistryKeyPermissionCheck.ReadWriteSubTree);
			}
			RegistryKey registryKey5 = registryKey4.OpenSubKey("command", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
			if (registryKey5 == null)
			{
				registryKey5 = registryKey4.CreateSubKey("command", RegistryKeyPermissionCheck.ReadWriteSubTree);
			}
			registryKey5.SetValue("", string.Format("\"{0}\" \"%1\"", fileName));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool TryRegisterAndEnableAddin()
		{
			// The RegisterSwitch file forces an explicit registration, which needs elevation. The
			// file is deleted only after RegisterAddin succeeds, so a failed or deferred attempt
			// retries on the next start.
			if (this.IsRegisterFlagExist())
			{
				if (ApplicationHelper.IsAdministrator())
				{
					try
					{
						this.RegisterAddin();
						try
						{
							File.Delete(Path.Combine(DllPathHelper.GetDllLocation(), "RegisterSwitch"));
						}
						catch (Exception e)
						{
							App.LogHelper.LogErrMsg(e);
						}
						return true;
					}
					catch
					{
						MessageBox.Show("启用Word插件失败。");
						return false;
					}
				}
				App.NeedRegisterAddin = true;
				App.NeedToRestart = true;
				this.Shutdown();
				return false;
			}
			// Without the switch file, a hidden Word instance is started to inspect its COM
			// add-ins. The finally block quits it on every exit path.
			NetOffice.WordApi.Application application = null;
			bool result;
			try
			{
				application = new NetOffice.WordApi.Application();
				application.Visible = false;
				bool flag = App.Is64Bit(application);
				bool flag2 = false;
				string text;
				string text2;
				// The add-in matching Word's bitness is connected and the other one is
				// disconnected, so only one is ever active.
				if (flag)
				{
					text = "PRILATOMiniApp.Connect64";
					text2 = "PRILATOMiniApp.Connect32";
				}
				else
				{
					text = "PRILATOMiniApp.Connect32";
					text2 = "PRILATOMiniApp.Connect64";
				}
				foreach (NetOffice.OfficeApi.COMAddIn cOMAddIn in application.COMAddIns)
				{
					if (cOMAddIn.ProgId == text)
					{
						flag2 = true;
						try
						{
							cOMAddIn.Connect = true;
						}
						catch (Exception ex)
						{
							// A failure to connect the matching add-in ends the method at once
							// with false, and the loop does not continue.
							App.LogHelper.LogErrMsg(ex, "启用Wpstatistic.Connect插件文档失败。", new object[0]);
							result = false;
							return result;
						}
					}
					else
					{
						if (cOMAddIn.ProgId == text2)
						{
							try
							{
								cOMAddIn.Connect = false;
							}
							catch
							{
							}
						}
					}
				}
				// The matching add-in is registered only when Word does not list it at all. An
				// add-in that is listed but fails to connect is not re-registered.
				if (!flag2)
				{
					if (ApplicationHelper.IsAdministrator())
					{
						this.RegisterAddin2(flag);
					}
					else
					{
						App.NeedRegisterAddin = true;
						App.NeedToRestart = true;
						this.Shutdown();
						result = false;
						return result;
					}
				}
				result = true;
				return result;
			}
			catch (Exception exception)
			{
				App.LogHelper.LogErrMsg(exception);
				MessageBox.Show("启用Word插件失败。");
				result = false;
				return result;
			}
			finally
			{
				if (application != null)
				{
					try
					{
						application.Quit();
					}
					catch
					{
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool Is64Bit(NetOffice.WordApi.Application app)
		{
			if (!Environment.Is64BitOperatingSystem)
			{
				return false;
			}
			// The version string is parsed with the invariant culture, so "16.0" reads as 16.
			// Versions at or below 12.0 and 32-bit operating systems are treated as 32-bit.
			if (double.Parse(app.Version, System.Globalization.CultureInfo.InvariantCulture) <= 12.0)
			{
				return false;
			}
			string name = "SOFTWARE\\Microsoft\\Office\\" + app.Version + "\\Common\\InstallRoot";
			using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(name))
			{
				if (registryKey == null)
				{
					return false;
				}
				// Reports 64-bit only when InstallRoot's Path equals this exact folder, compared
				// case-insensitively. Any other install location counts as 32-bit.
				return string.Equals(registryKey.GetValue("Path") as string, "C:\\Program Files\\Microsoft Office\\Office16\\", StringComparison.OrdinalIgnoreCase);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RegisterAddin()
		{
			NetOffice.WordApi.Application application = null;
			try
			{
				application = new NetOffice.WordApi.Application();
				application.Visible = false;
				bool isWord64Bit = App.Is64Bit(application);
				this.RegisterAddin2(isWord64Bit);
			}
			catch (Exception e)
			{
				// Logged and handed on: the caller keeps the switch file and reports the failure.
				App.LogHelper.LogErrMsg(e);
				throw;
			}
			finally
			{
				if (application != null)
				{
					try
					{
						application.Quit();
					}
					catch
					{
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RegisterAddin2(bool isWord64Bit)
		{
			string arg;
			if (isWord64Bit)
			{
				arg = "PRILATOMiniApp.Connect64";
			}
			else
			{
				arg = "PRILATOMiniApp.Connect32";
			}
			// For example, "PRILATOMiniApp.Connect64" becomes PRILATOMiniApp.Connect64.dll in
			// the DLL folder.
			string fileName = Path.Combine(DllPathHelper.GetDllLocation(), arg.Replace('\\', Path.DirectorySeparatorChar).Replace("/", "") + ".dll");
			App.LogHelper.LogInfoMsg("正在启用Word插件：{0}", new object[]
			{
				fileName
			});
			AddinHelper.RegisterAddIn(fileName, isWord64Bit);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Init()
		{
			// Switched from OnExplicitShutdown so that closing MainWindow ends the application.
			// The protocol step runs before the add-in step, and the add-in step runs even if the
			// protocol step requested shutdown.
			ShutdownMode = ShutdownMode.OnMainWindowClose;
			this.TryRegisterProtocol();
			this.TryRegisterAndEnableAddin();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public App()
		{
		}
	}
}
