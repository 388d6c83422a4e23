/*
 * Checks the VAT return NoNds505 created through FormStart for a fixed abonent. The tests cover
 * its period codes, the import filter and format check, the naming of a book's file from the main
 * file's name, and the layout's book sets matched against the form's private map of books. Book
 * classes are created with FormatterServices.GetUninitializedObject, which runs no constructor, so
 * only members that need no controls are called on them. parts flattens the fake layout tree that
 * the layout test walks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.forms;
using WpfFormsRes.forms.fns.nds;
using WpfFormsRes.forms.fns.nds.nds505;
using Xunit;

namespace WpfForms.Tests
{
    /// <summary>The VAT return NoNds505: its layout's books, the names of its main file and its books' files, the codes of Период.</summary>
    public class NdsTests
    {
        /// <summary>
        /// The type is taken from the list getFormTypes gives for this abonent, not straight from
        /// typeof, so the form is found only if it is offered to the abonent.
        /// </summary>
        static NoNds505 open(string period)
        {
            Abonent abn = new Abonent { Inn = "7701234567", Kpp = "770101001", Taxcode1 = "7701" };
            Type t = FormStart.getFormTypes(typeof(NoNds505).Assembly, abn).Find(x => x.Name == "NoNds505");
            return (NoNds505)FormStart.createForm(t, abn, new FormInfo { PeriodOnForm = PeriodInfo.parse(period) });
        }

        /// <summary>
        /// Smallest import candidate: a Файл root with the given ИдФайл, ВерсФорм 5.05 and an empty
        /// Документ. idFile is pasted into the markup unescaped, so it must not contain a quote.
        /// </summary>
        static XmlDocument file(string idFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Файл ИдФайл='" + idFile + "' ВерсФорм='5.05'><Документ/></Файл>");
            return doc;
        }

        [Fact]
        public void PeriodIsTheQuartersOrTheMonthsWithItsReorganisationCode()
        {
            // Each period yields two codes, the ordinary one and the reorganisation one: quarter 2
            // gives 22 and 54, and month 3 gives 03 and 73.
            Assert.Equal(new[] { "22", "54" }, open("kvartal_2-2026").getPeriodCodesOfForm());
            Assert.Equal(new[] { "03", "73" }, open("month_3-2026").getPeriodCodesOfForm());
        }

        [Fact]
        public void ImportTakesTheMainFileNotABook()
        {
            NoNds505 proc = open("kvartal_1-2026");
            // The file dialog filter shows only NO_NDS_*.xml. The format check is empty for a
            // main-file name and not empty for a book name with the NO_NDS.8 prefix.
            Assert.Equal("Файлы NO_NDS_*.xml|NO_NDS_*.xml", proc.getFilterForImportFile(null));
            Assert.Empty(proc.checkImportingFormat(file("NO_NDS_7701_7701_7701234567770101001_20260420_x")));
            Assert.NotEmpty(proc.checkImportingFormat(file("NO_NDS.8_7701_7701_7701234567770101001_20260420_x")));
        }

        [Fact]
        public void BookFileIsNamedByItsPrefixAndTheMainFilesCodes()
        {
            // The book's controls are not made: only its naming runs.
            TabControlNds505Generic book = (TabControlNds505Generic)FormatterServices.GetUninitializedObject(typeof(TabControlNds505p81));
            // IsDevMode is a shared static, so it is switched on only for the call and restored in
            // finally, even if the call throws.
            bool dev = engineLib.IsDevMode;
            engineLib.IsDevMode = true;
            try
            {
                book.createIdFile("NO_NDS_7701_7702_7701234567770101001_20260420_5a1c");
            }
            finally
            {
                engineLib.IsDevMode = dev;
            }
            // From the main name, the book keeps both tax-office codes, Inn+Kpp and the date. It
            // replaces the prefix with NO_NDS.81 and ends in 100 where the main name ends in 5a1c.
            Assert.Equal("NO_NDS.81_7701_7702_7701234567770101001_20260420_100", book.IdFile);
            Assert.Equal("ПризнСвед81", book.getPrizSvedAtribName());
        }

        /// <summary>
        /// Flattens a fake layout tree depth first: the node itself, then every cell of every row
        /// of a GridSplittered2 or every page of a TabControlFake, each walked the same way. Other
        /// nodes add no children.
        /// </summary>
        static IEnumerable<object> parts(IFake f)
        {
            IEnumerable<IFake> inner = f is GridSplittered2 g ? g.Rows.SelectMany(r => r)
                : f is TabControlFake t ? t.Pages : Enumerable.Empty<IFake>();
            return new object[] { f }.Concat(inner.SelectMany(parts));
        }

        [Fact]
        public void LayoutHasEachBookWithItsElementAndTheFieldsItsClassManages()
        {
            NoNds505 proc = open("kvartal_1-2026");
            TabControlFake tabs = new TabControlFake();
            tabs.initFromXml(FormStart.loadLayout(proc, AppDomain.CurrentDomain.BaseDirectory).DocumentElement.SelectSingleNode("tabs"));
            // Collects every tab set anywhere in the layout, so the set whose first panel is a
            // given book's page element can be found.
            List<TabControlFake> sets = parts(tabs).OfType<TabControlFake>().ToList();
            // The private mapPrilsPages maps each book's page element tag to its class. Its keys
            // must be exactly the seven keys of elements, compared sorted.
            var books = (Dictionary<string, Type>)typeof(NoNds505).GetField("mapPrilsPages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proc);
            var elements = new Dictionary<string, string> { { "КнПокСтр", "КнигаПокуп" }, { "КнПокДЛСтр", "КнигаПокупДЛ" },
                { "КнПродСтр", "КнигаПрод" }, { "КнПродДЛСтр", "КнигаПродДЛ" }, { "ЖУчВыстСчФСтр", "ЖУчВыстСчФ" },
                { "ЖУчПолучСчФСтр", "ЖУчПолучСчФ" }, { "ВыстСчФ_173.5", null } };
            Assert.Equal(elements.Keys.OrderBy(k => k), books.Keys.OrderBy(k => k));
            foreach (KeyValuePair<string, Type> b in books)
            {
                TabControlFake set = sets.Single(t => t.getPanelFirst().TagName == b.Key);
                // A set's UnionTag is the element that encloses the book's pages; for
                // ВыстСчФ_173.5 it is expected to be null.
                Assert.Equal(elements[b.Key], set.UnionTag);
                object book = FormatterServices.GetUninitializedObject(b.Value);
                // IdsFirst and IdsLast are read from an uninitialised instance, and a null array
                // counts as empty. The book's ПризнСвед attribute must be among these tags, and
                // each tag must occur as an attribute somewhere in the book's page.
                string[] managed = new[] { "IdsFirst", "IdsLast" }
                    .SelectMany(n => (string[])typeof(TabControlNds505Generic).GetProperty(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(book) ?? new string[0])
                    .ToArray();
                Assert.Contains(((TabControlNds505Generic)book).getPrizSvedAtribName(), managed);
                List<string> tags = parts(set.getPanelFirst()).OfType<AttribFakeGeneric>().Select(a => a.TagName).ToList();
                Assert.All(managed, tag => Assert.Contains(tag, tags));
            }
            // Every grid that names a PanelClass must resolve through findClass to a PanelMul
            // class.
            Assert.All(parts(tabs).OfType<GridSplittered2>().Where(g => g.PanelClass != null),
                g => Assert.NotNull(proc.findClass(g.PanelClass, typeof(PanelMul))));
        }
    }
}
