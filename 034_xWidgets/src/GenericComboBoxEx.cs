namespace xWidgets
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A combo box over a model's rows (filled by ModelBs.SetComboEx) that selects and returns rows
    /// by their id; the drop-down shows the DropDownColumns side by side.
    /// </summary>
    public class GenericComboBoxEx : ComboBox
    {
        private string[] m_Columns = new string[0];

        public string DropDownColumns
        {
            get { return string.Join(",", m_Columns); }
            set
            {
                m_Columns = string.IsNullOrEmpty(value) ? new string[0] : value.Split(',');
                DrawMode = m_Columns.Length > 1 ? DrawMode.OwnerDrawFixed : DrawMode.Normal;
            }
        }

        /// <summary>
        /// Selects the row whose id is id_; when id_ is null or not in the list, the row of default_.
        /// </summary>
        public void Set(int? id_, eBsAdditions default_)
        {
            int index_ = id_.HasValue ? IndexOfId(id_.Value) : -1;
            if (index_ < 0)
            {
                index_ = IndexOfId((int)default_);
            }
            SelectedIndex = index_;
        }

        /// <summary>
        /// The id of the selected row, or default_ when no row is selected.
        /// </summary>
        public int GetSelected(eBsAdditions default_)
        {
            int? id_ = SelectedIndex < 0 ? null : ValueOf(SelectedItem, ValueMember);
            return id_ ?? (int)default_;
        }

        public int GetSelected()
        {
            return GetSelected(eBsAdditions.Select);
        }

        internal int? ValueOf(object item_, string member_)
        {
            object value_ = FilterItemOnProperty(item_, member_);
            return value_ == null ? (int?)null : Convert.ToInt32(value_);
        }

        private int IndexOfId(int id_)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (ValueOf(Items[i], ValueMember) == id_)
                {
                    return i;
                }
            }
            return -1;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                object item_ = Items[e.Index];
                Brush brush_ = (e.State & DrawItemState.Selected) != 0 ? SystemBrushes.HighlightText : SystemBrushes.ControlText;
                if ((e.State & DrawItemState.ComboBoxEdit) != 0)
                {
                    e.Graphics.DrawString(GetItemText(item_), e.Font, brush_, e.Bounds);
                }
                else
                {
                    int width_ = e.Bounds.Width / m_Columns.Length;
                    for (int i = 0; i < m_Columns.Length; i++)
                    {
                        string text_ = Convert.ToString(FilterItemOnProperty(item_, m_Columns[i].Trim()));
                        e.Graphics.DrawString(text_, e.Font, brush_, new RectangleF(e.Bounds.X + i * width_, e.Bounds.Y, width_, e.Bounds.Height));
                    }
                }
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }
}
