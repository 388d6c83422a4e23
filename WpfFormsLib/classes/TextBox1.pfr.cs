using System.Windows.Controls;
using System.Windows.Media;

namespace WpfFormsLib.classes
{
    public partial class TextBox1
    {
        /// <summary>The layout's formula of the field (Formula); empty takes the field out of the calculation.</summary>
        public string CalcMember
        {
            get { return Formula; }
            set { Formula = value; }
        }

        /// <summary>The button beside the field that shows its reference list.</summary>
        internal Button RefButt { get; set; }

        /// <summary>The field has a button for its reference list.</summary>
        public bool IsHasButton
        {
            get { return RefButt != null; }
        }

        public Button getRefButt()
        {
            return RefButt;
        }

        /// <summary>Checks the text (check()) and shows the field pink while it breaks a rule.</summary>
        public void checkAndRed()
        {
            if (check() == null) ClearValue(BackgroundProperty);
            else Background = Brushes.Pink;
        }

        /// <summary>The field takes an organisation's or an individual's INN: 10 or 12 digits.</summary>
        public static void setSimpleRestrInn(TextBox1 tb)
        {
            tb.restr = "-1☻string☺4☻\\d{10}|\\d{12}";
        }

        /// <summary>The field takes an individual's INN: 12 digits.</summary>
        public static void setSimpleRestrInnFL(TextBox1 tb)
        {
            tb.restr = "-1☻string☺4☻\\d{12}";
        }
    }
}
