using System.Collections.Generic;
using unvell.ReoGrid.Graphics;

namespace App.Grid.Layout
{
	/// <summary>
	/// An item drawn on the grid, at the bounds its layout gives it.
	/// </summary>
	internal class LayoutItem
	{
		public Rectangle Bounds { get; set; }
	}

	internal sealed class ItemNode<T> where T : LayoutItem
	{
		public ItemNode(T item)
		{
			Item = item;
		}

		public T Item { get; }

		public void SetBounds(Rectangle bounds)
		{
			Item.Bounds = bounds;
		}
	}

	internal sealed class ItemList<T> : List<ItemNode<T>> where T : LayoutItem
	{
	}
}
