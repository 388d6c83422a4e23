using System.Collections.Generic;
using System.IO;
using System.Xml;
using ZXing;
using ZXing.Common;

namespace CommonLib.forms
{
    /// <summary>
    /// Makes the barcodes a printed page names: each img of class "barcode" gets the PDF417 code of
    /// its title, as the SVG file its src names, beside the page.
    /// </summary>
    public class BarcodeCreator
    {
        readonly string htmlPath;

        public BarcodeCreator(string htmlPath)
        {
            this.htmlPath = htmlPath;
        }

        /// <summary>The files written.</summary>
        public List<string> generate()
        {
            List<string> res = new List<string>();
            XmlDocument doc = new XmlDocument();
            doc.Load(htmlPath);
            BarcodeWriterSvg writer = new BarcodeWriterSvg
            {
                Format = BarcodeFormat.PDF_417,
                Options = new EncodingOptions { Width = 400, Height = 120, Margin = 2 }
            };
            foreach (XmlElement img in doc.SelectNodes("//*[local-name()='img'][@class='barcode']"))
            {
                string file = Path.Combine(Path.GetDirectoryName(htmlPath), img.GetAttribute("src"));
                File.WriteAllText(file, writer.Write(img.GetAttribute("title")).Content);
                res.Add(file);
            }
            return res;
        }
    }
}
