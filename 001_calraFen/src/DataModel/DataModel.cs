/*
 * Models one split entry with purpose text, an optional category ID and a decimal value. The
 * category name is not stored; it is looked up through AppData.Database each time it is read. The
 * file also defines the CompareType enumeration.
 */
using System;

namespace calraFen
{
    /// <summary>
    /// Members carry explicit integer values, so a stored or cast number keeps mapping to the same
    /// comparison.
    /// </summary>
    public enum CompareType
    {
        Equals=0,
        Contains=1,
        Empty=2,
        LowerThan=3,
        GreaterThan =4,

    }

    public class SplitEntry : ICloneable
    {
        string m_purpose;
        Guid? m_categoryID;
        decimal m_value;

        public SplitEntry()
        {

        }

        public SplitEntry(string Purpose, Guid? CategoryID, decimal Value)
        {
            m_purpose = Purpose;
            m_categoryID = CategoryID;
            m_value = Value;
        }


        /// <summary>
        /// Kategorie ID
        /// </summary>
        public Guid? CategoryID
        {
            get { return m_categoryID; }
            set { m_categoryID = value; }
        }

        /// <summary>
        /// Verwendungszweck
        /// </summary>
        public string Purpose
        {
            get { return m_purpose; }
            set { m_purpose = value; }
        }

        /// <summary>
        /// Kategorie
        /// </summary>
        public string Category
        {
            // Returns an empty string both when no category ID is set and when the lookup finds no
            // row, so callers cannot tell these two cases apart.
            get
            {
                if (m_categoryID.HasValue)
                {
                    Data.CategoriesRow row = AppData.Database.GetEntriesTable().GetCategoryRow(m_categoryID.Value);
                    if (row != null)
                        return row.Name;
                    else
                        return string.Empty;
                }
                else
                    return string.Empty;


            }
        }
        /// <summary>
        /// Wert
        /// </summary>
        public decimal Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        #region ICloneable Members

        /// <summary>
        /// The copy is shallow, but every field is a value type or an immutable string, so the
        /// clone shares nothing mutable.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }


}
