/*
 * Exercises the income tax certificate forms without their screens. 2-НДФЛ 5.05 certificates are
 * built as PanelLight trees from the layout's certificate node, then written, read back,
 * reordered, checked and calculated. 6-НДФЛ and 2-НДФЛ 5.06 are opened on the 2018 engine through
 * open, filled through their hierarchies and controlled or written. For 5.05 the calls must come
 * in order: form505 yields the layout node, certificate loads the structure into a panel and fills
 * it, and only then does Person write or check it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.forms;
using WpfFormsRes.forms.fns.ndfl2.ver505;
using WpfFormsRes.forms.fns.ndfl2.ver506;
using Xunit;

namespace WpfForms.Tests
{
    /// <summary>Income tax certificates: 2-НДФЛ 5.05 (elements of its own screen), 5.06 and 6-НДФЛ on the 2018 engine.</summary>
    public class NdflTests
    {
        /// <summary>
        /// Organisation abonent shared by every test here. Its Inn becomes the certificates' ИННЮЛ,
        /// and its Inn and Kpp joined appear in the expected file names.
        /// </summary>
        static readonly Abonent ul = new Abonent { Inn = "7701234567", Kpp = "770101001", NaimOrg = "Ромашка", Taxcode1 = "7701", Fam = "Иванов", Ima = "Иван" };

        /// <summary>
        /// Gives a FormInfo for the yearly period of 2025. version goes into ProcInfo.Version and
        /// is null when left out, as the 5.06 test and some 6-НДФЛ tests leave it.
        /// </summary>
        static FormInfo year(string version = null)
        {
            return new FormInfo { PeriodOnForm = PeriodInfo.parse("year_1-2025"), ProcInfo = new ProcInfo { Version = version } };
        }

        /// <summary>NoNdfl2_505 (not opened: its screen is WPF) and the certificate node of its layout.</summary>
        static NoNdfl2_505 form505(out XmlNode certificate)
        {
            NoNdfl2_505 p = (NoNdfl2_505)FormStart.createForm(typeof(NoNdfl2_505), ul, year("5.05"));
            // loadLayout is given the test run's base directory, and the first GridSplittered2 of
            // the first tab under the layout's root is taken as the certificate template.
            certificate = FormStart.loadLayout(p, AppDomain.CurrentDomain.BaseDirectory).DocumentElement.SelectSingleNode("tabs/tab/GridSplittered2");
            return p;
        }

        /// <summary>
        /// Builds one filled certificate. Person.loadStructureOfDocument must run first, because
        /// the tags set below exist only once the structure from node is loaded. It fills Признак,
        /// then the agent's ОКТМО and ИННЮЛ on the СвНА panel, then the recipient's surname reached
        /// by path through ПолучДох.
        /// </summary>
        static PanelLight certificate(NoNdfl2_505 p, XmlNode node, string priznak, string fam)
        {
            PanelLight pl = new PanelLight(p);
            Person.loadStructureOfDocument(pl, node, p);
            pl.setAtrValueByTag("Признак", priznak);
            pl.getPanelOwnByTagName("СвНА").setAtrValueByTag("ОКТМО", "45000000");
            pl.getPanelOwnByTagName("СвНА").setAtrValueByTag("ИННЮЛ", ul.Inn);
            pl.getPanelByXpath("ПолучДох/ФИО").setAtrValueByTag("Фамилия", fam);
            return pl;
        }

        /// <summary>
        /// Wraps every certificate of person in a Файл root and parses the bytes back so the
        /// assertions can use XPath. With db true the records are written in their database form,
        /// which the first test shows adds a guid and Подписант.
        /// </summary>
        static XmlDocument writeAll(Person person, bool db)
        {
            MemoryStream ms = new MemoryStream();
            XmlTextWriter w = new XmlTextWriter(ms, Encoding.UTF8);
            w.WriteStartElement("Файл");
            person.writeAllDocumentsAsRaw(w, db, null);
            w.WriteEndElement();
            // Flush is needed before ToArray; without it the writer's buffered output would be
            // missing from the stream.
            w.Flush();
            XmlDocument d = new XmlDocument();
            // A new stream over the copied bytes is loaded, because ms is positioned at its end
            // after writing.
            d.Load(new MemoryStream(ms.ToArray()));
            return d;
        }

        [Fact]
        public void CertificateFromTheLayoutIsWrittenAndLoadedBack()
        {
            XmlNode node;
            NoNdfl2_505 p = form505(out node);
            Person person = new Person(node, p);
            person.addSpravka(certificate(p, node, "1", "Петров"));
            // In the file form the unfilled branches are left out: no СвНАФЛ, no Подписант and no
            // СвРеоргЮЛ anywhere. The database form below keeps Подписант and adds a guid.
            XmlDocument file = writeAll(person, false);
            XmlNode doc = file.SelectSingleNode("Файл/Документ");
            Assert.Equal("1151078", doc.Attributes["КНД"].Value);
            Assert.Equal("7701234567", doc.SelectSingleNode("СвНА/СвНАЮЛ/@ИННЮЛ").Value);
            Assert.Equal("Петров", doc.SelectSingleNode("ПолучДох/ФИО/@Фамилия").Value);
            Assert.Null(doc.SelectSingleNode("СвНА/СвНАФЛ"));
            Assert.Null(doc.SelectSingleNode("Подписант"));
            Assert.Null(doc.SelectSingleNode("//СвРеоргЮЛ"));

            XmlNode db = writeAll(person, true).SelectSingleNode("Файл/Документ");
            Assert.NotNull(db.Attributes["guid"]);
            Assert.NotNull(db.SelectSingleNode("Подписант"));
            // Reading a record back needs a panel whose structure is loaded from the same layout
            // node first; loadFromNode then fills its values from the database record.
            PanelLight back = new PanelLight(p);
            Person.loadStructureOfDocument(back, node, p);
            back.loadFromNode(db);
            Assert.Equal("Петров", back.findAtribValueByXpath("ПолучДох/ФИО/@Фамилия"));
            Assert.Equal("45000000", back.getPanelOwnByTagName("СвНА").getAtribValueByTagname("ОКТМО"));
        }

        [Fact]
        public void CertificatesKeepTheirOrderWhenOneIsInserted()
        {
            XmlNode node;
            NoNdfl2_505 p = form505(out node);
            Person person = new Person(node, p);
            person.addSpravka(certificate(p, node, "1", "Петров"));
            person.addSpravka(certificate(p, node, "2", "Петров"));
            // Inserts an empty certificate, with its structure loaded from the form, at index 1
            // between the two filled ones. Each title shows Признак and ОКТМО, and both are blank
            // for the new certificate.
            person.addSpravkaWithLoadingStructure(p, 1);
            Assert.Equal(3, person.CountSpravka);
            Assert.Equal("Справка [Признак: 1, ОКТМО: 45000000]", person.getSpravkaTitle(0));
            Assert.Equal("Справка [Признак: , ОКТМО: ]", person.getSpravkaTitle(1));
            Assert.Equal("Справка [Признак: 2, ОКТМО: 45000000]", person.getSpravkaTitle(2));
            // Deleting index 1 moves the third certificate down to index 1 and keeps its place
            // after the first.
            person.deleteSpravkaByIndex(1);
            Assert.Equal("Справка [Признак: 2, ОКТМО: 45000000]", person.getSpravkaTitle(1));
        }

        [Fact]
        public void CertificateIsCheckedAndCalculatedAlone()
        {
            XmlNode node;
            NoNdfl2_505 p = form505(out node);
            PanelLight pl = certificate(p, node, "1", "");
            PanelLight doh = pl.getPanelOwnByTagName("СведДох");
            // addPanelLike adds a second СведДох shaped like the first. runThruPanels and
            // setDependActivity run before the checks; after them the untouched first СведДох
            // gives no errors, while the empty surname does.
            PanelLight second = pl.addPanelLike(doh);
            pl.runThruPanels();
            pl.setDependActivity(pl);
            Assert.DoesNotContain(pl.check(false), e => e.Light == doh);
            List<PanelError> errs = pl.check(false);
            Assert.Contains(errs, e => e.Path == "ПолучДох/ФИО/@Фамилия");
            // A single certificate checked alone reports nothing under Подписант/ФИО.
            Assert.DoesNotContain(errs, e => e.Path != null && e.Path.StartsWith("Подписант/ФИО"));

            // Activating the second block and its СумИтНалПер gets their fields checked.
            // check(false) reports the empty НалУдерж at the indexed path СведДох[2]/…, and
            // check(true) rejects the comma decimal "1000,5" in НалБаза.
            second.AutoActive = true;
            second.getPanelOwnByTagName("СумИтНалПер").AutoActive = true;
            second.setAtrValueByTag("Ставка", "13");
            second.setAtrValueByTag("НалБаза", "1000,5");
            Assert.Contains(pl.check(false), e => e.Path == "СведДох[2]/СумИтНалПер/@НалУдерж");
            Assert.Contains(pl.check(true), e => e.Path == "СведДох[2]/СумИтНалПер/@НалБаза");
            // With a dot decimal the strict check is empty and calc fills НалИсчисл: 1000.5 at
            // rate 13 gives 130.065, which is expected as 130.
            second.setAtrValueByTag("НалБаза", "1000.5");
            Assert.Empty(pl.check(true));
            Assert.Empty(pl.calc());
            Assert.Equal("130", second.getAtribValueByTagname("НалИсчисл"));
        }

        [Fact]
        public void FileIsNamedByTheReceivingAndTheFinalTaxOffice()
        {
            Abonent two = new Abonent { Inn = "7701234567", Kpp = "770101001", Taxcode1 = "7701", Taxcode2 = "7702" };
            NoNdfl2_505 p = (NoNdfl2_505)FormStart.createForm(typeof(NoNdfl2_505), two, year("5.05"));
            // getFilename1 is not public, so it is invoked by reflection with an empty argument.
            // The name carries Taxcode1, then Taxcode2, then Inn and Kpp joined.
            string name = (string)typeof(NoNdfl2_505).GetMethod("getFilename1", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(p, new object[] { "" });
            Assert.StartsWith("NO_NDFL2_7701_7702_7701234567770101001_", name);
        }

        /// <summary>
        /// Finds the form type by its exact class name in the forms assembly, where Single fails on
        /// none or several. It creates the form for ul and builds the model from the layout, so the
        /// hierarchy and razdel lookups in the tests have panels to find.
        /// </summary>
        static proc2018_generic open(string name, FormInfo info)
        {
            Type t = typeof(NoNdfl2_505).Assembly.GetTypes().Single(x => x.Name == name);
            proc2018_generic p = (proc2018_generic)FormStart.createForm(t, ul, info);
            p.initModel(FormStart.loadLayout(p, AppDomain.CurrentDomain.BaseDirectory));
            return p;
        }

        /// <summary>
        /// Fills one block's rate, KBK, income and calculated tax. A СправДох certificate is filled
        /// on its СведДох child, using СумДохОбщ and НалИсчисл. Anything else, such as РасчСумНал,
        /// is filled on itself, using СумНачислНач and СумНалИсч. Comparing light with s tells the
        /// two cases apart.
        /// </summary>
        static void sum(PanelLight light, string stavka, string doh, string nal)
        {
            PanelLight s = light.TagName == "СправДох" ? light.getPanelOwnByTagName("СведДох") : light;
            s.setAtrValueByTag("Ставка", stavka);
            s.setAtrValueByTag("КБК", "18210102010011000110");
            s.setAtrValueByTag(light == s ? "СумНачислНач" : "СумДохОбщ", doh);
            s.setAtrValueByTag(light == s ? "СумНалИсч" : "НалИсчисл", nal);
        }

        [Fact]
        public void SectionTwoSumsAreComparedWithTheCertificates()
        {
            proc2018_generic p = open("NoNdfl_2_6_502", year());
            PanelHierar spr = p.getAllHierars().Single(h => h.TagName == "СправДох");
            // A second certificate is cloned from the first's element node under the same parent,
            // with spr passed as the third argument.
            PanelHierar spr2 = p.createHierarhFromElemNode(spr.getNodeElem(), spr.Parent, spr);
            // The section totals of 1000.50 and 130 equal the certificates' 500.25 + 500.25 and 65
            // + 65, so no message about section 2 is expected.
            sum(p.getRazdelByAbsoluteTag("РасчСумНал"), "13", "1000.50", "130");
            sum(spr.Light, "13", "500.25", "65");
            sum(spr2.Light, "13", "500.25", "65");
            // Only messages containing "раздела 2" are kept, so the form's other checks don't
            // affect these asserts.
            Func<List<PanelError>, List<PanelError>> sums = l => l.Where(e => e.Text.Contains("раздела 2")).ToList();
            Assert.Empty(sums(p.control()));

            // With tax 64 the certificates sum to 129 against 130, which gives exactly one message
            // naming стр.140, of type WARNING.
            spr2.Light.getPanelOwnByTagName("СведДох").setAtrValueByTag("НалИсчисл", "64");
            PanelError e140 = sums(p.control()).Single();
            Assert.Contains("стр.140", e140.Text);
            Assert.Equal(ErrorType.WARNING, e140.ErrType);

            // After the second certificate's rate is changed to 30, a message starting "Для блока
            // справки" is tied to that certificate's panel, and no стр.140 message is given.
            sum(spr2.Light, "30", "500.25", "65");
            List<PanelError> res = sums(p.control());
            Assert.Contains(res, e => e.Text.StartsWith("Для блока справки") && e.Light == spr2.Light);
            Assert.DoesNotContain(res, e => e.Text.Contains("стр.140"));
        }

        [Fact]
        public void VersionOfTheEntryIsWrittenWithTheSharedTemplate()
        {
            proc2018_generic p = open("NoNdfl_2_6_503", year("5.03"));
            MemoryStream ms = new MemoryStream();
            // createRes1 writes the file through the shared template, which puts 5.03 into
            // ВерсФорм and a NO_NDFL6.2 name into ИдФайл.
            p.createRes1(ms, false);
            XmlDocument file = new XmlDocument();
            file.Load(new MemoryStream(ms.ToArray()));
            Assert.Equal("5.03", file.DocumentElement.GetAttribute("ВерсФорм"));
            Assert.StartsWith("NO_NDFL6.2_7701_7701_7701234567770101001_", file.DocumentElement.GetAttribute("ИдФайл"));
            // checkImportingVersFormat returns a result for the 501 form opened without a version,
            // and null for the 505 form opened as 5.03.
            Assert.NotNull(open("NoNdfl_2_6_501", year()).checkImportingVersFormat(file));
            Assert.Null(open("NoNdfl_2_6_505", year("5.03")).checkImportingVersFormat(file));
        }

        [Fact]
        public void CertificatesOf506AreRazdelsOfTheDocumentNamedByTheRecipient()
        {
            proc2018_generic p = open("NoNdfl2_506", year());
            // The document is the main hierarchy's first child, and its first child is the
            // certificate, marked as clonable.
            PanelHierar doc = p.hierarMain.listChildHierarhs[0];
            PanelHierar spr = doc.listChildHierarhs[0];
            Assert.True(spr.IsClonable);
            // Given only the element node, createHierarhFromElemNode adds a new certificate.
            // SpravkaInfo reads the recipient's surname from that certificate's panel, while the
            // document's own panel gives an empty surname.
            PanelHierar added = p.createHierarhFromElemNode(spr.getNodeElem());
            added.Light.getPanelByXpath("ПолучДох/ФИО").setAtrValueByTag("Фамилия", "Сидоров");
            Assert.Equal("Сидоров", SpravkaInfo.getSpravkaInfo(added.Light).Fam);
            Assert.Equal("", SpravkaInfo.getSpravkaInfo(doc.Light).Fam);
        }
    }
}
