/*
 * A mutable pair of strings: a reference and a value. The split cell stores this pair as its
 * value, showing the reference above and letting only the value be edited.
 */
namespace CALLADEX
{
    public class SplitCellData
    {
#region implementation

        protected string          reference;
        protected string          value;

        public SplitCellData(string reference, string value)
        {
            this.reference = reference;
            this.value     = value;
        }

        public void SetReference(string reference)
        {
            this.reference = reference;
        }

        public void SetValue(string value)
        {
            this.value = value;
        }

        public string Reference
        {
            get
            {
                return this.reference;
            }
        }

        public string Value
        {
            get
            {
                return this.value;
            }
        }

#endregion
    }
}
