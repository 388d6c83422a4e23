/*
 * Tests the forms built on generic_nbo_oktmo_kbk, which FormStart offers per abonent from the
 * forms assembly. The tests cover which abonents get which form, period codes, the version
 * accepted on import, the KBK/OKTMO pair rules and the references the forms load. References are
 * read back through PanelReference's static maps, so the order of loadReferencesPure calls decides
 * which form's list a later read sees. Reference lines have the form value-description and are
 * split, filtered by hashtag or filtered by a form's requisite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.forms;
using WpfFormsLib.uc;
using Xunit;

namespace WpfForms.Tests
{
    /// <summary>
    /// The forms with blocks per KBK and OKTMO (NoImud503, NoNdpi504): which abonents they are
    /// offered to, their periods, the KBK/OKTMO pairs, the global references and the import's
    /// version check.
    /// </summary>
    public class OktmoTests
    {
        /// <summary>
        /// The forms assembly, reached through one of its types.
        /// </summary>
        static readonly Assembly asm = typeof(WpfFormsRes.forms.rs.un_p2_1).Assembly;

        /// <summary>
        /// oktmo goes into the abonent, which is where the OKTMO reference is later read from.
        /// </summary>
        static generic_nbo_oktmo_kbk open(string name, string period, string oktmo = null)
        {
            Abonent abn = new Abonent { Inn = "7701234567", Kpp = "770101001", Taxcode1 = "7701", Oktmo = oktmo };
            Type t = FormStart.getFormTypes(asm, abn).Find(x => x.Name == name);
            return (generic_nbo_oktmo_kbk)FormStart.createForm(t, abn, new FormInfo { PeriodOnForm = PeriodInfo.parse(period) });
        }

        /// <summary>
        /// Import candidate that differs only in ВерсФорм.
        /// </summary>
        static XmlDocument file(string vers)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Файл ИдФайл='NO_NDPI_7701_7701_x' ВерсФорм='" + vers + "'><Документ/></Файл>");
            return doc;
        }

        [Fact]
        public void PropertyTaxIsForOrganisationsAndEnvdIsNeverOffered()
        {
            // A ten-digit Inn and a twelve-digit Inn get different lists. NoImud503 is offered
            // only with the ten-digit one, NoNdpi504 also with the twelve-digit one, and NoEnvd506
            // is not offered even with the ten-digit one.
            List<string> ul = FormStart.getFormTypes(asm, new Abonent { Inn = "7701234567" }).Select(t => t.Name).ToList();
            List<string> fl = FormStart.getFormTypes(asm, new Abonent { Inn = "770123456789" }).Select(t => t.Name).ToList();
            Assert.Contains("NoImud503", ul);
            Assert.DoesNotContain("NoImud503", fl);
            Assert.Contains("NoNdpi504", fl);
            Assert.DoesNotContain("NoEnvd506", ul);
            Assert.StartsWith("NO_IMUD_7701_7701_7701234567770101001_", open("NoImud503", "year_1-2025").getFilename());
        }

        [Fact]
        public void PeriodCodesAreTheYearsOrTheMonthsWithTheirReorganisationCode()
        {
            // The yearly form gives 34 and 50, and the monthly form for March gives 03 and 73.
            Assert.Equal(new[] { "34", "50" }, open("NoImud503", "year_1-2025").getPeriodCodesOfForm());
            Assert.Equal(new[] { "03", "73" }, open("NoNdpi504", "month_3-2026").getPeriodCodesOfForm());
        }

        [Fact]
        public void MineralTaxImportTakesVersion504()
        {
            generic_nbo_oktmo_kbk proc = open("NoNdpi504", "month_1-2026");
            // Only 5.04 passes. Both 5.03 and 5.4 get the expectation "5.04 или выше", although
            // 5.4 read as a decimal would be larger than 5.04.
            Assert.Empty(proc.checkImportingFormat(file("5.04")));
            Assert.Contains(proc.checkImportingFormat(file("5.03")), i => i.Expected == "5.04 или выше");
            Assert.Contains(proc.checkImportingFormat(file("5.4")), i => i.Expected == "5.04 или выше");
        }

        [Fact]
        public void PairsAreFullWithBothCodesAndRepeatOnlyWhenFull()
        {
            // A pair is full only when it has both KBK and OKTMO. Joined gives OKTMO/KBK, or OKTMO
            // alone when KBK is missing.
            var full = new generic_nbo_oktmo_kbk.StructKbkOktmo("18210602010021000110", "45380000");
            var noKbk = new generic_nbo_oktmo_kbk.StructKbkOktmo(null, "45380000");
            Assert.False(full.isNotFull);
            Assert.True(noKbk.isNotFull);
            Assert.Equal("45380000/18210602010021000110", full.Joined);
            Assert.Equal("45380000", noKbk.Joined);
            // A full pair equal to the new one is found even after a partial pair. A different KBK
            // does not match, and a partial pair is never a repeat, here a null KBK against an
            // empty one.
            Assert.True(generic_nbo_oktmo_kbk.isPairRepeated(new[] { noKbk, full }, new generic_nbo_oktmo_kbk.StructKbkOktmo("18210602010021000110", "45380000")));
            Assert.False(generic_nbo_oktmo_kbk.isPairRepeated(new[] { full }, new generic_nbo_oktmo_kbk.StructKbkOktmo("18210602020021000110", "45380000")));
            Assert.False(generic_nbo_oktmo_kbk.isPairRepeated(new[] { noKbk }, new generic_nbo_oktmo_kbk.StructKbkOktmo("", "45380000")));
        }

        [Fact]
        public void KbkReferenceIsTheFormsHashtagsLinesInFileOrder()
        {
            generic_nbo_oktmo_kbk ndpi = open("NoNdpi504", "month_1-2026", "45380000;46000000-Московская область");
            // Loading twice still gives 20 KBK entries rather than a doubled list. They are the
            // form's hashtagged lines in file order, led by the all-zero code.
            ndpi.loadReferencesPure();
            ndpi.loadReferencesPure();
            List<string> kbk = PanelReference.getMapFromRefName(PanelReference.REF_KBK).Keys.ToList();
            Assert.Equal(20, kbk.Count);
            Assert.Equal("00000000000000000000", kbk[0]);
            Assert.Equal("18210701011011000110", kbk[1]);
            Assert.Equal("18210701060011000110", kbk[8]);
            // The abonent's OKTMO string splits on ";" into entries and on "-" into code and name.
            // A code with no name is still a key.
            Dictionary<string, string> oktmo = PanelReference.getMapFromRefName(PanelReference.REF_OKTMO_ABN);
            Assert.Equal(new[] { "45380000", "46000000" }, oktmo.Keys);
            Assert.Equal("Московская область", oktmo["46000000"]);

            // The next form's load replaces the static KBK map, leaving only NoImud503's two
            // codes.
            open("NoImud503", "year_1-2025").loadReferencesPure();
            Assert.Equal(new[] { "18210602010021000110", "18210602020021000110" }, PanelReference.getMapFromRefName(PanelReference.REF_KBK).Keys);
        }

        [Fact]
        public void ReferenceLinesSplitAndFilter()
        {
            string val, desc;
            // #MINUS# inside the value becomes a hyphen, so the first plain "-" separates value
            // from description: "12-3" and the rest of the text, later hyphen included.
            PanelReference.getValuesOfOneRefString("12#MINUS#3-код с дефисом - и текстом", out val, out desc);
            Assert.Equal("12-3", val);
            Assert.Equal("код с дефисом - и текстом", desc);
            // When keys repeat, the first line wins.
            Assert.Equal("первый", PanelReference.getMapFromRefArray(new[] { "1-первый", "1-второй" })["1"]);
            // Keeps only lines tagged #imud and returns them with the tag removed.
            Assert.Equal(new[] { "1-а" }, PanelReference.filterByHashtag(new[] { "1-а #imud", "2-б #ndpi" }, "imud"));

            string[] okei = { "383-рубль", "384-тысяча рублей", "796-штука" };
            generic_nbo_oktmo_kbk proc = open("NoNdpi504", "month_1-2026");
            // Given false, filterByRequisit1 keeps the lines whose code is among the listed ones;
            // given true, it keeps the others.
            Assert.Equal(new[] { "383-рубль", "384-тысяча рублей" }, proc.filterByRequisit1(okei, false, "383", "384", "385"));
            Assert.Equal(new[] { "796-штука" }, proc.filterByRequisit1(okei, true, "383", "384", "385"));
        }
    }
}
