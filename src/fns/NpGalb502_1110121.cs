using System;
using System.Windows.Controls;
using CommonLib.files;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.forms;

namespace WpfFormsRes.forms.fns
{
    public class NpGalb502_1110121 : proc2018_hierar
    {

        protected override string getKppFromForm()
        {
            // The KPP is taken only from the legal-entity block of the taxpayer details; when that
            // block is absent the result is an empty string, not null.
            var panelDoc = this.hierarMain.getChildRazdelByXpath("Документ");
            var lightNP = panelDoc.Light.getPanelByXpath("СвНП/НПЮЛ");
            if (lightNP != null)
            {
                return lightNP.getAtribValueByTagname("КПП");
            }
            else
            {
                return "";
            }
        }

        public override string getCheckFile(string fn)
        {
            var filename = fn.ToLower();
            // Only files ending in .jpg, .tif or .png are checked, case-insensitively; any other
            // file passes with null meaning no error.
            var isImage = filename.EndsWith(".jpg") || filename.EndsWith(".tif") || filename.EndsWith(".png");
            if (! isImage)
                return null;
            try
            {
                // A failed image check is turned into its exception message, which becomes the
                // error shown for the file.
                ImageChecker.checkImageException(fn);
            }
            catch (Exception err)
            {
                return err.Message;
            }

            return null;
        }

        protected override string getSecondTaxcodeForFilenameAtrib()
        {
            var panelDocPart = getFirstPanel();
            return panelDocPart.getAtribValueByTagname("КодНО");
        }

        protected override string getInnKppForFilenameAtrib()
        {
            // Legal entities always use the base INN-KPP part. Individuals with an empty ИННФЛ get
            // twelve zeros, per the rules in the comment below.
            if (abn.isUl())
                return base.getInnKppForFilenameAtrib();
            var documentPanel = this.getFirstPanel();
            var innFlAtrib = documentPanel.findAtribByXpath("СвНП/НПФЛ/@ИННФЛ");
            if (innFlAtrib.IsEmpty)
                return "000000000000";
            return base.getInnKppForFilenameAtrib();
            /*- 000000000000 – в случае, если в разделе 1 налоговой декларации не заполнены поля КПП и ИНН налогоплательщика (поэтому в имя файла вставка случайного значения ИНН-КПП НЕ выполняется) и скрипт исключает значения этих реквизитов
- ИННФЛ – в случае, если в разделе 1 налоговой декларации заполнено поле для физического лица
- ИННЮЛ-КПП – если раздел 1 налоговой декларации от юридического лица*/
        }
        protected override string getGuidForFilenameAtrib(string guidBase)
        {
            // The base value is ignored, so each call yields a fresh GUID and two file names built
            // for the same document will differ.
            return Guid.NewGuid().ToString();
        }

    }
}
