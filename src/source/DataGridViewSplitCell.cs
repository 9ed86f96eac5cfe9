/*
 * A grid cell that shows its value in two stacked halves: a reference on a beige band above a
 * separator line, and an editable value below. SetValue copies a SplitCellData into two private
 * text boxes. Paint renders those boxes into a shared scratch bitmap and blits it into the cell's
 * content area. Editing touches only the lower half: the editor is seeded with the lower text and
 * placed over the lower half of the cell. On commit, the edited text is rejoined with the
 * unchanged upper text into a new SplitCellData.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace CALLADEX
{
    public class DataGridViewSplitCell : DataGridViewCell
    {
#region Implementation

        /// <summary>
        /// Each mask groups the top, middle and bottom flags of one horizontal position, so a
        /// single AND tests the column whatever the row.
        /// </summary>
        private const DataGridViewContentAlignment anyRight  = DataGridViewContentAlignment.TopRight | DataGridViewContentAlignment.MiddleRight | DataGridViewContentAlignment.BottomRight;
        private const DataGridViewContentAlignment anyCenter = DataGridViewContentAlignment.TopCenter | DataGridViewContentAlignment.MiddleCenter | DataGridViewContentAlignment.BottomCenter;

        /// <summary>
        /// Scratch surface shared by every split cell; Paint replaces it with a larger one when a
        /// content area outgrows it, and never shrinks it.
        /// </summary>
        private static Bitmap bitmap = new Bitmap(512, 512);
        /// <summary>
        /// Holds the reference text from SetValue; it is rendered into the upper half and reused by
        /// ParseFormattedValue.
        /// </summary>
        private TextBox       upperTextBox;
        /// <summary>
        /// Holds the value text; it is rendered into the lower half and is also what
        /// GetFormattedValue reports.
        /// </summary>
        private TextBox       lowerTextBox;

        /// <summary>
        /// Both boxes are multiline and borderless, so DrawToBitmap renders wrapped text without a
        /// frame.
        /// </summary>
        public DataGridViewSplitCell()
        {
            upperTextBox             = new TextBox();
            upperTextBox.Multiline   = true;
            upperTextBox.BorderStyle = BorderStyle.None;
            lowerTextBox             = new TextBox();
            lowerTextBox.Multiline   = true;
            lowerTextBox.BorderStyle = BorderStyle.None;
            this.Style = new DataGridViewCellStyle();
        }

        /// <summary>
        /// The copy comes from the base clone; this override adds nothing of its own to it.
        /// </summary>
        public override object Clone()
        {
            return base.Clone() as DataGridViewSplitCell;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

            // Shrinks the cell bounds to the content area by removing borders, then padding. With
            // RightToLeft on, the right padding is applied as the left offset because the layout
            // is mirrored.
            Rectangle cutBounds = cellBounds;
            Rectangle borderWidths = this.BorderWidths(advancedBorderStyle);
            cutBounds.Offset(borderWidths.X, borderWidths.Y);
            cutBounds.Width -= borderWidths.Right;
            cutBounds.Height -= borderWidths.Bottom;
            if (cellStyle.Padding != Padding.Empty)
            {
                if (this.DataGridView.RightToLeft == RightToLeft.Yes)
                {
                    cutBounds.Offset(cellStyle.Padding.Right, cellStyle.Padding.Top);
                }
                else
                {
                    cutBounds.Offset(cellStyle.Padding.Left, cellStyle.Padding.Top);
                }
                cutBounds.Width -= cellStyle.Padding.Horizontal;
                cutBounds.Height -= cellStyle.Padding.Vertical;
            }
            // Grows the shared bitmap only when needed, so every cell can draw into its top-left
            // corner.
            if (bitmap.Width < cutBounds.Width || bitmap.Height < cutBounds.Height)
            {
                bitmap.Dispose();
                bitmap = new Bitmap(cutBounds.Width, cutBounds.Height);
            }

            Rectangle rect = new Rectangle(0, 0, cutBounds.Width, cutBounds.Height);
            // A collapsed content area, for example when padding exceeds the cell size, paints no
            // text halves at all.
            if (rect.Width > 0 && rect.Height > 0)
            {
                int width = cutBounds.Width;
                // For a 39-pixel-high area, the upper half is 19 and the lower half is 39 - 19 + 1
                // = 21. The lower half starts at y = 18, so both halves share row 18 and together
                // fill exactly 39 rows.
                int upperHeight = cutBounds.Height / 2;
                int lowerHeight = cutBounds.Height - upperHeight + 1;

                upperTextBox.Width = width;
                upperTextBox.Height = upperHeight;
                upperTextBox.RightToLeft = this.DataGridView.RightToLeft;
                upperTextBox.Font = cellStyle.Font;

                lowerTextBox.Width = width;
                lowerTextBox.Height = lowerHeight;
                lowerTextBox.RightToLeft = this.DataGridView.RightToLeft;
                lowerTextBox.Font = cellStyle.Font;

                // Colours are only refreshed when the background is requested. The upper half is
                // always beige, and the lower half takes the selection colour only for a selected
                // cell.
                if ((paintParts & DataGridViewPaintParts.Background) != 0)
                {
                    upperTextBox.BackColor = Color.Beige;
                    lowerTextBox.BackColor = ((paintParts & DataGridViewPaintParts.SelectionBackground) != 0 && (cellState & DataGridViewElementStates.Selected) != 0 ? cellStyle.SelectionBackColor : cellStyle.BackColor);
                }

                // The upper box is drawn first so the lower box overwrites the shared row. The
                // separator line below then covers that row.
                upperTextBox.DrawToBitmap(bitmap, new Rectangle(0, 0, width, upperHeight));
                lowerTextBox.DrawToBitmap(bitmap, new Rectangle(0, upperHeight - 1, width, lowerHeight));
                
                // Only the top-left rect of the larger shared bitmap is copied, pixel for pixel,
                // into the content area.
                graphics.DrawImage(bitmap, new Rectangle(cutBounds.Location, cutBounds.Size), rect, GraphicsUnit.Pixel);

                graphics.DrawLine(new Pen(this.DataGridView.GridColor), new Point(cutBounds.Left, cutBounds.Top + upperHeight - 1), new Point(cutBounds.Right, cutBounds.Top + upperHeight - 1));
            }

            // The border is painted last so it sits on top of the blitted content.
            if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
            {
                this.PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            }
        }

        /// <summary>
        /// Returns (-1, -1) while the cell is not in a grid. Otherwise it reserves room for two
        /// halves as tall as the taller box plus 4 pixels. For example, halves of 15 and 20 give 2
        /// * 20 + 4 = 44. The width comes from the upper box alone.
        /// </summary>
        override protected Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize)
        {
            if (this.DataGridView == null) return new Size(-1, -1);

            Size suggestedSize = upperTextBox.GetPreferredSize(new Size(constraintSize.Width, 0));
            Size lowerSize = lowerTextBox.GetPreferredSize(new Size(constraintSize.Width, 0));
            return new Size(suggestedSize.Width, 2 * Math.Max(suggestedSize.Height, lowerSize.Height) + 4);
        }

        public override Type EditType
        {
            get
            {
                return typeof(DataGridViewSplitCellEditingControl);
            }
        }

        /// <summary>
        /// The editor receives the lower text only; the reference in the upper half cannot be
        /// edited.
        /// </summary>
        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            TextBox textBox = this.DataGridView.EditingControl as TextBox;
            if (textBox != null)
            {
                // Uses the box rather than initialFormattedValue, which matches what
                // GetFormattedValue returns anyway.
                textBox.Text = lowerTextBox.Text;
            }
        }

        /// <summary>
        /// Moves the editing panel onto the lower half, one pixel over the separator. For a cell at
        /// Y = 100 with height 40, this gives Y = 119 and height 21. Under the Mono runtime, the
        /// shifted bounds are returned directly without the base layout.
        /// </summary>
        override public Rectangle PositionEditingPanel(Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
        {
            Rectangle newCellBounds = new Rectangle(cellBounds.X, cellBounds.Y + cellBounds.Height / 2 - 1, cellBounds.Width, cellBounds.Height / 2 + 1);
            Rectangle newCellClip   = new Rectangle(cellClip.X, cellClip.Y + cellClip.Height / 2 - 1, cellClip.Width, cellClip.Height / 2 + 1);
            if (Type.GetType("Mono.Runtime") != null) return newCellBounds;

            return base.PositionEditingPanel(newCellBounds, newCellClip, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
        }

        /// <summary>
        /// Location and size are always set from the shifted panel rectangle, whatever setLocation
        /// and setSize say.
        /// </summary>
        public override void PositionEditingControl(bool setLocation, bool setSize, Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
        {
            Rectangle rect = this.PositionEditingPanel(cellBounds, cellClip, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
            this.DataGridView.EditingControl.Location = new Point(rect.X, rect.Y);
            this.DataGridView.EditingControl.Size = new Size(rect.Width, rect.Height);
        }

        protected override bool SetValue(int rowIndex, object value)
        {
            // Only an exact SplitCellData updates the boxes. Any other value, null or a subclass
            // is still stored by the base but leaves the displayed text unchanged.
            if (value != null && value.GetType() == typeof(SplitCellData))
            {
                upperTextBox.Text = (value as SplitCellData).Reference;
                lowerTextBox.Text = (value as SplitCellData).Value;
            }
            return base.SetValue(rowIndex, value);
        }

        /// <summary>
        /// Ignores value and rowIndex and returns the lower text from the last SplitCellData given
        /// to SetValue.
        /// </summary>
        override protected object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, System.ComponentModel.TypeConverter valueTypeConverter, System.ComponentModel.TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            return lowerTextBox.Text;
        }

        /// <summary>
        /// Rebuilds the pair from the stored reference and the edited text. formattedValue must be
        /// non-null, since ToString is called on it.
        /// </summary>
        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, System.ComponentModel.TypeConverter formattedValueTypeConverter, System.ComponentModel.TypeConverter valueTypeConverter)
        {
            return new SplitCellData(upperTextBox.Text, formattedValue.ToString());
        }

        override protected void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            if (this.DataGridView != null)
            {
                // A left click on the cell that is already current starts editing with all text
                // selected, unless the grid only allows programmatic editing.
                Point p = this.DataGridView.CurrentCellAddress;
                if (p.X == e.ColumnIndex && p.Y == e.RowIndex && e.Button == MouseButtons.Left && this.DataGridView.EditMode != DataGridViewEditMode.EditProgrammatically)
                {
                    this.DataGridView.BeginEdit(true);
                }
            }
        }

        /// <summary>
        /// Right wins over centre. For example, MiddleCenter yields Center, while NotSet or any
        /// left alignment yields Left.
        /// </summary>
        internal static HorizontalAlignment TranslateAlignment(DataGridViewContentAlignment align)
        {
            if ((align & anyRight) != 0) return HorizontalAlignment.Right;
            if ((align & anyCenter) != 0) return HorizontalAlignment.Center;
            return HorizontalAlignment.Left;
        }

#endregion
    }
}
