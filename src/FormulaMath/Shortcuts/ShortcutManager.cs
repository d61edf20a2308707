/*
 * Registers keyboard shortcuts for the add-in's two commands and exposes the Excel commands they
 * run. The command-to-keys map is built lazily from settings, and Init pushes each entry to the
 * shared ShortcutUtility before subscribing to its change event. That event only drops the cached
 * map, so the next read of Shortcuts rebuilds it from the current settings. The command methods
 * log exceptions through the global logger instead of letting them reach Excel.
 */
using ExcelDna.Integration;
using System;
using System.Collections.Generic;
using Extensions;
using JalbeVex.CommonForExcelAddins.Utilities;

namespace FormulaMath.Shortcuts
{
  public static class ShortcutManager
  {
    public enum Command
    {
      [EnumDescriptions.CommandDescription("Show Sheet Viewer.", "", "")] ShowSheetViewer,
      [EnumDescriptions.CommandDescription("Convert cell text.", "", "")] ConvertCellText,
    }

    /// <summary>
    /// Null means "not built yet"; the Shortcuts getter fills it from settings on first read.
    /// </summary>
    private static Dictionary<ShortcutManager.Command, string> _shortcuts = null;
    private static ShortcutUtility _shortcutUtility = new ShortcutUtility();

    public static void KillResources()
    {
      _shortcuts?.Clear();
      // Nulling the field means a later read of Shortcuts builds a fresh map from settings instead
      // of returning the cleared one.
      _shortcuts = null;
      _shortcutUtility?.Dispose();
    }

    public static Dictionary<ShortcutManager.Command, string> Shortcuts
    {
      get
      {
        if (_shortcuts == null)
          _shortcuts = ShortcutManager.GetDefaultShortcuts();
        return _shortcuts;
      }
    }

    private static Dictionary<ShortcutManager.Command, string> GetDefaultShortcuts()
    {
      return new Dictionary<ShortcutManager.Command, string>() { { ShortcutManager.Command.ShowSheetViewer, Services.Settings.Instance.ShortcutKeys_ShowSheetViewer }, { ShortcutManager.Command.ConvertCellText, Services.Settings.Instance.ShortcutKeys_ConvertCellText } };
    }

    /// <summary>
    /// Reads Shortcuts, so the map is built here if nothing has read it yet.
    /// </summary>
    public static void Init()
    {
      foreach (ShortcutManager.Command key in ShortcutManager.Shortcuts.Keys)
        ShortcutManager.UpdateShortcut(key, ShortcutManager.Shortcuts[key]);
      // Subscribing after the loop means the registrations made just above do not reach
      // OnShortcutChanged.
      _shortcutUtility.ShortcutChanged += new ShortcutUtility.ShortcutChangedHandler(ShortcutManager.OnShortcutChanged);
    }

    private static void OnShortcutChanged(ShortcutUtility.ShortcutCommand shortcutCommand)
    {
      // Discards the cached map without reloading it; the next Shortcuts read picks up the changed
      // settings.
      _shortcuts = null;
    }

    public static void UpdateShortcut(ShortcutManager.Command command, string shortcut)
    {
      // The enum member's name is the identifier the utility stores, and ClearShortcut uses that
      // same name, so renaming a member changes which registration both calls address.
      _shortcutUtility.UpdateShortcut(command.ToString(), EnumDescriptions.GetSecondaryValue(command), EnumDescriptions.GetAdditionalValue(command), shortcut);
    }

    public static void ClearShortcut(ShortcutManager.Command command)
    {
      _shortcutUtility.ClearShortcut(command.ToString());
    }

    [ExcelCommand]
    public static void ShowFormShortcutManager()
    {
      try
      {
        _shortcutUtility.ShowFormShortcutManager();
      }
      catch (Exception ex)
      {
        Global.LoggerService?.LogError(ex);
      }
    }

    [ExcelCommand]
    public static void ShowSheetViewer()
    {
    }

    [ExcelCommand]
    public static void ConvertCellText()
    {
      try
      {
        TextTransformer.ConvertCellText(true, true, Services.Settings.Instance.TextTransformGroupingCharacters);
      }
      catch (Exception ex)
      {
        Global.LoggerService?.LogError(ex);
      }
    }
  }
}
