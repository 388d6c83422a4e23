/*
 * Drives a report form of version 5.01. It binds named panels on the balance tab and loads an XML
 * document into the balance, ПрибУб and ЦелИсп tabs. It keeps the КапРез panel in the opposite
 * included state to the ЦелевСредства/ФондИмущИнЦФ pair. loadReferences must run first, because
 * panelClick, OnPanelExcluding and loadActPass all read the panel fields it fills. On load, base
 * loading runs before the form-specific sections, and an optional tab is switched on only when its
 * XML node is present.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka;
using WpfFormsRes.forms.fns.buhotch;

namespace WpfFormsRes.forms.fns.boupr
{
    /// <summary>
    /// раздел 5.01 Отчет о друг интер.вл
    /// </summary>
    public class NoBoUpr501 : BuhOtchGeneric
    {
        /// <summary>
        /// панели для актива или для пассива
        /// </summary>
        PanelMul panCelSred,panFondImush,panKapRez,pageBalance;

        /// <summary>
        /// Tag name used both in the balance XML path and in the panel lookup in loadActPass, where
        /// it also selects the КапРез check.
        /// </summary>
        private const string PASSIV = "Пассив";

        protected override string getVersForm()
        {
            // NoBoUpr502 overrides only this value.
            return "5.01";
        }
        protected override string getFilePrefix()
        {
            return "NO_BOUPR";
        }

        protected override bool isNeedsMainTag()
        {
            return false;
        }

        protected override void loadReferences()
        {
            base.loadReferences();
            // Tab index 2 holds the balance page, and the three panels below are found inside it
            // by id, so any layout change to that tab must keep these ids.
            pageBalance = getMainElementOfTabItemByIndexAsPanelMul(2);

            panCelSred = pageBalance.findPanelById("ЦелевСредства");
            panFondImush = pageBalance.findPanelById("ФондИмущИнЦФ");
            panKapRez = pageBalance.findPanelById("КапРез");

            // Takes the first section whose tag starts with ОтчетИзмКап and assumes one exists;
            // its barcode tag is overwritten with a fixed value.
            PanelMul b1 = findRazdelsByTagNameStart("ОтчетИзмКап")[0];
            Barcode1 b=b1.findBarcode();
            b.TagName = "15901057";
        }

        public override void panelClick(PanelMul pan, PanelNabivalka nabi)
        {
            base.panelClick(pan,nabi);
            // Clicking either linked panel replaces the selection with both, clicked panel first;
            // for example, clicking panFondImush selects panFondImush, then panCelSred. Other
            // panels keep whatever the base call selected.
            if (pan == panCelSred)
            {
                nabi.clearPanelList();
                nabi.AddPanelMulToSelectedList(pan);
                nabi.AddPanelMulToSelectedList(panFondImush);
            }
            if (pan == panFondImush)
            {
                nabi.clearPanelList();
                nabi.AddPanelMulToSelectedList(pan);
                nabi.AddPanelMulToSelectedList(panCelSred);
            }
       }

        void setCelAndFond(bool exclu)
        {
            // Both linked panels are set to one shared value here.
            panCelSred.Excluded = exclu;
            panFondImush.Excluded = exclu;
        }
        public override void OnPanelExcluding(PanelMul p)
        {
            base.OnPanelExcluding(p);
            // КапРез and the linked pair are kept opposite: excluding КапРез includes both, and
            // including it excludes both.
            if (p == panKapRez)
            {
                if (p.Excluded)
                {
                    setCelAndFond(false);
                }
                else setCelAndFond(true);
            }
            else if (p == panCelSred || p == panFondImush)
            {
                // Toggling either linked panel sets КапРез to the opposite of that panel, without
                // touching its partner.
                panKapRez.Excluded = !p.Excluded;
            }
         }


        public override List<ErrorItem> check()
        {
            return base.check();
        }

       public override void xmlLoadFromDoc(XmlDocument doc)
        {
            base.xmlLoadFromDoc(doc);

            // The balance sides load before the other tabs; the passive side can exclude КапРез
            // and so re-include the linked pair.
            loadActPass(doc, "Актив");
            loadActPass(doc, PASSIV);

            PanelMul pagePribUb = getMainElementOfTabItemByIndexAsPanelMul(3);
            XmlNode xPribUb = doc.DocumentElement.SelectSingleNode("Документ/ПрибУб");
            if (xPribUb != null)
            {
                pagePribUb.Excluded = false;
                load1(pagePribUb, xPribUb);
            }

            //целевое использвание
            PanelMul pageCelisp = getMainElementOfTabItemByIndexAsPanelMul(6);
            XmlNode xCelisp = doc.DocumentElement.SelectSingleNode("Документ/ЦелИсп");
            if (xCelisp != null)
            {
                pageCelisp.Excluded = false;
                PanelMul ostatNa = pageCelisp.findPanelByTagName("ОстатНачОтч");
                PanelMul postupilo = pageCelisp.findPanelByTagName("Поступило");
                PanelMul isp = pageCelisp.findPanelByTagName("Использовано");
                PanelMul ostatKon = pageCelisp.findPanelByTagName("ОстатКонОтч");
                XmlNode xOstatNa = xCelisp.SelectSingleNode("ОстатНачОтч");
                XmlNode xPostupilo = xCelisp.SelectSingleNode("Поступило");
                XmlNode xIsp = xCelisp.SelectSingleNode("Использовано");
                XmlNode xOstatKon = xCelisp.SelectSingleNode("ОстатКонОтч");
                // Only Поступило and Использовано get nested content plus their top-level
                // attributes; the opening and closing balance panels take attributes only.
                load1(postupilo, xPostupilo);
                load1(isp, xIsp);
                ostatNa.setValuesFromAtribs(xOstatNa);
                ostatKon.setValuesFromAtribs(xOstatKon);
                postupilo.setValuesFromAtribsTopLevel(xPostupilo);
                isp.setValuesFromAtribsTopLevel(xIsp);
            }
        }

        void loadActPass(XmlDocument doc,string s)
        {
            XmlNode xBal = doc.DocumentElement.SelectSingleNode("Документ/Баланс/" + s);

            //если с формы сохранение, то все атрибуты ставятся 
            //при нажатии кнопки скачать. А если из БД, то пусть грузятся из атрибутов
            PanelMul p = pageBalance.findPanelByTagName(s);
            load1(p, xBal, null);

            // Applied after load1, so top-level values come from the XML node's own attributes.
            p.setValuesFromAtribsTopLevel(xBal);

            //для пассива, если нет капреза, то исключаем панель. В бд нет.
            if (!IsDatabaseSaveLoad && s == PASSIV)
            {
                // Runs only outside database loads. When the КапРез node is missing, the panel is
                // excluded and OnPanelExcluding is called directly so that the linked pair becomes
                // included.
                XmlNode xKapRez = xBal.SelectSingleNode("КапРез");
                if (xKapRez == null)
                {
                    PanelMul pKapRez = p.findPanelByTagName("КапРез");
                    pKapRez.Excluded = true;
                    OnPanelExcluding(pKapRez);
                }
            }
        }

        protected override void calc1()
        {
            base.calc1();
        }

       protected override List<string> getListOfOkopf()
        {
            string st = @"71 | 74 | 76 | 77 | 78 | 80 | 81 | 82 | 83 | 84 | 85 | 86 | 88 | 89 | 93 | 94 | 96 | 97|

20101 | 20102 | 20103 | 20104 | 20105 | 20106 | 20107 | 20108 
          
| 20109 | 20110 | 20111 | 20112 | 20113 | 20114 | 20115 | 20120 | 20121 
| 20200 | 20201 | 20202 | 20210 | 20211 | 20217 | 20601 | 20603 | 20604 | 20605 | 20606 | 20607 
| 20608 | 20611 | 20612 | 20613 | 20614 | 20617 | 20618 | 20619 | 20620 | 20701 | 20716 | 20900 
| 20902 | 20904 | 20905 | 20906 | 20908 | 21001 | 21002 | 21003 | 21100 | 21200";
            // Splits on spaces, pipes and line breaks and drops empty pieces, so stray pipes and
            // blank lines vanish; for example, "71 | 74 |" yields "71" and "74".
            string[] mass = st.Split(" |\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            return new List<string>(mass);
        }

        public override void init(XmlDocument doc)
        {
            // Only delegates to the base class; no form-specific setup happens here.
            base.init(doc);
        }


    }
}
