/*
 * Sizes each ObjectListView column to the wider of its header and its content, then pads the first
 * column for its icon and lets the last column keep its earlier width when that was wider.
 */
using System;
using System.Windows.Forms;

namespace ColumnAutoSizing
{
    internal static class ObjectListViewExtensions
    {
        public static void AutoSizeColumns(this BrightIdeasSoftware.ObjectListView listView, int minWidth = int.MinValue)
        {
            foreach (ColumnHeader column in listView.Columns)
            {
                // The width before any resizing is kept for the last-column rule; int.MinValue
                // means no minimum was passed, so only a real minimum raises it.
                int width = column.Width;
                if (minWidth > int.MinValue)
                    width = Math.Max(minWidth, width);
                column.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                int headerWidth = column.Width;
                column.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                int contentWidth = column.Width;
                // The content resize ran last, so the column is set back to header size only when
                // the header is wider.
                if (headerWidth > contentWidth)
                    column.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                // The first column gains 32 pixels plus the small image width, so 16-pixel images
                // add 48.
                if (column.Index == 0)
                    column.Width += 32 + listView.SmallImageSize.Width;
                else if (column.Index == listView.Columns.Count - 1)
                {
                    if (width > contentWidth)
                        column.Width = width;
                    else
                        column.Width = contentWidth;
                }
            }
        }
    }
}
