/*
 * A borderless multiline TextBox that the grid hosts to edit the lower half of a split cell. The
 * grid exchanges text with it through the formatted-value members. It is styled from the cell
 * style, and it decides which navigation keys to keep and which to hand back to the grid. The
 * first focused text change of an edit marks the current cell dirty. After that, no further notice
 * is sent until the grid clears EditingControlValueChanged.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace CALLADEX
{
    class DataGridViewSplitCellEditingControl : TextBox, IDataGridViewEditingControl
    {
#region implementation
        
        private DataGridView dataGridView;
        /// <summary>
        /// Set by the first focused text change and cleared through EditingControlValueChanged. It
        /// limits NotifyCurrentCellDirty to one call per edit.
        /// </summary>
        private Boolean      valueChanged = false;
        private int          rowIndex;

        public DataGridViewSplitCellEditingControl()
        {
            // AcceptsReturn lets Enter insert a line break instead of committing. TabStop is off
            // so tabbing is left to the grid.
            this.TabStop     = false;
            this.Multiline   = true;
            this.AcceptsReturn = true;
            this.BorderStyle = BorderStyle.None;
        }

        #region Properties

        public virtual DataGridView EditingControlDataGridView
        {
            get
            {
                return dataGridView;
            }
            set
            {
                dataGridView = value;
            }
        }

        public virtual object EditingControlFormattedValue
        {
            get
            {
                return this.GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Formatting);
            }
            set
            {
                // Only strings or null are accepted; any other type fails the cast.
                this.Text = (String)value;
            }
        }

        public virtual int EditingControlRowIndex
        {
            get
            {
                return rowIndex;
            }
            set
            {
                rowIndex = value;
            }
        }

        public virtual Boolean EditingControlValueChanged
        {
            get
            {
                return valueChanged;
            }
            set
            {
                valueChanged = value;
            }
        }

        public virtual Cursor EditingPanelCursor
        {
            get
            {
                return Cursors.Default;
            }
        }

        public virtual Boolean RepositionEditingControlOnValueChange
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Methods
        public virtual void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            this.Font = dataGridViewCellStyle.Font;
            // A translucent cell colour is made opaque for both the box and the panel behind it.
            // For example, ARGB (128, 255, 0, 0) becomes (255, 255, 0, 0).
            if (dataGridViewCellStyle.BackColor.A < 255)
            {
                Color color = Color.FromArgb(255, dataGridViewCellStyle.BackColor);
                this.BackColor = color;
                dataGridView.EditingPanel.BackColor = color;
            }
            else
            {
                this.BackColor = dataGridViewCellStyle.BackColor;
            }
            this.ForeColor = dataGridViewCellStyle.ForeColor;
            // The horizontal part of the cell alignment becomes the text box alignment.
            this.TextAlign = DataGridViewSplitCell.TranslateAlignment(dataGridViewCellStyle.Alignment);
        }

        public virtual Boolean EditingControlWantsInputKey(Keys keyData, Boolean dataGridViewWantsInputKey)
        {
            // Arrow keys stay in the box while the caret can still move that way or text is
            // selected. For example, in left-to-right text with the caret at the end and nothing
            // selected, Right falls through to the grid's choice, so the grid can move to the next
            // cell.
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Right:
                    if (((this.RightToLeft == RightToLeft.No && (this.SelectionLength != 0 || this.SelectionStart != this.Text.Length))) ||
                        ((this.RightToLeft == RightToLeft.Yes && (this.SelectionLength != 0 || this.SelectionStart != 0))))
                    {
                        return true;
                    }
                    break;

                case Keys.Left:
                    if (((this.RightToLeft == RightToLeft.No && (this.SelectionLength != 0 || this.SelectionStart != 0))) ||
                        ((this.RightToLeft == RightToLeft.Yes && (this.SelectionLength != 0 || this.SelectionStart != this.Text.Length))))
                    {
                        return true;
                    }
                    break;

                case Keys.Home:
                case Keys.End:
                    // Home and End are kept unless the whole text is already selected.
                    if (this.SelectionLength != this.Text.Length)
                    {
                        return true;
                    }
                    break;

                case Keys.Delete:
                    // Delete is kept while there is a selection or a character after the caret.
                    if (this.SelectionLength > 0 || this.SelectionStart < this.Text.Length)
                    {
                        return true;
                    }
                    break;
            }
            // Every other key goes to the box only when the grid does not want it.
            return !dataGridViewWantsInputKey;
        }

        public virtual object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return this.Text;
        }

        public virtual void PrepareEditingControlForEdit(Boolean selectAll)
        {
            if (selectAll)
            {   // Select all the text
                this.SelectAll();
            }
            else
            {   // Do not select all the text
                // Without select-all, the caret is placed at the end of the text.
                this.SelectionStart = this.Text.Length;
            }
        }
        #endregion

        #region Private implementation

        private void NotifyDataGridViewOfValueChange()
        {
            if (!valueChanged)
            {
                valueChanged = true;
                this.dataGridView.NotifyCurrentCellDirty(true);
            }
        }

        /// <summary>
        /// Only focused changes count, so setting Text before the user types does not mark the cell
        /// dirty.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (this.Focused)
                NotifyDataGridViewOfValueChange();
        }
#endregion
#endregion
    }
}
