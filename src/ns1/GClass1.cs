namespace ns1
{
	/// <summary>
	/// One event for the event page's LogEvent script: category, action, label and value.
	/// </summary>
	internal sealed class GClass1
	{
		private readonly string category;

		private readonly string action;

		private readonly string label;

		public GClass1(string category, string action, string label, int value)
		{
			this.category = category;
			this.action = action;
			this.label = label;
			Value = value;
		}

		public int Value { get; }

		public string method_0() => category;

		public string method_1() => action;

		public string method_2() => label;
	}
}
