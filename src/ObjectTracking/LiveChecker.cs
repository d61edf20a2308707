using System.Collections.Generic;
using JalbeVex;

namespace ObjectTracking
{
	/// <summary>
	/// Keeps the objects that are created and not yet disposed, so leaks of IDisposableEx objects can be seen.
	/// </summary>
	public static class LiveChecker
	{
		private static readonly HashSet<IDisposableEx> live = new HashSet<IDisposableEx>();

		public static int Count
		{
			get { lock (live) return live.Count; }
		}

		public static void Push(IDisposableEx item)
		{
			lock (live)
				live.Add(item);
		}

		public static void Pop(IDisposableEx item)
		{
			lock (live)
				live.Remove(item);
		}
	}
}
