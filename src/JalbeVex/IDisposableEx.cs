/*
 * IDisposable plus a disposed flag, live-check push and pop, and separate managed and native
 * cleanup.
 */
using System;

namespace JalbeVex
{
	public interface IDisposableEx : IDisposable
	{
		bool IsDisposed { get; }

		void LiveCheckerQueuePush();

		void LiveCheckerQueuePop();

		void DisposeManagedResources();

		void DisposeNativeResources();
	}
}
