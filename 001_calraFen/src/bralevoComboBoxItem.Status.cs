namespace calraFen
{
    public partial class bralevoComboBoxItem
    {
        /// <summary>
        /// Kind of a category item: expense, income or neither
        /// </summary>
        public enum ItemStatus
        {
            Ausgabe,
            Einnahme,
            undefiniert
        }
    }
}
