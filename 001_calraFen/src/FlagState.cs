using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace calraFen
{
    public sealed class FlagState : SettingsBase
    {
        private bool[] flags;

        public FlagState()
        {
        }

        public bool[] GetFlags()
        {
            return flags;
        }

        public void SetFlags(bool[] value)
        {
            flags = value;
        }
    }
    public sealed class SplitEntryList : BindingList<calraFen.SplitEntry>
    {
        public SplitEntryList()
        {
        }

        public decimal SumValues()
        {
            decimal sum = new decimal(0);
            foreach (SplitEntry entry in this) {
                sum += entry.Value;
            }
            return sum;
        }
    }
}
