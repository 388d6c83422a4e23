/*
 * Checks the NoRaschsv501n contribution form's layout and the control rules that `Tester`
 * evaluates. The first test loads the tab layout into a fake tab control and looks for a nested
 * set of pages inside section one. The second opens forms by class name from the whole resources
 * assembly and asks which employee buttons can be cleared. The third runs rule strings against XML
 * nodes.
 */
using System;
using System.Linq;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.classes.nabivalka.shematron;
using WpfFormsLib.forms;
using Xunit;

namespace WpfForms.Tests
{
    /// <summary>Insurance contributions NoRaschsv501n: its sections that are page sets, and the format's control rules.</summary>
    public class RsvTests
    {
        [Fact]
        public void AppendixOneIsARepeatablePageSetWrittenIntoSectionOne()
        {
            Abonent abn = new Abonent { Inn = "7701234567", Kpp = "770101001" };
            Type t = FormStart.getFormTypes(typeof(WpfFormsRes.forms.rs.un_p2_1).Assembly, abn).Find(x => x.Name == "NoRaschsv501n");
            FormProcGeneric proc = FormStart.createForm(t, abn, new FormInfo { PeriodOnForm = PeriodInfo.parse("kvartal_1-2026") });
            TabControlFake tabs = new TabControlFake();
            tabs.initFromXml(FormStart.loadLayout(proc, AppDomain.CurrentDomain.BaseDirectory).DocumentElement.SelectSingleNode("tabs"));
            Assert.Equal("ОбязПлатСВ", ((GridSplittered2)tabs.Pages[1]).TagName);
            // Exactly one page is itself a tab control, the repeatable appendix set: clonable, a
            // union and without a union tag.
            TabControlFake set = tabs.Pages.OfType<TabControlFake>().Single();
            Assert.True(set.IsClonable && set.Union && set.UnionTag == null);
            Assert.Equal("РасчСВ_ОПС_ОМС", set.getPanelFirst().TagName);
            // The set's first panel refers to the ОбязПлатСВ page's NameRef, which ties the
            // appendix into section one.
            Assert.Equal(((GridSplittered2)tabs.Pages[1]).NameRef, set.getPanelFirst().Ref);
            Assert.Equal(new[] { "РасчСВ_ОПС_ОМС", "РасчСВ_ОМС", "РасчСВ_ОПС428", "РасчСВ_ДСО" },
                set.Pages.Cast<GridSplittered2>().Select(g => g.TagName));
        }

        [Fact]
        public void EmployeeButtonHasAClearButtonOnlyWhereTheFormClearsIt()
        {
            Abonent abn = new Abonent { Inn = "7701234567", Kpp = "770101001" };
            // The type is taken from all types of the assembly rather than from `getFormTypes`, so
            // it is not filtered by abonent.
            Func<string, FormProcGeneric> open = n => FormStart.createForm(typeof(WpfFormsRes.forms.rs.un_p2_1).Assembly.GetTypes()
                .Single(x => x.Name == n), abn, new FormInfo { PeriodOnForm = PeriodInfo.parse("kvartal_1-2026") });
            // The same employee plugin can be cleared on NoRaschsv502 but not on NoRaschsv501n.
            Assert.False(open("NoRaschsv501n").isRefButtonClearable("custom:RefPluginEmploRsv"));
            Assert.True(open("NoRaschsv502").isRefButtonClearable("custom:RefPluginEmploRsv"));
            Assert.True(open("pfr_szv_stazh").isRefButtonClearable("custom:RefPluginEmploPfr"));
        }

        [Fact]
        public void ControlRulesAreXPathsFromThePanelsElement()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<ПерсСвСтрахЛиц Период='31'><СвВыплСВОПС><СвВыпл><СвВыплМК Месяц='05'/><СвВыплМК Месяц='01'/>"
                + "</СвВыпл></СвВыплСВОПС><НПИП ИННФЛ='900123456789'/><НПИП ИННФЛ=''/></ПерсСвСтрахЛиц>");
            // Bracketed paths are taken from the node under test; ../../../ climbs from СвВыплМК
            // through СвВыпл and СвВыплСВОПС to ПерсСвСтрахЛиц, whose Период is 31.
            string month = "( [@Месяц]=04 or [@Месяц]=05 or [@Месяц]=06 ) and ( [../../../@Период]=31 or [../../../@Период]=52 )";
            XmlNodeList months = doc.SelectNodes("//СвВыплМК");
            // The first node has Месяц 05 and is in the list, while the second has 01 and is not.
            Assert.True(Tester.isTrue(month, months[0]));
            Assert.False(Tester.isTrue(month, months[1]));
            // For 900123456789, substring(3,10) gives 0123456789, so the first part holds, but the
            // first two digits are 90, so the rule is false; for an empty value both comparisons
            // are against NaN, and != is then true.
            string inn = "(substring([@ИННФЛ],3,10)!=1234567890) and (substring([@ИННФЛ],1,2)!=90)";
            XmlNodeList ips = doc.SelectNodes("//НПИП");
            Assert.False(Tester.isTrue(inn, ips[0]));
            Assert.True(Tester.isTrue(inn, ips[1]));
        }
    }
}
