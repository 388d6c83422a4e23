/*
 * Covers the tax forms derived from generic_nbo_reorg. `open` builds an abonent with an INN, KPP
 * and tax code, lets `getFormTypes` pick the form type by class name from the types offered to
 * that abonent, and creates the form with the given period key. The tests then check the file name
 * and version, the period and ПоМесту codes, the reorganisation helpers and the subdivision
 * plugin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.forms;
using Xunit;

namespace WpfForms.Tests
{
    /// <summary>Tax forms of generic_nbo_reorg: names, the codes of Период and ПоМесту, the reorganisation rules.</summary>
    public class ReorgTests
    {
        static generic_nbo_reorg open(string name, string period)
        {
            Abonent abn = new Abonent { Inn = "7701234567", Kpp = "770101001", Taxcode1 = "7701" };
            // `Find` returns null when the abonent is not offered the form, and `createForm` is
            // then handed a null type.
            Type t = FormStart.getFormTypes(typeof(WpfFormsRes.forms.rs.un_p2_1).Assembly, abn).Find(x => x.Name == name);
            return (generic_nbo_reorg)FormStart.createForm(t, abn, new FormInfo { PeriodOnForm = PeriodInfo.parse(period) });
        }

        [Fact]
        public void Reorg1FormIsVersionedByItsClassName()
        {
            generic_nbo_reorg proc = open("NoKntmsz503", "kvartal_1-2026");
            // The expected prefix holds the form code, the tax code 7701 twice, and the INN
            // followed directly by the KPP.
            Assert.StartsWith("NO_KNTMSZ_7701_7701_7701234567770101001_", proc.getFilename());
            MemoryStream ms = new MemoryStream();
            XmlTextWriter w = new XmlTextWriter(ms, Encoding.UTF8);
            w.WriteStartElement("Файл");
            proc.writeRootAttribs(w);
            w.WriteEndElement();
            // Flushing pushes the buffered output into the stream before `ToArray` reads it.
            w.Flush();
            XmlDocument doc = new XmlDocument();
            // A UTF-8 writer puts a byte-order mark at the start, which `GetString` keeps as
            // U+FEFF; it is trimmed so the text begins with the element.
            doc.LoadXml(Encoding.UTF8.GetString(ms.ToArray()).TrimStart('\uFEFF'));
            // The class name ends in 503 and the version is "5.03".
            Assert.Equal("5.03", doc.DocumentElement.GetAttribute("ВерсФорм"));
        }

        [Fact]
        public void PeriodCodesFitTheFormsPeriod()
        {
            // Each form lists its own codes, and NoPrib507 gives different codes for a quarter and
            // for a month.
            Assert.Equal(new[] { "34", "50", "95", "96" }, open("NoUsn505", "year_1-2025").getPeriodCodesOfForm());
            Assert.Equal(new[] { "03" }, open("NoKntmsz503", "month_3-2025").getPeriodCodesOfForm());
            Assert.Equal(new[] { "31", "14", "50" }, open("NoPrib507", "kvartal_2-2025").getPeriodCodesOfForm());
            Assert.Equal(new[] { "37", "59", "50" }, open("NoPrib507", "month_3-2025").getPeriodCodesOfForm());
            Assert.Equal(new[] { "34", "90" }, open("NoRaschsv501", "kvartal_4-2025").getPeriodCodesOfForm());
            Assert.Equal(new[] { "31", "52", "84" }, open("NoRaschsv501n", "kvartal_2-2025").getPeriodCodesOfForm());
        }

        [Fact]
        public void ProfitTaxIsOfferedToOrganisationsOnly()
        {
            Assembly asm = typeof(WpfFormsRes.forms.rs.un_p2_1).Assembly;
            // A 10-digit INN gets the profit tax form; a 12-digit INN does not.
            Assert.Contains(FormStart.getFormTypes(asm, new Abonent { Inn = "7701234567" }), t => t.Name == "NoPrib507");
            Assert.DoesNotContain(FormStart.getFormTypes(asm, new Abonent { Inn = "770123456789" }), t => t.Name == "NoPrib507");
        }

        [Fact]
        public void SuccessorsPoMestuAndReorganisationNeedTheReorganisedCompany()
        {
            Assert.Equal(new[] { "120", "210", "215" }, open("NoUsn505", "year_1-2025").getPoMestuCodes());
            // Only 215 of the listed codes counts as a successor's; a reorganisation code "5"
            // needs the reorganised company's INN and KPP, while "0" and an empty code do not.
            Assert.True(generic_nbo_reorg.isPoMestuOfSuccessor("215"));
            Assert.False(generic_nbo_reorg.isPoMestuOfSuccessor("210"));
            Assert.True(generic_nbo_reorg.isReorgInnKppNeeded("5"));
            Assert.False(generic_nbo_reorg.isReorgInnKppNeeded("0"));
            Assert.False(generic_nbo_reorg.isReorgInnKppNeeded(""));
        }

        [Fact]
        public void PluginIsFoundByItsShortNameAndListsTheSubdivisions()
        {
            generic_nbo_reorg proc = open("NoPrib507", "kvartal_1-2026");
            // Entries are "KPP-name" pairs separated by "; ", so row 1 becomes the second KPP and
            // its name.
            proc.getAbn().ObosobList = "770245001-ОП Москва; 500345001-ОП Химки";
            RefPluginGeneric plugin = RefPluginGeneric.create("custom:RefPluginObosobSimplePrib", proc);
            Assert.Equal("RefPluginObosobSimplePrib", plugin.GetType().Name);
            List<string[]> rows = plugin.getList(proc);
            Assert.Equal(new[] { "500345001", "ОП Химки" }, rows[1]);
            // A name without the "custom:" prefix gives null here.
            Assert.Null(RefPluginGeneric.create("po_mestu", proc));
        }
    }
}
