using System.Drawing;

namespace FormulaMath.Services
{
	/// <summary>
	/// The size and other settings of one form, kept in Settings.FormSettingsCSV.
	/// </summary>
	internal sealed class FormSettings
	{
		public FormSettings(string name, Size size, string otherSettings)
		{
			Name = name;
			Size = size;
			OtherSettings = otherSettings;
		}

		public string Name { get; }

		public Size Size { get; set; }

		public string OtherSettings { get; set; }
	}
}
