using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CALLADEX
{
    /// <summary>
    /// Column whose cell template is a split cell, so new rows get split cells.
    /// </summary>
    public class DataGridViewSplitCellColumn : DataGridViewColumn
    {
#region Implementation

        public DataGridViewSplitCellColumn()
            : base(new DataGridViewSplitCell())
        {
        }

#endregion
    }
}
