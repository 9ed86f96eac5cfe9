/*
 * A DataGridView subclass that overrides grid key handling but hands every key unchanged to the
 * base implementation.
 */
using System.Windows.Forms;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace CALLADEX
{
    public class CustomDataGridView : DataGridView
    {
#region Implementation

        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            return base.ProcessDataGridViewKey(e);
        }

#endregion
    }
}
