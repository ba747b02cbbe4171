using DevComponents.DotNetBar;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace xWidgets
{
    [ToolboxItem(true), Description("ListBoxControlEx")]
    public class ListBoxControlEx : ListBoxAdv
    {
        /// <summary>
        /// The caption is matched exactly against item text, so an item equal to it is treated as
        /// the "All" entry.
        /// </summary>
        [Description("Name For All item")]
        public string AllItem { get { return m_All; } set { m_All = value; } }
        private string m_All = "All";

        /// <summary>
        /// Create list box control filled with the given items
        /// </summary>
        /// <param name="items_">Items to add to the list</param>
        /// <param name="fCheckBoxes">If true the items show check boxes</param>
        public ListBoxControlEx(List<string> items_, bool fCheckBoxes = true)
        {
            // Items are added in list order, so the on-screen order matches the given list; a null
            // list throws here.
            foreach (string d in items_) Items.Add(d);
            base.CheckBoxesVisible = fCheckBoxes;
            base.ItemCheck += ListBoxControlEx_ItemCheck;
        }

        private void ListBoxControlEx_ItemCheck( object sender, ListBoxAdvItemCheckEventArgs e )
        {
            ListBoxControlEx cbLBox = ( ListBoxControlEx ) sender;
            if ( e.Item.Text == AllItem )
            {
                // Only reads the check state; nothing else changes when the "All" entry is
                // checked.
                CheckState b_ = e.Item.CheckState;
            }
        }
    }
}
