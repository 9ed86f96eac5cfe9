/*
 * Shows one language beside a reference language in a two-column grid and writes the edits back
 * when the window closes. The constructor gets the reference, gets the target through AddLanguage
 * and copies the reference's keys into it, then adds one row per target entry in sorted order.
 * Each row holds the key and a split cell with the reference text and the current translation. On
 * closing, each row's key and translation go back into the target, which is then saved, so the
 * grid is the only state kept between the two steps.
 */
using System;
using System.Windows.Forms;

namespace CALLADEX
{
    public class LocalizerForm : Form
    {
#region Implementation

        protected LocalizerData         language;
        protected CustomDataGridView    grid;

        public LocalizerForm(LocalizerProject project, string languageId, string referenceId)
        {
            LocalizerData reference = project.GetLanguage(referenceId);
            this.language = project.AddLanguage(languageId);
            // Copying keys before reading Entries makes keys that only the reference has show up
            // as rows, such as "quit" for a French set that lacks it.
            this.language.CopyKeys(reference);
            this.Text = "Localizer - " + languageId + " against " + referenceId;

            this.grid = new CustomDataGridView();
            this.grid.Dock = DockStyle.Fill;
            this.grid.AllowUserToAddRows = false;

            DataGridViewTextBoxColumn keyColumn = new DataGridViewTextBoxColumn();
            keyColumn.HeaderText = "Key";
            keyColumn.ReadOnly = true;
            this.grid.Columns.Add(keyColumn);

            DataGridViewSplitCellColumn textColumn = new DataGridViewSplitCellColumn();
            textColumn.HeaderText = referenceId + " / " + languageId;
            textColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.grid.Columns.Add(textColumn);

            LocalizerData.Entry[] entries = this.language.Entries;
            Array.Sort(entries);
            foreach (LocalizerData.Entry entry in entries)
            {
                // A key that only the target has gets an empty reference half instead of a failed
                // lookup.
                string referenceText = reference.HasEntry(entry.Key) ? reference.GetValue(entry.Key) : "";
                this.grid.Rows.Add(entry.Key, new SplitCellData(referenceText, entry.Value));
            }
            this.Controls.Add(this.grid);
            this.grid.AutoResizeRows(DataGridViewAutoSizeRowsMode.AllCells);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Commits a cell that is still being edited, so its text is in the cell value before
            // the rows are read.
            this.grid.EndEdit();
            foreach (DataGridViewRow row in this.grid.Rows)
            {
                this.language.SetValue((string)row.Cells[0].Value, ((SplitCellData)row.Cells[1].Value).Value);
            }
            this.language.Save();
            base.OnFormClosing(e);
        }

#endregion
    }
}
