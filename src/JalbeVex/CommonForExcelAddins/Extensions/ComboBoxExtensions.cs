using System.Linq;
using System.Windows.Forms;

namespace JalbeVex.CommonForExcelAddins.Extensions
{
	public static class ComboBoxExtensions
	{
		/// <summary>
		/// Makes the combo box (with dropDownOnly, only its list) as wide as its longest item.
		/// </summary>
		public static void AutoSize_Width(this ComboBox comboBox, bool dropDownOnly)
		{
			int width = comboBox.Items.Cast<object>().Select(item => TextRenderer.MeasureText(comboBox.GetItemText(item), comboBox.Font).Width).DefaultIfEmpty(0).Max() + SystemInformation.VerticalScrollBarWidth + 8;
			if (dropDownOnly)
				comboBox.DropDownWidth = width;
			else
				comboBox.Width = width;
		}
	}
}
