/*
 * A Windows Forms drop-down that shows a fixed list of insert locations and keeps the user's
 * choice in the shared Settings singleton. Init fills the list, selects the stored location and
 * then unlocks change handling. After that, each selection change turns the shown text back into
 * an enum value and stores it. Labels and enum values are mapped both ways by chained comparisons,
 * so a new location needs an item in Init and a branch in both accessors.
 */
using MathViewInsertLocations = JalbeVex.Common.Services.Enums.SettingsEnums.MathViewInsertLocations;
using FormulaMath.Services;
using System;
using System.Windows.Forms;

namespace FormulaMath.Forms.UserControls
{
    public class InsertLocationComboBox : ComboBox
    {
        public void Init()
        {
            // DropDownList blocks free typing, so Text is either one of the listed labels or
            // empty.
            DropDownStyle = ComboBoxStyle.DropDownList;

            // Clearing first keeps a repeated Init call from adding the labels twice.
            Items.Clear();

            Items.Add(InsertLocationLabels.CellToLeftLabel);
            Items.Add(InsertLocationLabels.CellToRightLabel);
            Items.Add(InsertLocationLabels.CellAboveLabel);
            Items.Add(InsertLocationLabels.CellAboveLeftLabel);
            Items.Add(InsertLocationLabels.CellAboveRightLabel);
            Items.Add(InsertLocationLabels.CellBelowLabel);
            Items.Add(InsertLocationLabels.CellBelowLeftLabel);
            Items.Add(InsertLocationLabels.CellBelowRightLabel);
            Items.Add(InsertLocationLabels.SourceCellLabel);

            // This selection raises SelectedIndexChanged, but changeLock is still true, so the
            // loaded setting is not written straight back.
            SelectedInsertLocation = Settings.Instance.MathViewInsertLocation;

            // Unlocking only after the initial selection means later changes come from the user or
            // from callers of SelectedInsertLocation.
            changeLock = false;
        }

        /// <summary>
        /// Starts locked so that index changes before Init runs never reach Settings.
        /// </summary>
        private bool changeLock = true;

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (changeLock) return;
            // The getter resolves the current text; with no item selected the text is empty and
            // the getter throws.
            Settings.Instance.MathViewInsertLocation = SelectedInsertLocation;
        }

        /// <summary>
        /// Each label is both the item shown in the list and the key the accessors compare against,
        /// so one edit here changes both sides.
        /// </summary>
        private static class InsertLocationLabels
        {
            public static string CellToRightLabel { get { return "Cell to right"; } }
            public static string CellToLeftLabel { get { return "Cell to left"; } }
            public static string CellAboveLabel { get { return "Cell above"; } }
            public static string CellAboveLeftLabel { get { return "Cell above left"; } }
            public static string CellAboveRightLabel { get { return "Cell above right"; } }
            public static string CellBelowLabel { get { return "Cell below"; } }
            public static string CellBelowLeftLabel { get { return "Cell below left"; } }
            public static string CellBelowRightLabel { get { return "Cell below right"; } }
            public static string SourceCellLabel { get { return "Source cell"; } }
        }

        public MathViewInsertLocations SelectedInsertLocation
        {
            get
            {
                // Matching is exact, case-sensitive string equality, so "Cell above" matches only
                // CellAboveLabel and never "Cell above left".
                if (this.Text == InsertLocationLabels.CellToLeftLabel) return MathViewInsertLocations.CellToLeft;
                if (this.Text == InsertLocationLabels.CellToRightLabel) return MathViewInsertLocations.CellToRight;
                if (this.Text == InsertLocationLabels.CellAboveLabel) return MathViewInsertLocations.CellAbove;
                if (this.Text == InsertLocationLabels.CellAboveLeftLabel) return MathViewInsertLocations.CellAboveLeft;
                if (this.Text == InsertLocationLabels.CellAboveRightLabel) return MathViewInsertLocations.CellAboveRight;
                if (this.Text == InsertLocationLabels.CellBelowLabel) return MathViewInsertLocations.CellBelow;
                if (this.Text == InsertLocationLabels.CellBelowLeftLabel) return MathViewInsertLocations.CellBelowLeft;
                if (this.Text == InsertLocationLabels.CellBelowRightLabel) return MathViewInsertLocations.CellBelowRight;
                if (this.Text == InsertLocationLabels.SourceCellLabel) return MathViewInsertLocations.SourceCell;
                
                // Any text that matches no label, including empty text, ends here.
                throw new NotImplementedException();
            }
            set
            {
                // SelectedItem is found by comparing the label with the items, so Init must have
                // filled Items before this setter is used.
                if (value == MathViewInsertLocations.CellToLeft) { this.SelectedItem = InsertLocationLabels.CellToLeftLabel; return; }
                if (value == MathViewInsertLocations.CellToRight) { this.SelectedItem = InsertLocationLabels.CellToRightLabel; return; }
                if (value == MathViewInsertLocations.CellAbove) { this.SelectedItem = InsertLocationLabels.CellAboveLabel; return; }
                if (value == MathViewInsertLocations.CellAboveLeft) { this.SelectedItem = InsertLocationLabels.CellAboveLeftLabel; return; }
                if (value == MathViewInsertLocations.CellAboveRight) { this.SelectedItem = InsertLocationLabels.CellAboveRightLabel; return; }
                if (value == MathViewInsertLocations.CellBelow) { this.SelectedItem = InsertLocationLabels.CellBelowLabel; return; }
                if (value == MathViewInsertLocations.CellBelowLeft) { this.SelectedItem = InsertLocationLabels.CellBelowLeftLabel; return; }
                if (value == MathViewInsertLocations.CellBelowRight) { this.SelectedItem = InsertLocationLabels.CellBelowRightLabel; return; }
                if (value == MathViewInsertLocations.SourceCell) { this.SelectedItem = InsertLocationLabels.SourceCellLabel; return; }

                // An enum value with no branch above throws instead of changing the selection.
                throw new NotImplementedException();
            }
        }
    }
}
