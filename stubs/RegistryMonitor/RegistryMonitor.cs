// Stand-in for the RegistryMonitor library (a Windows registry key watcher), which does not exist here.
// One type for the three namespace spellings of the callers (RegistryUtils, RegistryWatcher,
// RegistryWatcherLibrary): they name it RegistryUtils.RegistryMonitor, directly or by a using alias.
// It polls the key and raises RegChanged when the key's values or subkeys change.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace RegistryUtils
{
	public class RegistryMonitor : IDisposable
	{
		private const int PollingIntervalMs = 500;

		private readonly RegistryKey hive;
		private readonly string subKey;
		private readonly bool watchSubtree;
		private Timer timer;
		private string snapshot;

		public event EventHandler RegChanged;

		public event ErrorEventHandler Error;

		/// <summary>
		/// name is the full key path, starting with its hive, e.g. HKEY_CURRENT_USER\SOFTWARE\X.
		/// </summary>
		public RegistryMonitor(string name, bool watchSubtree)
		{
			var parts = name.Split(new[] { '\\' }, 2);
			hive = parts[0] == "HKEY_LOCAL_MACHINE" ? Registry.LocalMachine : Registry.CurrentUser;
			// Without a trailing separator the path names the same key object as the writers' in this process.
			subKey = parts.Length > 1 ? parts[1].TrimEnd('\\') : string.Empty;
			this.watchSubtree = watchSubtree;
		}

		public void Start()
		{
			if (timer != null)
				return;
			snapshot = ReadKey();
			timer = new Timer(Poll, null, PollingIntervalMs, PollingIntervalMs);
		}

		public void Dispose()
		{
			timer?.Dispose();
			timer = null;
		}

		private void Poll(object state)
		{
			try
			{
				var current = ReadKey();
				if (current == snapshot)
					return;
				snapshot = current;
				RegChanged?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception e)
			{
				Error?.Invoke(this, new ErrorEventArgs(e));
			}
		}

		/// <summary>
		/// A text of the key's values and subkey names (and, watching the subtree, of the subkeys'
		/// contents); a missing key reads as an empty text.
		/// </summary>
		private string ReadKey()
		{
			using (var key = hive.OpenSubKey(subKey))
			{
				var text = new StringBuilder();
				AppendKey(text, key);
				return text.ToString();
			}
		}

		private void AppendKey(StringBuilder text, RegistryKey key)
		{
			if (key == null)
				return;
			foreach (var valueName in key.GetValueNames().OrderBy(n => n))
			{
				var value = key.GetValue(valueName);
				var values = value as Array;
				text.Append(valueName).Append('=')
					.Append(values != null ? string.Join(",", values.Cast<object>()) : value).Append('\n');
			}
			foreach (var subKeyName in key.GetSubKeyNames().OrderBy(n => n))
			{
				text.Append('[').Append(subKeyName).Append("]\n");
				if (watchSubtree)
				{
					using (var child = key.OpenSubKey(subKeyName))
						AppendKey(text, child);
				}
			}
		}
	}
}
