/*
 * Describes one combo box entry: an ID, a display name, an ItemStatus type, a checked flag and a
 * sub-item flag. The ID and the sub-item flag are set only by the constructor, while the name,
 * type and checked state can change later. ToString supplies the display text, and Color maps the
 * type to a text color.
 */
using System;

namespace calraFen
{
    public partial class bralevoComboBoxItem
    {
        private bool _isSubItem;
        private Guid _id;
        private ItemStatus _type;
        private bool m_Checked;
        private string _name;

        public bralevoComboBoxItem(ItemStatus type, Guid id, string name, bool isSubItem)
        {
            _id = id;
            _type = type;
            _name = name;
            _isSubItem = isSubItem;
        }

        public bool Checked
        {
            get { return m_Checked; }
            set { m_Checked = value; }
        }

        public bool IsSubItem
        {
            get { return _isSubItem; }
        }

        public Guid ID
        {
            get { return _id; }
        }

        public ItemStatus Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public System.Drawing.Color Color
        {
            get
            {
                // Ausgabe gives red, Einnahme gives green and undefiniert gives the system
                // window-text color; any other ItemStatus value gives orange.
                switch (_type)
                {
                    case ItemStatus.Ausgabe:
                        return System.Drawing.Color.Red;

                    case ItemStatus.Einnahme:
                        return System.Drawing.Color.Green;

                    case ItemStatus.undefiniert:
                        return  System.Drawing.SystemColors.WindowText;
                    default:
                        return System.Drawing.Color.Orange;
                }
            }

        }
        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// The hash depends only on the ID, so renaming or re-typing an item leaves its hash
        /// unchanged.
        /// </summary>
        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }
    }
}
