/*
 * Settings contracts: both expose EnableLogging, and ISettingsProvider also updates settings by
 * name.
 */
namespace JalbeVex.Common
{
	public interface ILoggingSettings
	{
		bool EnableLogging { get; }
	}

	public interface ISettingsProvider
	{
		bool EnableLogging { get; }

		bool TryUpdateSetting(string settingName, object value);
	}
}
