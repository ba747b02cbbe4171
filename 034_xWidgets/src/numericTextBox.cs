namespace xWidgets
{
    using System.Windows.Forms;

    /// <summary>
    /// A text box that takes digits only, up to Maximum (no limit when Maximum is 0).
    /// </summary>
    public class numericTextBox : TextBox
    {
        public int Maximum { get; set; }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar))
            {
                string text_ = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.KeyChar.ToString());
                long value_;
                if (!char.IsDigit(e.KeyChar) || !long.TryParse(text_, out value_) || (Maximum > 0 && value_ > Maximum))
                {
                    e.Handled = true;
                }
            }
            base.OnKeyPress(e);
        }
    }
}
