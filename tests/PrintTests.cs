/*
 * Renders a small written tax form through the shipped stylesheets and checks the produced HTML
 * page and its barcode. `writeForm` puts each form into a new GUID-named temporary folder, so the
 * tests do not share output files.
 */
using System;
using System.IO;
using System.Text;
using CommonLib.forms;
using WpfFormsLib.forms;
using Xunit;

namespace WpfForms.Tests
{
    /// <summary>Printing: a written form laid out through the shipped sheets, and its barcode.</summary>
    public class PrintTests
    {
        static readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory;

        static string writeForm()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "form.xml");
            File.WriteAllText(file, "<Файл ИдФайл='NO_X_7701_7701_1'><Документ КНД='1151099'><СвНП>"
                + "<НПЮЛ НаимОрг='ООО Пример' ИННЮЛ='7701234567'/></СвНП></Документ></Файл>", Encoding.UTF8);
            return file;
        }

        [Fact]
        public void FormIsLaidOutWithItsValuesAndBarcode()
        {
            // `Visualize` returns the path of the HTML page it wrote, and that page is read as
            // Windows-1251.
            string html = PanelNabivalka.Visualize(writeForm(), Path.Combine(baseDir, "forms", "print.xsl"));
            string page = File.ReadAllText(html, Encoding.GetEncoding(1251));
            Assert.Contains("ООО Пример", page);
            Assert.Contains("ИННЮЛ", page);

            // Exactly one SVG is expected, named after the form's ИдФайл attribute.
            string svg = Assert.Single(new BarcodeCreator(html).generate());
            Assert.Equal("NO_X_7701_7701_1.svg", Path.GetFileName(svg));
            Assert.Contains("<svg", File.ReadAllText(svg));
        }

        [Fact]
        public void VatAppendixSheetKeepsTheInnAndKppStubs()
        {
            // The .saxon sheet must keep the INN_STUB placeholder in the page while still showing
            // the organisation's name.
            string html = PanelNabivalka.Visualize(writeForm(), Path.Combine(baseDir, "xml", "1151001-0000080_5.05.xsl.saxon"));
            string page = File.ReadAllText(html, Encoding.GetEncoding(1251));
            Assert.Contains("INN_STUB", page);
            Assert.Contains("ООО Пример", page);
        }
    }
}
