using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.classes;

namespace WpfFormsLib
{
    public static partial class engineLib
    {
        /// <summary>A message shown over the window.</summary>
        public static void tell(string s, Window owner)
        {
            if (owner == null) tell(s);
            else MessageBox.Show(owner, s, getProgName());
        }

        /// <summary>Logs the line; toUser: also tells it to the user.</summary>
        public static void log(string s, bool toUser)
        {
            log(s);
            if (toUser) tell(s);
        }

        /// <summary>The text field a reference button (or its clear button) belongs to; null for a button of no field.</summary>
        public static TextBox1 getTextBoxFromButton(Button b)
        {
            Panel p = b == null ? null : b.Parent as Panel;
            return p == null ? null : p.Children.OfType<TextBox1>().FirstOrDefault();
        }
    }
}
