/*
 * Keeps one shortcut command per key string, binds each command's key sequences in the host
 * application through Application.OnKey using that key as the procedure name, and stores the
 * sequence list in settings under "ShortcutKeys_" plus the key. UpdateShortcut creates or updates
 * a command, adds a numeric-keypad twin when the shortcut ends in a digit, binds every sequence
 * and raises ShortcutChanged. ClearShortcut unbinds by passing Type.Missing, which restores the
 * host's default for that sequence. KeyMapper converts between OnKey notation and a display form.
 */
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;

namespace JalbeVex.CommonForExcelAddins.Utilities;

using FormulaEvaluation;
using System;
using System.Collections.Generic;
using System.Linq;
using JalbeVex.Common;
using JalbeVex.CommonForExcelAddins.Forms;

public sealed class ShortcutUtility : DisposableEx
{
	/// <summary>
	/// Raised after UpdateShortcut or ClearShortcut changes a command, passing the affected
	/// command.
	/// </summary>
	public delegate void ShortcutChangedHandler(ShortcutCommand shortcutCommand);

	/// <summary>
	/// Lookups use SingleOrDefault, so two commands with the same key would make UpdateShortcut
	/// throw; UpdateShortcut adds a command only when none with that key exists.
	/// </summary>
	public List<ShortcutCommand> Commands = new System.Collections.Generic.List<ShortcutCommand>();

	public ShortcutUtility.ShortcutChangedHandler ShortcutChanged;

	/// <summary>
	/// The list is set to null, so no other member may be called after disposal.
	/// </summary>
	public override void DisposeManagedResources()
	{
		foreach (ShortcutCommand current in this.Commands)
		{
			current.Dispose();
		}
		this.Commands.Clear();
		this.Commands = null;
	}

	public override void DisposeNativeResources()
	{
	}

	/// <summary>
	/// For a new command the constructor persists the key list; for an existing one SetKeys does,
	/// and in both cases this happens before the keypad twin is appended, so the stored setting
	/// holds only the typed shortcut.
	/// </summary>
	public void UpdateShortcut(string key, string text, string description, string shortcut)
	{
		ShortcutUtility.KeyFilter filter = new ShortcutUtility.KeyFilter();
		filter.key = key;
		ShortcutUtility.ShortcutCommand shortcutCommand = this.Commands.SingleOrDefault((ShortcutUtility.ShortcutCommand command) => command.GetKey() == filter.key);
		System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
		if (!string.IsNullOrWhiteSpace(shortcut))
		{
			list.Add(shortcut);
		}
		if (shortcutCommand == null)
		{
			shortcutCommand = new ShortcutUtility.ShortcutCommand(filter.key, text, description, list);
			this.Commands.Add(shortcutCommand);
		}
		else
		{
			shortcutCommand.SetKey(filter.key);
			shortcutCommand.SetKeys(list);
			shortcutCommand.Text = text;
			shortcutCommand.Description = description;
		}
		// With "^1", NumPad0 is 96, so the twin is "^{97}" and both sequences end up bound.
		string numPadShortcut = ShortcutUtility.GetNumPadShortcut(shortcut);
		if (numPadShortcut != null)
		{
			shortcutCommand.GetKeys().Add(numPadShortcut);
		}
		if (!string.IsNullOrWhiteSpace(shortcut))
		{
			// Each bind failure is swallowed so one rejected sequence does not stop the rest; a
			// blank shortcut leaves an empty list and skips binding.
			using (List<string>.Enumerator enumerator = shortcutCommand.GetKeys().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string current = enumerator.Current;
					try
					{
						ServiceLocator.GetHost().App.OnKey(current, filter.key.ToString());
					}
					catch
					{
					}
				}
			}
		}
		if (this.ShortcutChanged != null)
		{
			this.ShortcutChanged(shortcutCommand);
		}
	}

	/// <summary>
	/// Returns null for a blank shortcut or one not ending in a digit.
	/// </summary>
	private static string GetNumPadShortcut(string shortcut)
	{
		if (string.IsNullOrWhiteSpace(shortcut))
		{
			return null;
		}
		char c = Enumerable.Last<char>(shortcut);
		if (char.IsNumber(c))
		{
			int digit = int.Parse(c.ToString());
			int keyCode = (int)Keys.NumPad0 + digit;
			// The format's doubled braces yield literal braces around the virtual-key number.
			return shortcut.Substring(0, shortcut.Length - 1) + string.Format("{{{0}}}", keyCode);
		}
		return null;
	}

	public void ClearShortcut(string key)
	{
		ShortcutUtility.KeyClearFilter filter = new ShortcutUtility.KeyClearFilter();
		filter.key = key;
		// ToList takes a snapshot of the matches before their key lists are cleared.
		foreach (ShortcutUtility.ShortcutCommand current in Enumerable.ToList<ShortcutUtility.ShortcutCommand>(Enumerable.Where<ShortcutUtility.ShortcutCommand>(this.Commands, (ShortcutUtility.ShortcutCommand command) => command.GetKey() == filter.key)))
		{
			foreach (string boundKey in current.GetKeys())
			{
				// Unlike UpdateShortcut and ReleaseKeys, exceptions from OnKey are not caught
				// here.
				ServiceLocator.GetHost().App.OnKey(boundKey, System.Type.Missing);
			}
			// The list is cleared in place without SetKeys, so the stored setting is not rewritten
			// here.
			current.GetKeys().Clear();
			if (this.ShortcutChanged != null)
			{
				this.ShortcutChanged(current);
			}
		}
	}

	/// <summary>
	/// Resets each given sequence to the host default, ignoring failures; Commands is not changed.
	/// </summary>
	public void ReleaseKeys(System.Collections.Generic.List<string> keys)
	{
		foreach (string current in keys)
		{
			try
			{
				ServiceLocator.GetHost().App.OnKey(current, System.Type.Missing);
			}
			catch
			{
			}
		}
	}

	public void ShowFormShortcutManager()
	{
		new FormShortcutManager(this).ShowDialog();
	}

	public static class KeyMapper
	{
		private static System.Collections.Generic.Dictionary<Keys, string> keyNames;

		/// <summary>
		/// Braces are stripped before the modifiers are replaced, or the braces of the inserted
		/// "{CTRL}" would be removed again; e.g. "^{F5}" becomes "^F5" and then "{CTRL}F5", and "["
		/// becomes "{[}".
		/// </summary>
		public static string EscapeKeys(string keys)
		{
			if (string.IsNullOrWhiteSpace(keys))
			{
				return keys;
			}
			return keys.Replace("{", "").Replace("}", "").Replace("^", "{CTRL}").Replace("+", "{SHIFT}")
				.Replace("%", "{ALT}")
				.Replace("{107}", "{+}")
				.Replace("[", "{[}")
				.Replace("]", "{]}");
		}

		public static string UnescapeKeys(string keys)
		{
			// Turns display modifiers back into OnKey symbols, e.g. "{CTRL}{SHIFT}a" gives "^+a",
			// and "{+}" back into the plus key's code "{107}".
			return keys.Replace("{CTRL}", "^").Replace("{SHIFT}", "+").Replace("{ALT}", "%").Replace("{+}", "{107}");
		}

		/// <summary>
		/// Builds the table lazily on first call and caches it; there is no locking around the
		/// check. Top-row and keypad digits map to the same character, Return maps to "~", and
		/// Clear and OemClear share "{CLEAR}".
		/// </summary>
		public static System.Collections.Generic.Dictionary<Keys, string> GetKeyNames()
		{
			if (ShortcutUtility.KeyMapper.keyNames == null)
			{
				ShortcutUtility.KeyMapper.keyNames = new System.Collections.Generic.Dictionary<Keys, string>
				{
					{
						Keys.Back, "{BACKSPACE}"
					},
					{
						Keys.Capital, "{CAPSLOCK}"
					},
					{
						Keys.Clear, "{CLEAR}"
					},
					{
						Keys.OemClear, "{CLEAR}"
					},
					{
						Keys.Delete, "{DELETE}"
					},
					{
						Keys.Down, "{DOWN}"
					},
					{
						Keys.End, "{END}"
					},
					{
						Keys.Return, "~"
					},
					{
						Keys.Escape, "{ESCAPE}"
					},
					{
						Keys.Help, "{HELP}"
					},
					{
						Keys.Home, "{HOME}"
					},
					{
						Keys.Insert, "{INSERT}"
					},
					{
						Keys.Left, "{LEFT}"
					},
					{
						Keys.NumLock, "{NUMLOCK}"
					},
					{
						Keys.Next, "{PGDN}"
					},
					{
						Keys.Prior, "{PGUP}"
					},
					{
						Keys.Right, "{RIGHT}"
					},
					{
						Keys.Scroll, "{SCROLLLOCK}"
					},
					{
						Keys.Tab, "{TAB}"
					},
					{
						Keys.Up, "{UP}"
					},
					{
						Keys.D0, "0"
					},
					{
						Keys.D1, "1"
					},
					{
						Keys.D2, "2"
					},
					{
						Keys.D3, "3"
					},
					{
						Keys.D4, "4"
					},
					{
						Keys.D5, "5"
					},
					{
						Keys.D6, "6"
					},
					{
						Keys.D7, "7"
					},
					{
						Keys.D8, "8"
					},
					{
						Keys.D9, "9"
					},
					{
						Keys.NumPad0, "0"
					},
					{
						Keys.NumPad1, "1"
					},
					{
						Keys.NumPad2, "2"
					},
					{
						Keys.NumPad3, "3"
					},
					{
						Keys.NumPad4, "4"
					},
					{
						Keys.NumPad5, "5"
					},
					{
						Keys.NumPad6, "6"
					},
					{
						Keys.NumPad7, "7"
					},
					{
						Keys.NumPad8, "8"
					},
					{
						Keys.NumPad9, "9"
					},
					{
						Keys.Add, "{107}"
					},
					{
						Keys.F1, "{F1}"
					},
					{
						Keys.F2, "{F2}"
					},
					{
						Keys.F3, "{F3}"
					},
					{
						Keys.F4, "{F4}"
					},
					{
						Keys.F5, "{F5}"
					},
					{
						Keys.F6, "{F6}"
					},
					{
						Keys.F7, "{F7}"
					},
					{
						Keys.F8, "{F8}"
					},
					{
						Keys.F9, "{F9}"
					},
					{
						Keys.F10, "{F10}"
					},
					{
						Keys.F11, "{F11}"
					},
					{
						Keys.F12, "{F12}"
					},
					{
						Keys.F13, "{F13}"
					},
					{
						Keys.F14, "{F14}"
					},
					{
						Keys.F15, "{F15}"
					}
				};
			}
			return ShortcutUtility.KeyMapper.keyNames;
		}
	}

	/// <summary>
	/// Holds a key id, display text, description and the bound sequence list.
	/// </summary>
	public sealed class ShortcutCommand : DisposableEx
	{
		private System.Collections.Generic.List<string> keys;

		private string key;

		private string text;

		private string description;

		public ShortcutCommand(string key, string text, string description, System.Collections.Generic.List<string> keys)
		{
			this.SetKey(key);
			this.SetKeys(keys);
			this.Text = text;
			this.Description = description;
		}

		public override void DisposeManagedResources()
		{
			if (this.keys != null)
			{
				this.keys.Clear();
			}
			this.keys = null;
		}

		public override void DisposeNativeResources()
		{
		}

		public string GetKey()
		{
			return this.key;
		}

		public void SetKey(string key)
		{
			this.key = key;
		}

		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
			}
		}

		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				this.description = value;
			}
		}

		public System.Collections.Generic.List<string> GetKeys()
		{
			return this.keys;
		}

		public void SetKeys(System.Collections.Generic.List<string> keys)
		{
			// The list is stored by reference, so later changes through GetKeys, like the keypad
			// twin, change this same list.
			this.keys = keys;
			// The keys argument must not be null because it is joined here; e.g. ["^1"] is stored
			// as "^1".
			string value = string.Join(",", this.keys);
			// The setting name uses the current key, which is why the constructor calls SetKey
			// before SetKeys.
			ServiceLocator.Settings.TryUpdateSetting("ShortcutKeys_" + this.GetKey(), value);
		}
	}

	/// <summary>
	/// Holds the key captured by the UpdateShortcut lookup; MatchesKey uses the same ordinal string
	/// equality.
	/// </summary>
	private sealed class KeyFilter
	{
		public string key;

		internal bool MatchesKey(ShortcutUtility.ShortcutCommand shortcutCommand)
		{
			return shortcutCommand.GetKey() == this.key;
		}
	}

	/// <summary>
	/// Same comparison as KeyFilter, holding the key for ClearShortcut's filter.
	/// </summary>
	private sealed class KeyClearFilter
	{
		public string key;

		internal bool MatchesKey(ShortcutUtility.ShortcutCommand shortcutCommand)
		{
			return shortcutCommand.GetKey() == this.key;
		}
	}
}
