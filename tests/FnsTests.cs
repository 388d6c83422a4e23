/*
 * Checks the tax-service form processors without a screen. A form is found by its type name among
 * those offered to an abonent and created for a period. Its root attributes are written into a
 * scratch Файл element and parsed back. Hand-built import documents are then run through the
 * format check, the taxpayer reader and the abonent comparison.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.forms;
using Xunit;

namespace WpfForms.Tests
{
    /// <summary>Tax (FNS) forms: the file's name and ИдФайл, and what an imported file must be.</summary>
    public class FnsTests
    {
        /// <summary>
        /// Find returns null when no type offered to this abonent has that name. The period string
        /// goes through PeriodInfo.parse, so the default is the yearly period.
        /// </summary>
        static generic_nbo open(string name, Abonent abn, string period = "year_1-2025")
        {
            Type t = FormStart.getFormTypes(typeof(WpfFormsRes.forms.rs.un_p2_1).Assembly, abn).Find(x => x.Name == name);
            return (generic_nbo)FormStart.createForm(t, abn, new FormInfo { PeriodOnForm = PeriodInfo.parse(period) });
        }

        static XmlDocument rootAttribs(generic_nbo proc)
        {
            // The stream has to be flushed before ToArray, or the written attributes may still sit
            // in the writer's buffer.
            MemoryStream ms = new MemoryStream();
            XmlTextWriter w = new XmlTextWriter(ms, Encoding.UTF8);
            w.WriteStartElement("Файл");
            proc.writeRootAttribs(w);
            w.WriteEndElement();
            w.Flush();
            XmlDocument doc = new XmlDocument();
            // A UTF-8 writer puts a byte order mark at the start of the stream, so it is trimmed
            // to make the text begin with the element itself.
            doc.LoadXml(Encoding.UTF8.GetString(ms.ToArray()).TrimStart('\uFEFF'));
            return doc;
        }

        [Fact]
        public void FileIsNamedByItsIdFile()
        {
            generic_nbo ul = open("sr", new Abonent { Inn = "7701234567", Kpp = "770101001", Taxcode1 = "7701", Taxcode2 = "7702" });
            // The name is the prefix, both tax codes, INN and KPP run together, an eight-digit
            // part and a 36-character hex-and-dash part, then .xml.
            Assert.Matches(new Regex(@"^NO_SRCHIS_7701_7702_7701234567770101001_\d{8}_[0-9A-F-]{36}\.xml$"), ul.getFilename());
            XmlDocument doc = rootAttribs(ul);
            // The file name must equal ИдФайл plus the extension, so changing either the name or
            // the attribute alone breaks this.
            Assert.Equal(ul.getFilename(), doc.DocumentElement.GetAttribute("ИдФайл") + ".xml");
            Assert.Equal("4.01", doc.DocumentElement.GetAttribute("ВерсФорм"));

            // A 12-digit INN with no Taxcode2 gives the first code twice, and the name carries no
            // KPP after the INN.
            generic_nbo fl = open("NoSrchis401", new Abonent { Inn = "770123456789", Kpp = "770101001", Taxcode1 = "7701" });
            Assert.Matches(new Regex(@"^NO_SRCHIS_7701_7701_770123456789_\d{8}_"), fl.getFilename());
            Assert.Equal("СВЕДСРСПИСЧИСЛ", rootAttribs(fl).DocumentElement.GetAttribute("ТипИнф"));
        }

        [Fact]
        public void PeriodCodeIsTheQuartersOrTheYears()
        {
            Abonent abn = new Abonent { Inn = "7701234567" };
            // The third quarter yields 33, the yearly period of the other form 34, and a monthly
            // period has no code, which is an empty string rather than an exception.
            Assert.Equal("33", open("ndfl_6", abn, "kvartal_3-2025").getPeriodCode());
            Assert.Equal("34", open("ndfl_6_502", abn, "year_1-2025").getPeriodCode());
            Assert.Equal("", open("ndfl_6", abn, "month_2-2025").getPeriodCode());
        }

        static XmlDocument file(string idFile, string vers, string np)
        {
            XmlDocument doc = new XmlDocument();
            // The arguments are pasted into the markup as they are, so np must be well-formed XML
            // for the taxpayer element.
            doc.LoadXml("<Файл ИдФайл='" + idFile + "' ВерсФорм='" + vers + "'><Документ><СвНП>" + np + "</СвНП></Документ></Файл>");
            return doc;
        }

        [Fact]
        public void ImportTakesOnlyTheFormsPrefixAndVersionAndReadsTheTaxpayer()
        {
            generic_nbo proc = open("NoSrchis401", new Abonent { Inn = "7701234567" });
            string ul = "<НПЮЛ ИННЮЛ='7709876543' КПП='770901001' НаимОрг='ООО Другое'/>";
            // Only the prefix and version are judged: the "_x" tail is accepted, and a different
            // prefix or version each gives exactly one error.
            Assert.Empty(proc.checkImportingFormat(file("NO_SRCHIS_7701_7701_x", "4.01", ul)));
            Assert.Single(proc.checkImportingFormat(file("NO_NDFL6_7701_7701_x", "4.01", ul)));
            Assert.Single(proc.checkImportingFormat(file("NO_SRCHIS_7701_7701_x", "5.01", ul)));

            // The taxpayer is read from the file, not from the form's abonent, so the KPP is the
            // file's.
            Abonent a = proc.readAbonentDataFromXml(file("NO_SRCHIS_x", "4.01", ul));
            Assert.Equal("770901001", a.Kpp);
            // With a different INN in the file than the abonent's, compareAbonents gives false.
            Assert.False(proc.compareAbonents(a, new Abonent { Inn = "7701234567" }));
            // The НПИП variant is read as well, taking the INN from ИННИП.
            a = proc.readAbonentDataFromXml(file("NO_SRCHIS_x", "4.01", "<НПИП ИННИП='770123456789'/>"));
            Assert.Equal("770123456789", a.Inn);
        }
    }
}
