/*
 * Checks the basic rules the forms rest on: period keys, the test for a legal entity, layout
 * reading, value checks against encoded restrictions, and the Rosstat import checks.
 * `AttribFakeGeneric.checkValue` returns null when a value is accepted and a message otherwise,
 * and its second argument marks the field as required. The restriction rows pair an encoded
 * restriction with a text, and the expected result is given by the test each row sits in.
 */
using System.Xml;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.forms;
using WpfFormsRes.forms.rs;
using Xunit;

namespace WpfForms.Tests
{
    /// <summary>The rules the jobs rest on: periods, layout reading, field checks, import checks.</summary>
    public class RulesTests
    {
        [Fact]
        public void PeriodKeysParseAndRoundTrip()
        {
            PeriodInfo p = PeriodInfo.parse("kvartal_3-2020");
            Assert.Equal(2020, p.Year);
            // Kvart and Квартальный are the same instance, and its text form is the key's prefix.
            Assert.Same(PerCat.Kvart, p.Period.Cat);
            Assert.Same(PerCat.Квартальный, p.Period.Cat);
            Assert.Equal("kvartal", p.Period.Cat.ToString());
            Assert.Equal(3, p.Period.Num);
            // `getFull` rebuilds the key it was parsed from.
            Assert.Equal("kvartal_3-2020", p.getFull());
        }

        [Theory]
        [InlineData("kvartal_5-2020")]
        [InlineData("week_1-2020")]
        [InlineData("kvartal_1")]
        [InlineData("kvartal_x-2020")]
        public void BadPeriodKeysGiveNull(string key)
        {
            Assert.Null(PeriodInfo.parse(key));
        }

        [Fact]
        public void AbonentIsLegalEntityByTenDigitInn()
        {
            // Only a 10-digit INN makes a legal entity; an abonent without an INN is not one.
            Assert.True(new Abonent { Inn = "7701234567" }.isUl());
            Assert.False(new Abonent { Inn = "770123456789" }.isUl());
            Assert.False(new Abonent().isUl());
        }

        [Fact]
        public void LayoutWithUnknownElementIsRefused()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<tabs><tab text='a'><GridSplittered2><row><Button/></row></GridSplittered2></tab></tabs>");
            // A Button inside a row is not a known layout element, and a tab with no panel is
            // refused too; both throw XmlException.
            Assert.Throws<XmlException>(() => new TabControlFake().initFromXml(doc.DocumentElement));
            doc.LoadXml("<tabs><tab text='a'/></tabs>");
            Assert.Throws<XmlException>(() => new TabControlFake().initFromXml(doc.DocumentElement));
        }

        [Fact]
        public void RequiredAndOptionalEmptyFields()
        {
            // A required field holding only a space is reported even without a restriction, while
            // an optional empty integer passes.
            Assert.NotNull(AttribFakeGeneric.checkValue(null, true, " "));
            Assert.Null(AttribFakeGeneric.checkValue("-1☻integer", false, ""));
        }

        [Theory]
        [InlineData("-1☻string☺3☻3", "abcd")]
        [InlineData("-1☻string☺1☻2", "a")]
        [InlineData("-1☻string☺0☻2", "abc")]
        [InlineData("-1☻string☺4☻\\d{8}|\\d{10}", "123456789")]
        [InlineData("-1☻string☺5☻A☺5☻B", "C")]
        [InlineData("-1☻integer☺6☻10", "1.5")]
        [InlineData("-1☻decimal☺6☻15☺7☻1", "1,5")]
        [InlineData("-1☻decimal☺6☻15☺7☻1", "1.25")]
        [InlineData("-1☻decimal☺6☻3☺7☻1", "123.4")]
        [InlineData("-1☻date", "2026-01-31")]
        public void RestrictionBroken(string restr, string text)
        {
            Assert.NotNull(AttribFakeGeneric.checkValue(restr, false, text));
        }

        [Theory]
        [InlineData("-1☻string☺4☻\\d{8}|\\d{10}", "1234567890")]
        [InlineData("-1☻string☺5☻A☺5☻B", "B")]
        [InlineData("-1☻decimal☺6☻15☺7☻1", "-12.5")]
        [InlineData("-1☻integer☺6☻10", "42")]
        [InlineData("-1☻date", "31.01.2026")]
        public void RestrictionKept(string restr, string text)
        {
            Assert.Null(AttribFakeGeneric.checkValue(restr, true, text));
        }

        /// <summary>
        /// Builds a Rosstat report whose form and OKPO attributes come from the arguments.
        /// </summary>
        static XmlDocument report(string form, string okpo)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<report code='1' form='" + form + "' period='kvartal_1-2026'><title>"
                + "<item name='name' value='ООО Другое'/><item name='okpo' value='" + okpo + "'/></title></report>");
            return doc;
        }

        [Fact]
        public void RosstatImportTakesOnlyItsOwnFormAndOkpo()
        {
            FormProcGeneric proc = new un_p2_1();
            // An empty list means the file is accepted; a report for another form or a root that
            // is not a report gives one message.
            Assert.Empty(proc.checkImportingFormat(report("un_p2_1", "1")));
            Assert.Single(proc.checkImportingFormat(report("sf_3", "1")));
            XmlDocument other = new XmlDocument();
            other.LoadXml("<Файл/>");
            Assert.Single(proc.checkImportingFormat(other));

            Abonent fromFile = proc.readAbonentDataFromXml(report("un_p2_1", "87654321"));
            Assert.Equal("87654321", fromFile.Okpo);
            Assert.Equal("ООО Другое", fromFile.NaimOrg);
            // OKPO codes that differ make the comparison fail.
            Assert.False(proc.compareAbonents(fromFile, new Abonent { Okpo = "12345678" }));
            Assert.True(proc.compareAbonents(fromFile, new Abonent { Okpo = "87654321" }));
            // The abonent taken from a file without an OKPO matches an abonent with any OKPO.
            Assert.True(proc.compareAbonents(new Abonent(), new Abonent { Okpo = "12345678" }));
        }
    }
}
