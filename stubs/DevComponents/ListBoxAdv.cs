// Stand-in for DevComponents.DotNetBar.ListBoxAdv (DevComponents DotNetBar, not served): a list box
// with optional check boxes and an ItemCheck event that hands on the checked item, built on the
// WinForms CheckedListBox. Only the members that 034_xWidgets calls.
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public class ListBoxItem
    {
        public string Text { get; set; }
        public CheckState CheckState { get; set; }
    }

    public class ListBoxAdvItemCheckEventArgs : System.EventArgs
    {
        public ListBoxAdvItemCheckEventArgs(ListBoxItem item_)
        {
            Item = item_;
        }

        public ListBoxItem Item { get; private set; }
    }

    public delegate void ListBoxAdvItemCheckEventHandler(object sender, ListBoxAdvItemCheckEventArgs e);

    public class ListBoxAdv : CheckedListBox
    {
        /// <summary>
        /// When false the items cannot be checked.
        /// </summary>
        public bool CheckBoxesVisible { get; set; } = true;

        public new event ListBoxAdvItemCheckEventHandler ItemCheck;

        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            if (!CheckBoxesVisible)
            {
                ice.NewValue = ice.CurrentValue;
                return;
            }
            base.OnItemCheck(ice);
            ItemCheck?.Invoke(this, new ListBoxAdvItemCheckEventArgs(new ListBoxItem { Text = GetItemText(Items[ice.Index]), CheckState = ice.NewValue }));
        }
    }
}
