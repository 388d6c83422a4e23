/*
 * Tab control whose template's add button appends a new tab each time it is clicked. Each new tab
 * has header "справка", takes its look from the stored item template and holds a panel built from
 * the stored XML node.
 */
using System.Windows.Controls;
using WpfFormsLib.classes.fake;
using WpfFormsLib.forms;
using WpfFormsLib;
using System.Windows;
using System.Xml;
using WpfFormsLib.classes.nabivalka.panelext;
using System.Windows.Controls.Primitives;

namespace WpfFormsRes.forms.fns.ndfl2.ver505
{
    public class TabControl2Ndfl_Inner : TabControl
    {
        FormProcGeneric proc;
        XmlNode node1;
        ControlTemplate templItem;
        Button btnAdd;

        public TabControl2Ndfl_Inner(ControlTemplate templItem1, XmlNode node2, FormProcGeneric proc1)
        {
            templItem = templItem1;
            node1 = node2;
            proc = proc1;
        }


        /// <summary>
        /// The template must contain a Button named btnAdd; without it the subscription throws
        /// NullReferenceException.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            btnAdd = GetTemplateChild("btnAdd") as Button;
            btnAdd.Click += btnAdd_Click;
        }

        /// <summary>
        /// Each click builds a fresh GridSplittered2 from node1, so no two tabs share a panel; if
        /// getElement returns something other than a PanelMul, the tab's content is null.
        /// </summary>
        void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            GridSplittered2 g = new GridSplittered2();
            g.initFromXml(node1);
            PanelMul pm = g.getElement(proc) as PanelMul;
            TabItem t = new TabItem();
            t.Template = templItem;
            t.Header = "справка";
            t.Content = pm;
            this.Items.Add(t);
        }


    }
}
