/*
 * Checks the four accounting report forms against a sample organisation abonent: which abonents
 * are offered them, the file names they build, and the shape of the layouts they load. open
 * creates a form by its type name through FormStart, and pages loads that form's layout into a
 * TabControlFake and returns its tabs as grids. panels flattens a grid and its nested grids
 * depth-first, and cells gathers the attribute cells of all of them. Each call to open makes a new
 * form, so the tests share only the static abonent and assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.forms;
using Xunit;

namespace WpfForms.Tests
{
    /// <summary>
    /// The accounting reports (NoBuhotch506/507, NoBoUpr501/502): whom they are for, their names,
    /// and their layouts as the forms' code walks them.
    /// </summary>
    public class BuhOtchTests
    {
        /// <summary>
        /// The order matters: the second test compares the names offered to ul with this array as a
        /// sequence.
        /// </summary>
        static readonly string[] forms = { "NoBoUpr501", "NoBoUpr502", "NoBuhotch506", "NoBuhotch507" };
        static readonly Assembly asm = typeof(WpfFormsRes.forms.rs.un_p2_1).Assembly;
        /// <summary>
        /// A ten-digit Inn with a Kpp marks an organisation; the first test contrasts it with a
        /// twelve-digit Inn.
        /// </summary>
        static readonly Abonent ul = new Abonent { Inn = "7701234567", Kpp = "770101001", Taxcode1 = "7701" };

        static generic_nbo open(string name)
        {
            // Find returns null for a name not offered to ul, so createForm then gets no type.
            Type t = FormStart.getFormTypes(asm, ul).Find(x => x.Name == name);
            return (generic_nbo)FormStart.createForm(t, ul, new FormInfo { PeriodOnForm = PeriodInfo.parse("year_1-2025") });
        }

        static List<GridSplittered2> pages(string name)
        {
            TabControlFake tabs = new TabControlFake();
            // Only the layout's "tabs" node is read; each tab becomes one page of the fake tab
            // control.
            tabs.initFromXml(FormStart.loadLayout(open(name), AppDomain.CurrentDomain.BaseDirectory).DocumentElement.SelectSingleNode("tabs"));
            return tabs.Pages.Cast<GridSplittered2>().ToList();
        }

        static IEnumerable<GridSplittered2> panels(GridSplittered2 g)
        {
            // The grid comes before its nested grids, so panels(g).First() is g itself and a
            // nested panel follows its parent.
            return new[] { g }.Concat(g.Rows.SelectMany(r => r).OfType<GridSplittered2>().SelectMany(panels));
        }

        static IEnumerable<AttribFakeGeneric> cells(GridSplittered2 g)
        {
            // Only AttribFakeGeneric cells are kept; nested grids in a row are reached through
            // panels instead.
            return panels(g).SelectMany(p => p.Rows.SelectMany(r => r)).OfType<AttribFakeGeneric>();
        }

        [Fact]
        public void OfferedToOrganisationsOnlyAndNamedByTheirPrefix()
        {
            // An abonent with a twelve-digit Inn and no Kpp gets none of the four forms.
            Assert.DoesNotContain(FormStart.getFormTypes(asm, new Abonent { Inn = "770123456789" }), t => forms.Contains(t.Name));
            Assert.Equal(forms, FormStart.getFormTypes(asm, ul).Select(t => t.Name).Where(forms.Contains));
            // The 507 name carries Taxcode1 twice, then Inn and Kpp joined, eight digits and a
            // GUID.
            Assert.Matches(@"^NO_BUHOTCH_7701_7701_7701234567770101001_\d{8}_[0-9A-F-]{36}\.xml$", open("NoBuhotch507").getFilename());
            Assert.StartsWith("NO_BOUPR_", open("NoBoUpr502").getFilename());

            XmlDocument fl = new XmlDocument();
            fl.LoadXml("<Файл><Документ><СвНП><НПФЛ ИННФЛ='770123456789'/></СвНП></Документ></Файл>");
            generic_nbo proc = open("NoBuhotch506");
            // The abonent read from an individual's file (НПФЛ) is rejected by the form as well.
            Assert.False(proc.IsGoodAbonentType(proc.readAbonentDataFromXml(fl)));
        }

        [Fact]
        public void BuhotchLayoutHasThePagesAndCellsTheCodeIndexes()
        {
            List<GridSplittered2> p = pages("NoBuhotch507");
            Assert.Equal(12, p.Count);
            Assert.Equal("111", p[0].Id);
            GridSplittered2 np = panels(p[0]).Single(g => g.TagName == "atribsNp");
            Assert.Subset(new HashSet<string>(cells(np).Select(c => c.Id)), new HashSet<string> { "ОКОПФ", "ОКПО", "ОКФС", "ОКЕИ", "ДатаУтвОтч" });
            Assert.Equal(AttribFakeGeneric.KIND_BARCODE, cells(p[0]).Single(c => c.Id == "a49").Kind);
            Assert.Contains(cells(p[1]), c => c.Id == "КодРегион");
            Assert.Equal(new[] { "Баланс", "ПрибУб", "ОтчетИзмКап", "ДвижениеДен", "ЦелИсп" }, new[] { 2, 4, 6, 8, 10 }.Select(i => p[i].TagName));
            // Skip(3) covers the nine pages from the fourth on, and each of them must start out
            // excluded.
            Assert.True(p.Skip(3).All(g => g.IsExcludable && g.Excluded));

            // The balance calc reads cells 3 to 5 of the first row of each panel of a block but the inline ones.
            foreach (string id in new[] { "ВнеОбА", "ОбА", "КапРез", "ЦелевФин", "ДолгосрОбяз", "КраткосрОбяз" })
                foreach (GridSplittered2 g in panels(panels(p[2]).Single(x => x.Id == id)).Where(x => !x.PassHalf))
                    Assert.True(g.Rows[0].Skip(3).Take(3).Count(c => (c as AttribFakeGeneric)?.Kind == "TextBox1") == 3, id);

            // Every breakdown row is written inside a panel that names it, and each name has its row.
            List<GridSplittered2> all = p.SelectMany(panels).ToList();
            // refs keeps duplicates, so a Ref used twice makes it longer than the distinct
            // NameRefs and fails the check.
            List<string> refs = all.Where(g => g.Ref != null && g.Ref != "НПЮЛ" && g.Ref != "Документ").Select(g => g.Ref).ToList();
            Assert.Equal(refs.OrderBy(s => s), all.Where(g => g.NameRef != null).Select(g => g.NameRef).Distinct().OrderBy(s => s));
            Assert.Equal(4, all.Count(g => (g.Id == "ПредГод" || g.Id == "ОтчетГод") && g.TagName.StartsWith("ВПок")));

            // NoBuhotch507 renames these barcodes of the shared layout.
            List<string> codes = p.SelectMany(cells).Where(c => c.Kind == AttribFakeGeneric.KIND_BARCODE).Select(c => c.TagName).ToList();
            // Assert.Subset only asks that every listed tag is among the barcode tags; the layout
            // may have more.
            Assert.Subset(new HashSet<string>(codes), new HashSet<string>("6028 6035 6066 6103 6110 6134 6165 6172 6196 6202 6219".Split(' ').Select(s => "1050" + s)));
        }

        [Fact]
        public void BoUprLayoutHasThePagesAndPanelsTheCodeIndexes()
        {
            List<GridSplittered2> p = pages("NoBoUpr502");
            Assert.Equal(new[] { "Баланс", "ПрибУб", "ОтчетИзмКап", "ДвижениеДен", "ЦелИсп" }, p.Skip(2).Select(g => g.TagName));
            // Single also fails when an Id appears more than once under the balance page.
            Assert.True(new[] { "КапРез", "ЦелевСредства", "ФондИмущИнЦФ" }.All(id => panels(p[2]).Single(g => g.Id == id).IsExcludable));
            Assert.Contains(cells(p[4]), c => c.Kind == AttribFakeGeneric.KIND_BARCODE);
            Assert.Subset(new HashSet<string>(cells(p[4]).Select(c => c.Id)), new HashSet<string> { "3500", "a260", "a279" });
        }
    }
}
