/*
 * Prepares an electronic notification form and its file identity. init stores a per-instance guid
 * and seeds the calculated file id and file name, and calcBefore later rebuilds both from the
 * title panel's tax code, INN and KPP plus the current date and that guid. setAbonentInfo1 and the
 * public setters copy subscriber, signer and tax office data into the title panel. controlManual
 * adds cross-field checks for the title and each section, and getAbonent rebuilds subscriber
 * identity from a loaded XML. That also sets the hasNoInn flag, which compareAbonents reads later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WpfFormsLib;
using System.Windows.Controls;
using WpfFormsLib.forms;
using System.Xml;
using CommonLib;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka.panelext;
using System.Windows;

namespace WpfFormsRes.forms.fns.on.kontr.kontr503
{
    public class UtUvknrsd503_test : proc2018_hierar, IPodpisantFio, I_Nbo
    {
        /// <summary>
        /// Set by getAbonent when the loaded XML has an НПФЛ node without an ИННФЛ child; while it
        /// is true, compareAbonents reports a match without calling the base comparison.
        /// </summary>
        bool hasNoInn = false;

        /// <summary>
        /// Created once in init and reused by every getIdFile2018 call, so repeated calcBefore runs
        /// keep the same guid suffix and only the date part can change.
        /// </summary>
        string guid;
        /// <summary>
        /// Tag names of the individual and legal entity branches under СвНП, used both for form
        /// panels and for XML nodes in getNodeNpUl.
        /// </summary>
        protected const string TAG_NPFL = "НПФЛ";
        protected const string TAG_NPUL = "НПЮЛ";

        public override void init(System.Xml.XmlDocument doc)
        {
            base.init(doc);
            guid = Guid.NewGuid().ToString();
            // Seeded with placeholder values; calcBefore overwrites both keys through the indexer
            // with the real id and name.
            mapCalced.Add("ИдФайл", "1");
            mapCalced.Add("ИмяФайла", "2");
            PanelLight light1 = getFirstPanel();
            // The document date is the current date in the current culture's short date format.
            light1.setAtrValueByTag("ДатаДок", DateTime.Now.ToShortDateString());
        }

        protected override void calcBefore()
        {
            base.calcBefore();
            // Recomputed on every calc so edits to КодНО, INN or KPP on the title reach the file
            // id before it is used.
            string s = getIdFile2018();
            mapCalced["ИдФайл"] = s;
            // The file name is the id plus ".xml", for example "UT_UVKNRSD_..._<guid>" becomes
            // "UT_UVKNRSD_..._<guid>.xml".
            mapCalced["ИмяФайла"] = s + ".xml";

            //Нумерация разделов признака 2079984
            for (int i = 1; i < tree1.Items.Count; i++)
            {
                // The loop starts at index 1, so the first tree item gets no number; the item at
                // index 1 gets "1", index 2 gets "2", and so on. Each item must be a TreeViewItem
                // whose Header is a PanelTreeViewItem, otherwise the as-casts yield null and the
                // next line throws.
                TreeViewItem ti1 = tree1.Items[i] as TreeViewItem;
                PanelTreeViewItem pti = ti1.Header as PanelTreeViewItem;
                pti.Hierar.Light.setAtrValueByTagIfAC("НомПорСд", i.ToString());
            }
        }

        /// <summary>
        /// Сведения об абоненте
        /// </summary>
        protected void setAbonentInfo1()
        {
            // The same sign code is passed to getPodpisantInfo and written to ПрПодп, so the
            // signer data and the signer sign always agree.
            string prznpod = abn.isUP ? "2" : "1"; // 2-ю стало быть может заполнить только пользователь УП и только если он указан как налогоплательщик

            PODPISANT p = getPodpisantInfo(prznpod);
            PanelLight titul = getFirstPanel();
            titul.setAtrValueByTagIfAC("ОтчетГод", FormInfo.PeriodOnForm.Year.ToString());

            string taxs;
            // КодНО receives Taxcode1 when IsSameTaxcode is set and Taxcode2 otherwise;
            // getIdFile2018 later reads this field back as the recipient part of the file id.
            if (abn.IsSameTaxcode)
                taxs = abn.Taxcode1;
            else
                taxs = abn.Taxcode2;
            titul.setAtrValueByTagIfAC("КодНО", taxs);

            PanelLight podpLight = titul.getPanelOwnByTagName("Подписант");
            podpLight.setAtrValueByTagIfAC("ПрПодп", prznpod);

            PanelLight fioLight = podpLight.getPanelOwnByTagName("ФИО");
            PanelLight predLight = podpLight.getPanelOwnByTagName("СвПред");
            // setPodpFio(p) looks up the Подписант panels again from the title and writes the
            // surname, name, patronymic, НаимДок and НаимОрг.
            setPodpFio(p);
            predLight.setAtrValueByTagIfAC("НаимДок", p.doc);
            predLight.setAtrValueByTagIfAC("НаимОрг", p.org);

            PanelLight npLight = titul.getPanelOwnByTagName("СвНП");
            npLight.setAtrValueByTagIfAC("Тлф", abn.Phone);

            //ЮЛ или ФЛ            
            if (abn.isUl())
            {
                PanelLight npul = npLight.getPanelOwnByTagName(TAG_NPUL);
                if (npul != null)
                {
                    npul.setAtrValueByTagIfAC("ИННЮЛ", abn.Inn);
                    npul.setAtrValueByTagIfAC("КПП", abn.Kpp);
                    npul.setAtrValueByTagIfAC("НаимОрг", abn.NaimOrg);
                }
            }
            else
            {
                PanelLight npfl = npLight.getPanelOwnByTagName(TAG_NPFL);
                if (npfl != null)
                {
                    PanelLight innfl = npfl.getPanelOwnByTagName("ИННФЛ");
                    innfl.setAtrValueByTagIfAC("ИНН", abn.Inn);

                    PanelLight fio = npfl.getPanelOwnByTagName("ФИО");
                    fio.setAtrValueByTagIfAC("Фамилия", abn.Fam);
                    fio.setAtrValueByTagIfAC("Имя", abn.Ima);
                    fio.setAtrValueByTagIfAC("Отчество", abn.Otch);
                }
            }

            int i = 1;

            //номер корректировки
            PanelLight firstLight1 = getFirstPanel();
            // The correction number is written as the plain decimal text of FormInfo.Corr.
            string corr = FormInfo.Corr.ToString();
            firstLight1.setAtrValueByTagIfAC("НомКорр", corr);
        }

        /// <summary>
        /// Writes signer data into the title panel found by getFirstPanel. The public overload
        /// below writes into the text boxes of the current PanelMul instead.
        /// </summary>
        private void setPodpFio(PODPISANT p)
        {
            PanelLight podpLight = getFirstPanel().getPanelOwnByTagName("Подписант");
            PanelLight fioLight = podpLight.getPanelOwnByTagName("ФИО");
            PanelLight predLight = podpLight.getPanelOwnByTagName("СвПред");
            fioLight.setAtrValueByTagIfAC("Фамилия", p.f);
            fioLight.setAtrValueByTagIfAC("Имя", p.i);
            fioLight.setAtrValueByTagIfAC("Отчество", p.o);
            predLight.setAtrValueByTagIfAC("НаимДок", p.doc);
            predLight.setAtrValueByTagIfAC("НаимОрг", p.org);
        }

        /// <summary>
        /// Заполнить ФИО подписанта
        /// </summary>
        public void setPodpFio(string f, string i, string o, bool resetAC = false)
        {
            // getElementByXpath must return a List<PanelMul> with at least one element; the first
            // element is taken as the ФИО block, and AC is cleared on all three boxes after the
            // text is written.
            PanelMul pmul = getCurrentPanelMul();

            object el = pmul.getElementByXpath("Подписант/ФИО", this);
            List<PanelMul> list = el as List<PanelMul>;
            PanelMul pmul1 = list[0];
            TextBox1 tb_fam = pmul1.findTextBoxByTagName("Фамилия");
            TextBox1 tb_name = pmul1.findTextBoxByTagName("Имя");
            TextBox1 tb_otch = pmul1.findTextBoxByTagName("Отчество");
            tb_fam.Text = f;
            tb_name.Text = i;
            tb_otch.Text = o;
            tb_name.AC = tb_otch.AC = tb_fam.AC = false;
        }

        public void setNaimOrg(string nm)
        {
            // Same lookup pattern as the public setPodpFio, but НаимОрг is found by id inside the
            // first СвНП/НПЮЛ block, and AC is cleared before the text is set.
            PanelMul pmul = getCurrentPanelMul();
            object el = pmul.getElementByXpath("СвНП/НПЮЛ", this);
            List<PanelMul> list = el as List<PanelMul>;
            PanelMul pmul1 = list[0];
            TextBox1 tb_naimOrg = pmul1.findTextBoxById("НаимОрг");
            tb_naimOrg.AC = false;
            tb_naimOrg.Text = nm;
        }

        //Необходимо только при реструктуризации 1110018. Там мы узнаем, на какую ИФНС нам следует подать документ.
        public void setTaxCode(string tax)
        {
            // КодНО is looked up by id directly in the current PanelMul, and AC is cleared before
            // the new tax office code is written.
            PanelMul pmul = getCurrentPanelMul();
            TextBox1 tb_kodNo = pmul.findTextBoxById("КодНО");
            tb_kodNo.AC = false;
            tb_kodNo.Text = tax;
        }


        protected override void setRefButtEnability(TextBox1 tb1, Button b)
        {
            // The base logic runs first, and the branches below then override the enabled state
            // for specific fields. Фамилия is enabled only when abn.isUP is false, and Имя and
            // Отчество are always disabled. Only the кпп_id branch guards against a null button.
            base.setRefButtEnability(tb1, b);
            if (tb1.Id == "Фамилия")
            {
                b.IsEnabled = !abn.isUP;
            }
            else if (tb1.Id == "Имя" || tb1.Id == "Отчество")
            {
                b.IsEnabled = false;
            }
            else if (tb1.Id == "кпп_id")
            {
                if (b != null)
                {
                    bool en = abn.isUl() && abn.IsHasObosobkas();
                    b.IsEnabled = en;
                    if (en)
                    {
                        // For a legal entity with obosobkas, the КПП reference is switched to the
                        // custom plugin named "custom:RefPluginObosob".
                        tb1.RefText = "custom:" + typeof(RefPluginObosob).Name;
                    }
                }
            }
        }

        protected override void controlManual(List<PanelError> a)
        {
            // The base checks run first, then the title INN check, then the per-section checks,
            // and all of them append to the same list.
            base.controlManual(a);
            checkInnfl_SvedFl(a);
            checkVkladkas(a);
        }

        /// <summary>
        /// Applies to one participant section: exactly one of СвФЛ and ИННФЛ must carry non-blank
        /// text. Both filled adds one error, both blank adds another, and one filled adds nothing.
        /// </summary>
        private void checkInnfl_SvedFl_R3(PanelLight light, List<PanelError> res)
        {
            PanelLight plight1 = light.getPanelByXpath("СвФЛ");
            string text1 = plight1.getFullText();

            PanelLight plight2 = light.getPanelByXpath("ИННФЛ");
            PanelAtrib atr2 = plight2.getAtribByTagname("ИНН");
            string text2 = plight2.getFullText();
            //Один из этих элементов (236, ИННФЛ) может быть заполнен
            if (!string.IsNullOrWhiteSpace(text1) && !string.IsNullOrWhiteSpace(text2))
            {
                var errpan = PanelError.createForTreeView(light, "может быть заполнен", atr2, "или", plight1);
                res.Add(errpan);
            }
            //Один из этих элементов (236, ИННФЛ) должен быть заполнен
            if (string.IsNullOrWhiteSpace(text1) && string.IsNullOrWhiteSpace(text2))
            {
                res.Add(PanelError.createForTreeView(light, atr2, "или", plight1, "должны быть заполнены"));
            }
        }

        private void check122_131(PanelLight light, List<PanelError> res)
        {
            //Одновременное заполнение цифрой «1» любого из полей с кодами 122 - 123 блока «Сделка с недвижимым имуществом» любым полем с кодами 131 - 140 блока «Ранее заключенный основной договор купли-продажи» не допускается
            PanelLight plight1 = light.getPanelByXpath(@"ОснКонтрСд/Осн105.14");
            PanelLight plight2 = light.getPanelByXpath(@"ОснКонтрСд/ОснРФ105.14");
            // The RefErrDescr labels are reassigned on every check run, before any error that
            // refers to these panels is created.
            plight1.RefErrDescr = "3.2";
            plight2.RefErrDescr = "3.3";
            string s1 = plight1.getAtribValueByTagname("Осн122");
            string s2 = plight1.getAtribValueByTagname("Осн123");
            // Осн122 and Осн123 are concatenated, so a "1" in either field makes s12 contain "1";
            // for example, "1" and "" give "1". Contains matches any '1' character, including one
            // inside a longer value.
            string s12 = s1 + s2;
            string s3 = plight2.getFullText();
            if (s12.Contains("1") &&
                s3.Contains("1"))
            {
                PanelError e = PanelError.createForTreeView(light,
                    "Одновременное заполнение цифрой «1» любого из полей с кодами 122 - 123 блока", plight1, "любым полем с кодами 131 - 140 блока", plight2, "не допускается");
                // The conflict is reported as a warning rather than an error.
                e.ErrType = ErrorType.warning;
                res.Add(e);
            }
        }

        private void checkVkladkas(List<PanelError> res)
        {
            procVkladkas(light =>
            {
                // Excluded participant sections are skipped, but СвКонтрСд sections are checked
                // regardless of Excluded.
                if (light.TagName == "СвФЛУчаст" && !light.Excluded)
                {
                    checkInnfl_SvedFl_R3(light, res);
                }

                if (light.TagName == "СвКонтрСд")
                {
                    check122_131(light, res);
                    checkНомерДругогоУчастникаСделки(light, res);
                }
            });
        }

        private void checkНомерДругогоУчастникаСделки(PanelLight light, List<PanelError> res)
        {
            // Pass one collects the distinct, non-blank НомПорСд values of non-excluded СвОргУчаст
            // and СвФЛУчаст siblings. For example, the values "1", "2", "2" and a blank give
            // ["1","2"], so a subject whose НомУчСд is "3" later gets a warning.
            var nums = new List<string>();//Перечень всех порядковых номеров участников сделки
            foreach (var h in light.ParentHierar.listChildHierarhs)
            {
                if ((h.TagName == "СвОргУчаст" || h.TagName == "СвФЛУчаст") && !h.Light.Excluded)
                {
                    var v = h.Light.getAtribValueByTagname("НомПорСд");
                    if (String.IsNullOrWhiteSpace(v) || nums.Contains(v))
                        continue;
                    nums.Add(v);
                }
            }
            // Pass two checks that every non-blank НомУчСд in the property subject sections refers
            // to a collected participant number. A blank reference or an excluded subject is
            // skipped, and a miss is only a warning.
            foreach (var h in light.ParentHierar.listChildHierarhs)
            {
                if(h.TagName=="СвПредмСдН" && !h.Light.Excluded)
                {
                    foreach(var h2 in h.listChildHierarhs) 
                    {
                        PanelAtrib НомУчСд = h2.Light.getAtribByTagname("НомУчСд") ;
                        var a = НомУчСд.Value;
                        if (String.IsNullOrWhiteSpace(a))
                            continue;
                        if (!nums.Contains(a))
                        {
                            var er = PanelError.createForTreeView(h2.Light,"Не найден раздел 2 или 3, в котором был бы указан порядковый номер участника сделки, равный полю",НомУчСд);
                            er.ErrType = ErrorType.warning;
                            res.Add(er);
                        }
                    }
                }
            }
        }

        //Проверка корректности ИННФЛ заявителя, если вдруг абонент не волшебник
        private void checkInnfl_SvedFl(List<PanelError> res)
        {
            // Runs only for individuals and checks the title's СвНП/НПФЛ branch with the same
            // both-filled and both-blank rules used for participant sections, plus a rule tied to
            // ПоМесту.
            if (!abn.isUl())
            {
                PanelLight first = getFirstPanel();
                PanelLight plight1 = first.getPanelByXpath(@"СвНП/НПФЛ/СвФЛ");
                string text1 = plight1.getFullText();

                PanelLight plight2 = first.getPanelByXpath(@"СвНП/НПФЛ/ИННФЛ");
                PanelAtrib atr2 = plight2.getAtribByTagname("ИНН");
                string text2 = plight2.getFullText();
                //Один из этих элементов (236, ИННФЛ) может быть заполнен
                //Ошибка 1100-0034
                if (!string.IsNullOrWhiteSpace(text1) && !string.IsNullOrWhiteSpace(text2))
                {
                    var errpan = PanelError.createForTreeView(first, "может быть заполнен", atr2, "или", plight1);
                    res.Add(errpan);
                }
                PanelAtrib atr3 = first.getAtribByTagname("ПоМесту");
                //3.  Если значение поля с кодом  050.18 «По месту нахождения (учета) организации» равно «120», «125», «126», 
                //то элемент 236 «ИННФЛ» обязателен к заполнению, а элемент 237 «СвФЛ» должен быть пустым
                //Ошибка 1100-0036
                if ((atr3.Value == "120" || atr3.Value=="125") || atr3.Value=="126")
                {
                    if (string.IsNullOrWhiteSpace(text2))
                    {
                        var errpan = PanelError.createForTreeView(first, "при значениях 120,125,126 элемента", atr3, "элемент", atr2, "обязателен, а", plight1, "должен быть пустым");
                        res.Add(errpan);
                    }
                }

                //Ошибка 1100-0034
                //2.  Значение поля с кодом 236 «ИННФЛ» или поля с кодом 237 «СвФЛ» должно быть обязательно заполнено
                if (string.IsNullOrWhiteSpace(text1) && string.IsNullOrWhiteSpace(text2))
                {
                    res.Add(PanelError.createForTreeView(first, atr2, "или", plight1, "должны быть заполнены"));
                }
            }
        }

        private string getInnFromTitle()
        {
            // The INN comes from НПЮЛ/ИННЮЛ for a legal entity, or from НПФЛ/ИННФЛ/ИНН for an
            // individual.
            PanelLight snp = getFirstPanel().getPanelOwnByTagName("СвНП");
            if (abn.isUl())
            {
                //внутри УЛ
                PanelLight nplight = snp.getPanelOwnByTagName(TAG_NPUL);
                return nplight.getAtribValueByTagname("ИННЮЛ");
            }
            else
            {
                PanelLight nplight = snp.getPanelOwnByTagName(TAG_NPFL);
                PanelLight innfls = nplight.getPanelOwnByTagName("ИННФЛ");
                //внутри ФЛ
                return innfls.getAtribValueByTagname("ИНН");
            }
        }

        private string getIdFile2018()
        {
            /*
1. Идентификатор файла 
1.1. Идентификатор формата электронного документа  (символ "_" обязателен)
UT_UVKNRSD  - Уведомление о контролируемых сделках
1.2. Идентификатор получателя - налоговый орган, которому представляется документ (символ "_" обязателен)
2 разряда - значение из поля "Код по месту учета" титульного листа - 120 -  ФНС
1.3. Идентификатор отправителя (символ "_" обязателен)
2 разряда - значение из поля "Код по месту учета" титульного листа
1.4. ИД НП - ИНН: 
- для ИП 12 разрядов - значение из поля "ИННФЛ" титульного листа
- для ЮЛ 10 разрядов - значение из поля "ИННЮЛ" титульного листа
1.5. ИД НП - разряды КПП:
для ИП 9 разрядов - нули
для ЮЛ 9 разрядов - значение из поля "КПП" титульного листа
             */

            string inn = getInn();
            // INN and KPP are joined without a separator; for an individual, getKpp returns "", so
            // only the INN remains. For example, КодНО 1234 with the same tax code, INN 1234567890
            // and KPP 123456789 gives
            // "UT_UVKNRSD_1234_1234_1234567890123456789_<yyyyMMdd>_<guid>".
            string kpp = getKpp();
            string taxcode1;
            string taxcode2 = getTaxcodeFromTitul();
            // With IsSameTaxcode, the sender equals the recipient taken from КодНО; otherwise the
            // sender is abn.Taxcode1.
            if (abn.IsSameTaxcode)
                taxcode1 = taxcode2;
            else
                taxcode1 = abn.Taxcode1;

            //gguid вставлять оба раза. Еще раз на сервере вставят
            return $"UT_UVKNRSD_{taxcode1}_{taxcode2}_{inn}{kpp}_{DateTime.Now.ToString("yyyyMMdd")}_{guid}";
        }

        public string getInn()
        {
            // The title INN is always read first, and it is then replaced by PredstInn when
            // abn.isUP is true.
            string inn = getInnFromTitle();
            if (abn.isUP)
            {
                inn = abn.PredstInn;
            }
            return inn;
        }

        public string getKpp()
        {
            // With abn.isUP, PredstKpp is used, but it is blanked when the representative is not a
            // legal entity. Otherwise an individual gets "" and a legal entity gets the КПП from
            // the title НПЮЛ panel.
            string kpp;
            if (abn.isUP)
            {
                kpp = abn.PredstKpp;
                if (!abn.isPredstUL)
                    kpp = "";
            }
            else
            {
                if (!abn.isUl())
                {
                    return "";
                }
                kpp = getKppFromForm();
            }
            return kpp;
        }

        private string getKppFromForm()
        {
            PanelLight snp = getFirstPanel().getPanelOwnByTagName("СвНП");
            PanelLight nplight = snp.getPanelOwnByTagName(TAG_NPUL);
            return nplight.getAtribValueByTagname("КПП");
        }

        private string getTaxcodeFromTitul()
        {
            return getFirstPanel().getAtribValueByTagname("КодНО");
        }

        /// <summary>
        /// Получить данные для абонента из xml
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override Abonent readAbonentDataFromXml(XmlDocument doc)
        {
            return getAbonent(doc);
        }

        private XmlNode getNodeNpUl(XmlDocument doc)
        {
            // Looks under Документ/СвНП and prefers НПЮЛ, falling back to НПФЛ and returning null
            // when neither exists. A missing Документ or СвНП makes SelectSingleNode return null,
            // and the next call throws.
            XmlNode docNode = doc.DocumentElement.SelectSingleNode("Документ");
            XmlNode snpNode = docNode.SelectSingleNode("СвНП");

            XmlNode npNode = snpNode.SelectSingleNode(TAG_NPUL);
            if (npNode != null)
                return npNode;

            return snpNode.SelectSingleNode(TAG_NPFL);
        }

        protected Abonent getAbonent(XmlDocument doc)
        {
            // The flag is reset on each load, so it reflects only the most recently read XML.
            hasNoInn = false;
            Abonent ab = new Abonent();
            var npNode = getNodeNpUl(doc);
            if (npNode == null)
                throw new Exception("Не найден подходящий узел для загрузки данных абонента");

            if (npNode.Name == TAG_NPUL)
            {
                // Legal entity data comes from attributes of НПЮЛ, while an individual's INN comes
                // from the InnerText of the ИННФЛ child element.
                ab.Inn = CommonLib.XmlUtils.ReadAttr(npNode, "ИННЮЛ");
                ab.Kpp = CommonLib.XmlUtils.ReadAttr(npNode, "КПП");
                ab.NaimOrg = CommonLib.XmlUtils.ReadAttr(npNode, "НаимОрг");
            }
            else if (npNode.Name == TAG_NPFL)
            {
                XmlNode innflNode = npNode.SelectSingleNode("ИННФЛ");
                if (innflNode == null)
                {
                    // Without ИННФЛ, Inn stays unset on the returned Abonent and hasNoInn records
                    // the case for compareAbonents.
                    hasNoInn = true;
                }
                else
                {
                    ab.Inn = innflNode.InnerText;
                }
            }
            else
                throw new Exception("Неизвестный тег: " + npNode.Name);

            return ab;
        }

        public override bool compareAbonents(Abonent ab2, Abonent abCurr)
        {
            // The result depends on getAbonent having run earlier on this instance; with no ИННФЛ
            // in that XML, any pair of abonents compares as equal.
            if (hasNoInn)
                return true;
            else
                return base.compareAbonents(ab2, abCurr);
        }

        public override string getSaxonFilename()
        {
            return @"1110025_5.03.xsl.saxon";
        }
    }
}
