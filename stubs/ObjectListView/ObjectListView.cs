// Replacement for ObjectListView (BrightIdeasSoftware), not served: the members the Word Writer and ColumnAutoSizing call, on a WinForms ListView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate string AspectToStringConverterDelegate(object value);

    public delegate void SortDelegate(OLVColumn column, SortOrder sortOrder);

    public class OLVColumn : ColumnHeader
    {
        // The name of the model's property shown in this column.
        public string AspectName { get; set; }
        public AspectToStringConverterDelegate AspectToStringConverter { get; set; }
        // Read when the list view finishes initialising: only visible columns of AllColumns are shown.
        public bool IsVisible { get; set; } = true;

        internal object GetValue(object model) =>
            model == null || string.IsNullOrEmpty(AspectName) ? null : model.GetType().GetProperty(AspectName)?.GetValue(model);

        internal string GetText(object model)
        {
            var v = GetValue(model);
            return AspectToStringConverter != null ? AspectToStringConverter(v) : v?.ToString() ?? "";
        }
    }

    public class ImageDecoration
    {
        internal readonly Image Image;
        internal readonly ContentAlignment Alignment;

        public ImageDecoration(Image image, ContentAlignment alignment)
        {
            Image = image;
            Alignment = alignment;
        }
    }

    public class OLVListSubItem : ListViewItem.ListViewSubItem
    {
        public ImageDecoration Decoration { get; set; }
    }

    public class FormatCellEventArgs : EventArgs
    {
        public object Model { get; internal set; }
        public OLVColumn Column { get; internal set; }
        public OLVListSubItem SubItem { get; internal set; }
    }

    // Cells are not editable in this replacement, so the list never raises CellEditStarting.
    public class CellEditEventArgs : EventArgs { }

    // Orders list items by the aspect values of their model objects, then by a second column on ties.
    public class ColumnComparer : IComparer
    {
        readonly OLVColumn column;
        readonly SortOrder order;
        readonly ColumnComparer then;

        public ColumnComparer(OLVColumn col, SortOrder order)
        {
            column = col;
            this.order = order;
        }

        public ColumnComparer(OLVColumn col, SortOrder order, OLVColumn col2, SortOrder order2) : this(col, order)
        {
            then = new ColumnComparer(col2, order2);
        }

        public int Compare(object x, object y)
        {
            var a = column.GetValue((x as ListViewItem)?.Tag);
            var b = column.GetValue((y as ListViewItem)?.Tag);
            int r = a == null || b == null ? (a == null ? 0 : 1) - (b == null ? 0 : 1)
                : a is IComparable c && a.GetType() == b.GetType() ? c.CompareTo(b)
                : string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
            if (order == SortOrder.Descending) r = -r;
            return r == 0 && then != null ? then.Compare(x, y) : r;
        }
    }

    public class ObjectListView : ListView, ISupportInitialize
    {
        OLVColumn sortColumn;
        SortOrder sortOrder;
        bool selectionPending;

        public ObjectListView()
        {
            OwnerDraw = true;
        }

        public List<OLVColumn> AllColumns { get; } = new List<OLVColumn>();

        // Kept for the designer; this list has no cell editing, groups or filtering for them to act on.
        public bool CellEditUseWholeCell { get; set; }
        public bool SortGroupItemsByPrimaryColumn { get; set; }
        public bool UseFilterIndicator { get; set; }
        public bool UseFiltering { get; set; }

        public bool UseCellFormatEvents { get; set; }

        // The order of the first click on a column header; items keep the order they were given until then.
        public new SortOrder Sorting { get; set; }

        // Called with the clicked column and order in place of the default sort.
        public SortDelegate CustomSorter { get; set; }

        public event EventHandler SelectionChanged;
        public event EventHandler<FormatCellEventArgs> FormatCell;
        public event EventHandler<CellEditEventArgs> CellEditStarting;

        public Size SmallImageSize => SmallImageList?.ImageSize ?? new Size(16, 16);

        public IList SelectedObjects => new ArrayList(SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).ToList());

        // The model of the one selected row; null when none or several are selected.
        public object SelectedObject => SelectedItems.Count == 1 ? SelectedItems[0].Tag : null;

        public void SetObjects(IEnumerable collection)
        {
            BeginUpdate();
            Items.Clear();
            if (collection != null)
                foreach (var model in collection) Items.Add(MakeItem(model));
            EndUpdate();
        }

        ListViewItem MakeItem(object model)
        {
            var item = new ListViewItem { Tag = model };
            foreach (var col in Columns.OfType<OLVColumn>().OrderBy(c => c.Index))
            {
                var sub = new OLVListSubItem { Text = col.GetText(model) };
                if (col.Index == 0) item.SubItems[0] = sub;
                else item.SubItems.Add(sub);
                if (UseCellFormatEvents) FormatCell?.Invoke(this, new FormatCellEventArgs { Model = model, Column = col, SubItem = sub });
            }
            return item;
        }

        void ISupportInitialize.BeginInit() => BeginUpdate();

        void ISupportInitialize.EndInit()
        {
            if (AllColumns.Count > 0)
            {
                Columns.Clear();
                Columns.AddRange(AllColumns.Where(c => c.IsVisible).ToArray<ColumnHeader>());
            }
            EndUpdate();
        }

        // ListView reports a change of selection once per item; the list tells it once, when the change is complete.
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (!IsHandleCreated)
            {
                SelectionChanged?.Invoke(this, EventArgs.Empty);
                return;
            }
            if (selectionPending) return;
            selectionPending = true;
            BeginInvoke((MethodInvoker)delegate
            {
                selectionPending = false;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            });
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            if (!(Columns[e.Column] is OLVColumn col)) return;
            sortOrder = col == sortColumn ? (sortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending)
                : Sorting == SortOrder.Descending ? SortOrder.Descending : SortOrder.Ascending;
            sortColumn = col;
            if (CustomSorter != null) CustomSorter(col, sortOrder);
            else ListViewItemSorter = new ColumnComparer(col, sortOrder);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            e.DrawDefault = View != View.Details;
            base.OnDrawItem(e);
        }

        // The cell's text, then its decoration's image placed by the decoration's alignment.
        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            bool selected = e.Item.Selected && (Focused || !HideSelection);
            if (selected) e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
            else e.DrawBackground();
            TextRenderer.DrawText(e.Graphics, e.SubItem.Text, Font, e.Bounds, selected ? SystemColors.HighlightText : ForeColor,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            if ((e.SubItem as OLVListSubItem)?.Decoration is ImageDecoration d && d.Image != null)
            {
                int a = (int)d.Alignment, w = d.Image.Width, h = d.Image.Height, bx = e.Bounds.X, by = e.Bounds.Y;
                int x = (a & 0x444) != 0 ? bx + e.Bounds.Width - w : (a & 0x222) != 0 ? bx + (e.Bounds.Width - w) / 2 : bx;
                int y = a >= 0x100 ? by + e.Bounds.Height - h : a >= 0x10 ? by + (e.Bounds.Height - h) / 2 : by;
                e.Graphics.DrawImage(d.Image, x, y, w, h);
            }
            base.OnDrawSubItem(e);
        }
    }
}
