namespace ClipboardTools
{
	internal sealed partial class RecalculationTracker
	{
		/// <summary>
		/// An entry of statesById; the tracker keeps no state in it yet.
		/// </summary>
		private sealed class RecalcState
		{
		}
	}
}
