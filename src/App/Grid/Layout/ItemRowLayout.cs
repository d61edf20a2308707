/*
 * Lays out the owner's button items as a row of squares, vertically centred in the bounds, which
 * shrink when scale is below one.
 */
using System;

namespace App.Grid.Layout
{
	internal sealed class ItemRowLayout : LayoutBase
	{
		public ItemRowLayout(IGridContext context) : base(context, ItemKind.Default)
		{
		}

		public override void ArrangeItems()
		{
			ItemList<LayoutItem> items = Owner.ItemsByKind[ItemKind.Button];
			
			if (items != null)
			{
				float scale = Math.Min(Scale, 1f);
				// At Scale 0.5 squares are 6.5 wide and 8 apart; above 1 they stay 13.
				float size = ((Scale > 1f) ? 13f : (13f * scale));
				for (int index = 0; index < items.Count; index++)
				{
					ItemNode<LayoutItem> item = items[index];
					float left = 16 * index * scale;
					float top = Bounds.GetTop() + (Bounds.Height - size) / 2f;
					item.SetBounds(new unvell.ReoGrid.Graphics.Rectangle(left + 1f, top, size, size));
				}
			}
		}
	}
}
