using System.Collections.Generic;
using unvell.ReoGrid.Graphics;

namespace App.Grid.Layout
{
	internal enum ItemKind
	{
		Default,
		Button
	}

	/// <summary>
	/// The grid a layout works in: its items by kind and its zoom.
	/// </summary>
	internal interface IGridContext
	{
		Dictionary<ItemKind, ItemList<LayoutItem>> ItemsByKind { get; }

		float Scale { get; }
	}

	/// <summary>
	/// Places the items of one part of the grid inside that part's bounds.
	/// </summary>
	internal abstract class LayoutBase
	{
		protected LayoutBase(IGridContext owner, ItemKind kind)
		{
			Owner = owner;
			Kind = kind;
		}

		public IGridContext Owner { get; }

		public ItemKind Kind { get; }

		public Rectangle Bounds { get; set; }

		public float Scale => Owner.Scale;

		public abstract void ArrangeItems();
	}
}
