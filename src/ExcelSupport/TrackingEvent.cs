namespace ExcelSupport
{
	/// <summary>
	/// One event for the event page's LogEvent script: category, action, label and value.
	/// </summary>
	internal sealed class TrackingEvent
	{
		private readonly string category;

		private readonly string action;

		private readonly string label;

		public TrackingEvent(string category, string action, string label, int value)
		{
			this.category = category;
			this.action = action;
			this.label = label;
			Value = value;
		}

		public int Value { get; }

		public string GetCategory() => category;

		public string GetAction() => action;

		public string GetLabel() => label;
	}
}
