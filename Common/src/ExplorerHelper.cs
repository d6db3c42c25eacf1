/*
 * Runs work while the Windows shell process is stopped, then brings the shell back.
 * RunWithoutExplorer reads the Winlogon AutoRestartShell flag and turns it off so Windows does not
 * relaunch the shell. It then kills the explorer processes, runs the action, writes the saved flag
 * back and makes sure a shell is running again. The flag is read and written in both the 32-bit
 * and 64-bit registry views of the local machine hive, so writing it needs administrator rights.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace Common
{
	public class ExplorerHelper
	{

		public void RunWithoutExplorer(Action action)
		{
			// See if the explorer is automatically restarted by windows, if this is running, it will restart the explorer after we kill it
			bool explorerIsAutoRestarting = ExplorerIsAutoRestarting();
			// Must come before KillExplorer, because with auto-restart still on Windows would
			// start a new shell while the action runs.
			ToggleExplorerAutoRestart(false);

			KillExplorer();

				try
				{
					// Exceptions from the action are caught so that a failing action still gets
					// the flag restored and the shell restarted.
					action();
				}
				catch (Exception e)
				{
					LogError("Running action without explorer failed", e);
				}
	
			//Enable explorer Autorestart again

			ToggleExplorerAutoRestart(explorerIsAutoRestarting);

			// Ensure we restart explorer
			EnsureExplorerIsRunning();
		}

		public void RestartExplorer()
		{
			KillExplorer();
			EnsureExplorerIsRunning();
		}

		public void KillExplorer()
		{
			try
			{
				Process[] localByName = Process.GetProcessesByName("explorer");
				// The first process that cannot be killed ends the loop through the catch below,
				// and any later ones are left running.
				foreach (Process p in localByName)
				{
					Log("Killing explorer process");
					p.Kill();
				}
			}
			catch (Exception e)
			{
				LogError("Could not kill explorer process", e);
			}
		}

		private void Log(string message)
		{
		}

		private void LogError(string message, Exception e)
		{
		}

		private void ToggleExplorerAutoRestart(bool enabled)
		{
			using (RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			{
				using (RegistryKey regkeysub = regKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", true))
					regkeysub?.SetValue("AutoRestartShell", enabled ? 1 : 0);
			}

			using (RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			{
				using (RegistryKey regkeysub = regKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", true))
					regkeysub?.SetValue("AutoRestartShell", enabled ? 1 : 0);
			}
		}

		private bool ExplorerIsAutoRestarting()
		{
			bool isAutoRestarting = false;

			using (RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			{
				using (RegistryKey regkeysub = regKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon"))
				{
					if (regkeysub != null)
					{
						int val = (int)regkeysub.GetValue("AutoRestartShell", 0);
						isAutoRestarting = val == 1;
					}
				}
			}

			using (RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			{
				using (RegistryKey regkeysub = regKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon"))
				{
					if (regkeysub != null)
					{
						int val = (int)regkeysub.GetValue("AutoRestartShell", 0);
						// The two views are combined with OR, so the result is true when either
						// registry view holds 1.
						isAutoRestarting |= val == 1;
					}
				}
			}
			return isAutoRestarting;
		}

		public void EnsureExplorerIsRunning()
		{
			string windowsPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
			string explorerPath = Path.Combine(windowsPath, "explorer.exe");

			var explorerStart = new ProcessStartInfo(explorerPath) { UseShellExecute = true };

			try
			{
				// Four checks half a second apart give Windows up to two seconds to restart the
				// shell itself before one is launched here.
				int timeout = 4;
				while (timeout > 0)
				{
					// Give windows some time to start the explorer again
					Thread.Sleep(500);
					Log($"Checking if explorer is running: {timeout}");
					if (ExplorerIsRunning())
					{
						return;
					}
					timeout--;
				}
				Process.Start(explorerStart);
				if (ExplorerIsRunning())
				{
					Log("Explorer is running in the end");
				}
				else
				{
					Log("Explorer still not running in the end");
				}
			}
			catch (Exception e)
			{
				LogError("Could not |check if explorer running| or |start explorer process|", e);
				// A failed check or start still ends with one more launch attempt, and an
				// exception from that attempt leaves this method.
				Process.Start(explorerStart);
			}
		}

		private bool ExplorerIsRunning()
		{
			Process[] localByName = Process.GetProcessesByName("explorer");
			return localByName.Any();
		}
	}
}
