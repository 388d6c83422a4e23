/*
 * Tab control whose tab strip scrolls sideways by one line for each click of two repeat buttons
 * taken from its template.
 */
using System.Windows.Controls;
using WpfFormsLib.classes.fake;
using WpfFormsLib.forms;
using WpfFormsLib;
using System.Windows;
using WpfFormsLib.classes.nabivalka.panelext;
using System.Windows.Controls.Primitives;

namespace WpfFormsRes.forms.fns.ndfl2.ver505
{
    public class TabControl2Ndfl : TabControl
    {
        FormProcGeneric proc;
        GridSplittered2 grid1;
        ScrollViewer scroll;
        RepeatButton btnPrev, btnNext;

        public TabControl2Ndfl(GridSplittered2 g, FormProcGeneric proc1)
        {
            grid1 = g;
            proc = proc1;
        }

        /// <summary>
        /// The template must contain btnPrev, btnNext and svTP. A missing button makes the
        /// subscription here throw NullReferenceException, and a missing svTP throws on the first
        /// click.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            btnPrev = GetTemplateChild("btnPrev") as RepeatButton;
            btnNext = GetTemplateChild("btnNext") as RepeatButton;
            scroll = GetTemplateChild("svTP") as ScrollViewer;
            btnPrev.Click += btnPrev_Click;
            btnNext.Click += btnNext_Click;
        }

        void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // LineRight and LineLeft move the svTP viewer one line step, so tabs beyond the
            // visible area can be reached.
            scroll.LineRight();
        }

        void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            scroll.LineLeft();
        }

        internal void addMan()
        {
        }
    }
}
