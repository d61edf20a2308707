using System;
using ObjectTracking;

namespace JalbeVex.Common
{
	/// <summary>
	/// Предоставляет реализацию интерфейса <see cref="T:JalbeVex.IDisposableEx" />.
	/// </summary>
	public class DisposableEx : IDisposableEx
	{
		private Guid disposableId;

		/// <summary>
		/// Выдает или задает значение, однозначно идентифицирующее участника <see cref="T:JalbeVex.Common.DisposableEx" />.
		/// </summary>
		public Guid DisposableId
		{
			get { return disposableId; }
			set
			{
				// Guid.Empty is ignored, so an identifier once set can be replaced but never
				// cleared back to empty.
				if (value == Guid.Empty)
				{
					return;
				}
				disposableId = value;
			}
		}

		/// <summary>
		/// Заносит объект в стек живучих IDisposable-объектов.
		/// При дисплоуз объекта из этого стека он будет убран.
		/// </summary>
		public void LiveCheckerQueuePush()
		{
			LiveChecker.Push(this);
		}

		/// <summary>
		/// Убирает объект из стека живучих IDisposable-объектов.
		/// При дисплоуз объекта из этого стека он будет убран.
		/// </summary>
		public void LiveCheckerQueuePop()
		{
			LiveChecker.Pop(this);
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="T:JalbeVex.Common.DisposableEx" />.
		/// </summary>
		public DisposableEx()
		{
			// Every instance registers at construction; it leaves the tracker only through
			// Dispose, so an undisposed object stays registered.
			LiveCheckerQueuePush();
		}

		/// <summary>
		/// Выдает значение, показывающее, был ли объект <see cref="T:JalbeVex.Common.DisposableEx" /> очищен.
		/// </summary>
		public bool IsDisposed { get; private set; }

		/// <summary>
		/// Очищает объект <see cref="T:JalbeVex.Common.DisposableEx" />.
		/// </summary>
		public void Dispose()
		{
			if (IsDisposed)
			{
				return;
			}
			// The flag is set before the cleanup hooks run, so a re-entrant Dispose from inside a
			// hook returns early instead of cleaning twice.
			IsDisposed = true;
			try
			{
				DisposeManagedResources();
				DisposeNativeResources();
				GC.SuppressFinalize(this);
			}
			finally
			{
				// Unregistering comes last and runs even when a cleanup hook throws.
				LiveCheckerQueuePop();
			}
		}

		/// <summary>
		/// В производном классе предоставляет реализацию логики очистки объекта.
		/// </summary>
		public virtual void DisposeManagedResources()
		{
		}

		/// <summary>
		/// В производном классе предоставляет реализацию логики очистки объекта.
		/// </summary>
		public virtual void DisposeNativeResources()
		{
		}
	}
}
