/*
 * Drives a balance-sheet report form in versions 5.06 and 5.07 on top of BuhOtchGeneric,
 * overriding its hooks for the version string, file prefix, page lookup by tab index, totals, XML
 * load/save, tag naming and validation. loadReferences caches the balance page, the celisp pages
 * and the КапРез and ЦелевФин blocks; the other methods read these fields, so it must run first.
 * Only one of the two liability blocks is active at a time. OnPanelExcluding, xmlLoadFromDoc,
 * writeExtraInfo, processTagNameOfNode and check all read or set that choice. calc1 clears
 * auto-filled boxes on the balance page, then rebuilds the column totals block by block and then
 * the section totals. Version 5.07 inherits everything and only retags barcodes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Controls;
using System.Windows;
using System;
using WpfFormsLib.classes;
using WpfFormsLib;
using CommonWpfLib.utils;
using CommonLib;
using CommonLib.forms;
using WpfFormsLib.classes.nabivalka;
using Microsoft.Win32;
using CommonLib.util;

namespace WpfFormsRes.forms.fns.buhotch {
   /// <summary>
   /// Tab indices used by this class: 2 is the balance page, 3 is its row-template page, 4 and 5
   /// are ПрибУб and its templates, 6 to 9 are the capital and cash-flow pages with their
   /// templates, and 10 and 11 are the celisp page and its templates.
   /// </summary>
   public class NoBuhotch506 : BuhOtchGeneric {

      protected override string getVersForm() {
         return "5.06";
      }

      protected override string getFilePrefix() {
         return "NO_BUHOTCH";
      }

      protected override bool isNeedsMainTag() {
         return false;
      }

      protected override void afterPanelWriting(XmlTextWriter w, PanelMul pan1) {
         base.afterPanelWriting(w, pan1);
      }

      protected override PanelMul getPageIzmKap() {
         return base.getMainElementOfTabItemByIndex(6) as PanelMul;
      }

      protected override PanelMul getPageDvizh() {
         return base.getMainElementOfTabItemByIndex(8) as PanelMul;
      }

      /// <summary>
      /// Set in loadReferences. blockKapRez and blockCelevFin are the two alternative liability
      /// blocks on pageBalance.
      /// </summary>
      PanelMul pageBalance, blockKapRez, blockCelevFin, pageCelIsp, pageCelIspRas;

      /// <summary>
      /// Tag names of the alternative blocks. They are also passed as panel ids to
      /// findFirstPanelMulById and compared with PanelMul.TagName in OnPanelExcluding.
      /// </summary>
      const string KAP_RES = "КапРез", CELEV_FIN = "ЦелевФин";

      const string ID_CEL_FIN = "ЦелевФин", ID_KAP_REZ = "КапРез";

      protected override void loadReferences() {
         base.loadReferences();
         pageBalance = base.getMainElementOfTabItemByIndex(2) as PanelMul;
         pageCelIsp = base.getMainElementOfTabItemByIndex(10) as PanelMul;
         pageCelIspRas = base.getMainElementOfTabItemByIndex(11) as PanelMul;

         blockKapRez = pageBalance.findPanelByTagName("КапРез");
         blockCelevFin = pageBalance.findPanelByTagName("ЦелевФин");

         if (engineLib.IsDevMode) {
         }
      }

      protected override void calc1() {
         base.calc1();
         calcRazdel1();
      }

      private void calc6() {
      }

      /// <summary>
      /// Adds to the numeric box idMain in pMain the sum of every box with id idExt in pExt that
      /// parses as a number. Nothing happens if either panel is excluded. With zero set, an empty
      /// target is first set to "0". A target that is not numeric afterwards is left as is.
      /// Example: target 100 and ext boxes 20, 5 and "x" give 125.
      /// </summary>
      private void addMore(PanelMul pMain, PanelMul pExt, string idMain, string idExt, bool zero = false) {
         if (pMain.Excluded) return;
         if (pExt.Excluded) return;

         TextBox1 b = pMain.findTextBoxById(idMain);
         if (zero && b.IsEmpty) {
            b.setText("0");
         }

         if (!b.IsDouble) return;
         double r = 0;

         pExt.processAllAtribs(a => {
            if (a.Id == idExt) {
               TextBox1 t = a as TextBox1;
               if (t.IsDouble) {
                  double d = t.getDouble();
                  r += d;
               }
            }
         });
         double d1 = b.getDouble();
         d1 += r;
         b.setText(getStringFromDouble(d1));
      }

      /// <summary>
      /// Takes the first section whose id starts with ПрибУб. It visits its panels, building a
      /// PribUbItem from each panel's grid, and keeps those whose grid has 5 columns and 1 row.
      /// </summary>
      private void calcRazdel2() {
         List<PanelMul> li = findRazdelByIdStart("ПрибУб");
         List<PribUbItem> listItems = new List<PribUbItem>();
         var li1 = li[0].findSomePanels(p => {
            Grid gr = (p.child as Grid);
            PribUbItem pi = new PribUbItem(gr);
            return gr.ColumnDefinitions.Count == 5 && gr.RowDefinitions.Count == 1;
         });
      }

      /// <summary>
      /// A block counts as active while it is not excluded. This relies on OnPanelExcluding keeping
      /// the two blocks in opposite states.
      /// </summary>
      private bool isKapRez() {
         return ! blockKapRez.Excluded;
      }

      private void calcRazdel1() {
         PanelMul bal = base.getMainElementOfTabItemByIndex(2) as PanelMul;
         // Empties every box flagged AC that has no formula, so the totals below start from blank.
         // getDbl reads blank as NaN, and calcChildsByNumber ignores NaN.
         processElements(bal, u => {
            if (u is TextBox1 && (u as TextBox1).AC && ! (u as TextBox1).IsHasFormula) (u as TextBox1).setText("");
         });

         // calcBlock numbers the written fields by blNumb. ВнеОбА fills sum11a..c and ОбА fills
         // sum12a..c.
         double[] m1 = calcBlock(bal, "ВнеОбА", 1);
         double[] m2 = calcBlock(bal, "ОбА", 2);

         // Each section total adds the two block totals of the same column, e.g. b1b = sum11b +
         // sum12b.
         this.sumElemsAndAddToIdOneString("b1a", "sum11a sum12a");
         this.sumElemsAndAddToIdOneString("b1b", "sum11b sum12b");
         this.sumElemsAndAddToIdOneString("b1c", "sum11c sum12c");

         string kapRezOrCelevFin, kapRezOrCelevFin1;
         // Only one of the two liability blocks is active. calcBlock writes the totals of either
         // block into sum13a..c, so the sums below read those.
         if (isKapRez()) { kapRezOrCelevFin = KAP_RES; kapRezOrCelevFin1 = ""; } else { kapRezOrCelevFin = CELEV_FIN; kapRezOrCelevFin1 = ""; }


         // Whichever liability block is active gets number 3. Number 3 is the one the b2 totals
         // below read.
         double[] m3 = calcBlock(bal, kapRezOrCelevFin, 3);
         double[] m4 = calcBlock(bal, "ДолгосрОбяз", 4);
         double[] m5 = calcBlock(bal, "КраткосрОбяз", 5);

         // b2a..c add the liability totals of one column across blocks 3, 4 and 5.
         this.sumElemsAndAddToIdOneString(bal, "b2a", "sum13a" + kapRezOrCelevFin1 + " sum14a sum15a");
         this.sumElemsAndAddToIdOneString(bal, "b2b", "sum13b" + kapRezOrCelevFin1 + " sum14b sum15b");
         this.sumElemsAndAddToIdOneString(bal, "b2c", "sum13c" + kapRezOrCelevFin1 + " sum14c sum15c");
      }

      // blNumb используетя для генерации имён полей формы в Вставках  1, 2, 3..
      private double[] calcBlock(PanelMul p, string subId, int blNumb) {
         // Sums grid columns 3, 4 and 5 of the block's rows into fields sum1{blNumb}a, b and c, in
         // that order. Example: blNumb 4 writes sum14a, sum14b and sum14c. The array holds the
         // three sums, which may be NaN when a column has no numbers.
         PanelMul sub = this.findFirstPanelMulById(p, subId);
         double[] m = new double[3];

         double d = calcChildsByNumber(sub, 3);
         this.setCustomValuesToForm(sub, "sum1" + blNumb + "a", getStringFromDouble(d, "0"));
         m[0] = d;
         d = calcChildsByNumber(sub, 4);
         this.setCustomValuesToForm(sub, "sum1" + blNumb + "b", getStringFromDouble(d, "0"));
         m[1] = d;
         d = calcChildsByNumber(sub, 5);
         this.setCustomValuesToForm(sub, "sum1" + blNumb + "c", getStringFromDouble(d, "0"));
         m[2] = d;
         return m;
      }

      private double getDbl(TextBox1 t) {
         String s = t.getText();
         // Blank text gives NaN instead of 0, so callers can tell an unfilled box from a zero.
         if (string.IsNullOrWhiteSpace(s)) return double.NaN;
         return CommonUtils.getDouble(s, false);
      }

      /// <summary>
      /// For each child PanelMul not marked PassHalf, takes element numb of row 0 from
      /// getMapOfRowsSorted. That element is a Border whose panel holds the text box, either
      /// directly or as the first child of a nested Grid. res stays NaN until the first numeric
      /// value, so values 10, blank, 5 give 15 and an all-blank column gives NaN, not 0.
      /// </summary>
      private double calcChildsByNumber(PanelMul sub, int numb) {
         double res = double.NaN;
         this.processElements(sub, u => {
            if (u is PanelMul) {
               PanelMul p = u as PanelMul;
               if (p.PassHalf) return;
               Dictionary<int, List<UIElement>> li = CommonHelper.getMapOfRowsSorted(p.child as Grid);
               Border bo = li[0][numb] as Border;
               Panel pan = bo.Child as Panel;
               TextBox1 tbx;
               // Two cell layouts are handled: a bare text box, or a Grid wrapping it.
               if (pan.Children[0] is TextBox1) {
                  tbx = pan.Children[0] as TextBox1;
               } else {
                  Grid g = pan.Children[0] as Grid;
                  tbx = g.Children[g.Children.Count == 3 ? 0 : 0] as TextBox1;
               }

                  double d = getDbl(tbx);
                  if (!double.IsNaN(d)) {
                     if (double.IsNaN(res)) res = 0;
                     res += getDbl(tbx);
                  }
               
            }
         });
         return res;
      }

      /// <summary>
      /// Records which liability block is active as bool.ToString(), i.e. "True" or "False".
      /// xmlLoadFromDoc reads the "kaprez" node back with bool.Parse.
      /// </summary>
      protected override void writeExtraInfo(XmlTextWriter w) {
         base.writeExtraInfo(w);
         w.WriteStartElement("kaprez");
         w.WriteString(isKapRez().ToString());
         w.WriteEndElement();
      }

      /// <summary>
      /// Document paths of the two alternative liability blocks. loadKapResOrCelFin compares its
      /// xpath argument with these to know which block it is loading.
      /// </summary>
      const string xpKap = "Документ/Баланс/Пассив/КапРез", xpCel =  "Документ/Баланс/Пассив/ЦелевФин";

      /// <summary>
      /// Loads one liability block from xpath into the panel with id tag, returning early if the
      /// node is absent. The total panel is itogo4 for КапРез and itogo5 otherwise. Added rows of
      /// both ВПок kinds are then cloned under the node. That step is skipped on database loads
      /// when the block being loaded is currently excluded.
      /// </summary>
      private void loadKapResOrCelFin(PanelMul balanceMain, XmlDocument doc, PanelMul balanceRas, string tag, string xpath) {
         PanelMul pkap = findFirstPanelMulById(balanceMain, tag);
         XmlNode nKap = doc.DocumentElement.SelectSingleNode(xpath);
         if (nKap == null) return;
         load1(pkap, nKap, balanceRas);
         string itogo = "", theId;
         if (tag == KAP_RES) { theId = "ВПокКапРез"; itogo = "itogo4"; } else { theId = "ВПокЦелФин"; itogo = "itogo5"; }
         PanelMul itog4 = pkap.findPanelByTagName(itogo);
         setValuesToPanelWithStates(itog4, nKap);
         XmlNodeList nodesKapRez = nKap.SelectNodes("ВПокКапРез");
         XmlNodeList nodesCelFin = nKap.SelectNodes("ВПокЦелФин");
         bool iskap = IsDatabaseSaveLoad && xpath.Equals(xpKap) && blockKapRez.Excluded;
         bool iscel = IsDatabaseSaveLoad && xpath.Equals(xpCel) && blockCelevFin.Excluded;
         if (iskap | iscel) return;
         runKapOrCel(balanceRas, nodesKapRez);
         runKapOrCel(balanceRas, nodesCelFin);
      }

      /// <summary>
      /// Every added row, whether its node is ВПокКапРез or ВПокЦелФин, is cloned from the one
      /// template tagged ВПокКапРез. Clone w receives the values of node w. On save,
      /// processTagNameOfNode gives these rows the name that matches the active block.
      /// </summary>
      private void runKapOrCel(PanelMul balanceRas, XmlNodeList listAdd) {
         if (listAdd.Count == 0) return;
         PanelMul lr = balanceRas.findPanelByTagName("ВПокКапРез");
         List<PanelMul> lowerVpoks = xmlClonePanelsFromNodesList(lr, listAdd);
         for (int w = 0; w < lowerVpoks.Count; w++) {
            setValuesToPanelWithStates(lowerVpoks[w], listAdd[w]);
         }
      }

      /// <summary>
      /// Clones added rows for a block from the template in balanceRas tagged with the same name as
      /// the XML child, e.g. ВПокОбА. It does nothing when the parent node is null, when there are
      /// no such children or when there is no template.
      /// </summary>
      private void loadAddVpok(string ADD_Xpath, XmlNode nodeVneOb, PanelMul balanceRas) {
         if (nodeVneOb == null) return;
         XmlNodeList vinVpok = nodeVneOb.SelectNodes(ADD_Xpath);
         if (vinVpok.Count == 0) return;
         PanelMul pVpok = balanceRas.findPanelByTagName(ADD_Xpath);
         if (pVpok != null) {
            List<PanelMul> lowerVpoks = xmlClonePanelsFromNodesList(pVpok, vinVpok);
            for (int w = 0; w < lowerVpoks.Count; w++) {
               setValuesToPanelWithStates(lowerVpoks[w], vinVpok[w]);
            }
         }
      }

      /// <summary>
      /// Loads the base parts first. It then loads the balance assets, the totals, the liability
      /// block choice, the long- and short-term liabilities, ПрибУб and ЦелИсп in that order. The
      /// block choice is set before loadKapResOrCelFin runs, because that method checks the
      /// Excluded flags.
      /// </summary>
      public override void xmlLoadFromDoc(XmlDocument doc) {
         base.xmlLoadFromDoc(doc);


         PanelMul balanceMain = getMainElementOfTabItemByIndex(2) as PanelMul;
         PanelMul rasch = getMainElementOfTabItemByIndex(3) as PanelMul;

         PanelMul block = this.findFirstPanelMulById(balanceMain, "ВнеОбА");
         XmlNode activ = doc.DocumentElement.SelectSingleNode("Документ/Баланс/Актив");
         XmlNode passiv = doc.DocumentElement.SelectSingleNode("Документ/Баланс/Пассив");

         XmlNode nodeVneOb;
         if (activ != null) {
            nodeVneOb = activ.SelectSingleNode("ВнеОбА");
            // load1 fills the block's fixed rows using templates from rasch. Added rows are cloned
            // afterwards by loadAddVpok.
            load1(block, nodeVneOb, rasch);
            PanelMul itogo1 = block.findPanelByTagName("itogo1");
            setValuesToPanelWithStates(itogo1, nodeVneOb);
            loadAddVpok("ВПокВнеОбА", nodeVneOb, rasch);

            block = this.findFirstPanelMulById(balanceMain, "ОбА");
            nodeVneOb = activ.SelectSingleNode("ОбА");
            load1(block, nodeVneOb, rasch);
            itogo1 = block.findPanelByTagName("itogo2");
            setValuesToPanelWithStates(itogo1, nodeVneOb);
            loadAddVpok("ВПокОбА", nodeVneOb, rasch);
         }

         PanelMul itogo = balanceMain.findPanelByTagName("itogo3");
         setValuesToPanelWithStates(itogo, activ);

         itogo = balanceMain.findPanelByTagName("itogo8");
         setValuesToPanelWithStates(itogo, passiv);

         // A stored "False" makes ЦелевФин the active block. "True" or a missing node leaves the
         // current choice untouched. On XML loads the branch below overrides this choice anyway.
         XmlNode nodeExtra = doc.DocumentElement.SelectSingleNode("extra_node_rennefen_uchet");
         if (nodeExtra != null) {
            XmlNode kapNode = nodeExtra.SelectSingleNode("kaprez");
            if (kapNode != null) {
               bool b = bool.Parse(kapNode.InnerText);
               if (!b) {
                  blockKapRez.Excluded = true;
                  blockCelevFin.Excluded = false;
               }
            }
         }

         if (IsDatabaseSaveLoad) {
            // при загрузке из БД - загрузка всего - и ЦелевФин и КапРез
            loadKapResOrCelFin(balanceMain, doc, rasch, KAP_RES, xpKap);
            loadKapResOrCelFin(balanceMain, doc, rasch, CELEV_FIN, xpCel);
         } else {
            // при загрузке из xml - загрузка одного из целевФин и КапРез
            XmlNode kap1 = doc.DocumentElement.SelectSingleNode(xpKap);
            XmlNode cel1 = doc.DocumentElement.SelectSingleNode(xpCel);
            // The presence of the КапРез path alone decides. When it is absent, ЦелевФин is
            // activated and loaded, and loadKapResOrCelFin just returns if that node is missing
            // too.
            bool thisKap = kap1 != null;
            if (thisKap) {
               blockKapRez.Excluded = false;
               blockCelevFin.Excluded = true;

               loadKapResOrCelFin(balanceMain, doc, rasch, KAP_RES, xpKap);
            } else {
               blockKapRez.Excluded = true;
               blockCelevFin.Excluded = false;
               loadKapResOrCelFin(balanceMain, doc, rasch, CELEV_FIN, xpCel);
            }
         }

         // The long- and short-term blocks are loaded only when their nodes exist, each with its
         // own total panel and added-row name.
         block = this.findFirstPanelMulById(balanceMain, "ДолгосрОбяз");
         XmlNode passiv2 = doc.DocumentElement.SelectSingleNode("Документ/Баланс/Пассив/ДолгосрОбяз");
         if (passiv2 != null) {
            load1(block, passiv2, rasch);
            itogo = block.findPanelByTagName("itogo6");
            setValuesToPanelWithStates(itogo, passiv2);
            loadAddVpok("ВПокДолгОб", passiv2, rasch);
         }

         block = this.findFirstPanelMulById(balanceMain, "КраткосрОбяз");
         XmlNode passiv3 = doc.DocumentElement.SelectSingleNode("Документ/Баланс/Пассив/КраткосрОбяз");
         if (passiv3 != null) {
            load1(block, passiv3, rasch);
            itogo = block.findPanelByTagName("itogo7");
            setValuesToPanelWithStates(itogo, passiv3);
            loadAddVpok("ВПокКратОб", passiv3, rasch);
         }

         // Tabs 4 and 5 hold the ПрибУб page and the templates load1 clones from.
         PanelMul r1 = getMainElementOfTabItemByIndex(4) as PanelMul;
         PanelMul r2 = getMainElementOfTabItemByIndex(5) as PanelMul;

         XmlNode otchPribUb = doc.DocumentElement.SelectSingleNode("Документ/ПрибУб");
         if (otchPribUb != null) {
            r1.Excluded = false; // т.к. этот блок могли удалить, то его надо сделать активным загрузкой
            load1(r1, otchPribUb, r2);
            // The two Справочно values are read by path into r1 after the main load.
            loadSingle(doc, "Документ/ПрибУб/Справочно/БазПрибылАкц", r1);
            loadSingle(doc, "Документ/ПрибУб/Справочно/РазводПрибылАкц", r1);
         }

         loadCelIsp(doc);

      }

      protected override PanelMul getRasDvizhDen() {
         return base.getMainElementOfTabItemByIndex(9) as PanelMul;
      }

      protected override PanelMul getRasIzmKap() {
         return base.getMainElementOfTabItemByIndex(7) as PanelMul;
      }

      /// <summary>
      /// Loads the ЦелИсп section into pageCelIsp, cloning rows from pageCelIspRas. The page is
      /// un-excluded only when the section exists. Subsection panels are found by tag name, except
      /// Прочие, which is found by id ИспПрочие. The Поступило and Использовано totals and both
      /// subsection totals are copied from the nodes' СумПред and СумОтч attributes. Added rows of
      /// each kind go into that panel's holder.
      /// </summary>
      private void loadCelIsp(XmlDocument doc) {
         XmlNode nodeCelIsp = doc.DocumentElement.SelectSingleNode("Документ/ЦелИсп");
         if (nodeCelIsp == null) return;

         this.pageCelIsp.Excluded = false;

         XmlNode nodePos = nodeCelIsp.SelectSingleNode("Поступило");
         XmlNode nodeIsp = nodeCelIsp.SelectSingleNode("Использовано");
         XmlNode nodeIsp1 = nodeCelIsp.SelectSingleNode("Использовано/РасхЦелМер");
         XmlNode nodeIsp2 = nodeCelIsp.SelectSingleNode("Использовано/РасхСодАУ");
         XmlNode nodeIsp3 = nodeCelIsp.SelectSingleNode("Использовано/ПриобОСИн");
         XmlNode nodeIsp4 = nodeCelIsp.SelectSingleNode("Использовано/Прочие");

         XmlNode nodeOstNach = nodeCelIsp.SelectSingleNode("ОстатНачОтч");
         XmlNode nodeOstKon = nodeCelIsp.SelectSingleNode("ОстатКонОтч");

         PanelMul p1 = pageCelIsp.findPanelByTagName("Поступило");
         PanelMul p2 = pageCelIsp.findPanelByTagName("Использовано");
         PanelMul p2_1 = p2.findPanelByTagName("РасхЦелМер");
         PanelMul p2_1_1 = p2_1.findPanelByTagName("РасхЦелМер1");
         PanelMul p2_2 = p2.findPanelByTagName("РасхСодАУ");
         PanelMul p2_2_1 = p2_2.findPanelByTagName("РасхСодАУ1");
         PanelMul p2_3 = p2.findPanelByTagName("ПриобОСИн");
         PanelMul p2_4 = p2.findPanelById("ИспПрочие");
         PanelMul p2_5 = p2.findPanelByTagName("ИспВсего");
         PanelMul p1_1 = p1.findPanelByTagName("ПостВсего");

         PanelMul b1_1 = pageCelIsp.findPanelByTagName("ОстатНачОтч");
         PanelMul b1_2 = pageCelIsp.findPanelByTagName("ОстатКонОтч");

         load1(p1, nodePos, pageCelIspRas);
         load1(p2_1, nodeIsp1, pageCelIspRas);
         load1(p2_2, nodeIsp2, pageCelIspRas);

         // Applied to the two subsections right after load1 has filled them.
         p2_1.restoreExcl(nodeIsp1);
         p2_2.restoreExcl(nodeIsp2);

         setValuesToPanelWithStates(b1_1, nodeOstNach);
         setValuesToPanelWithStates(b1_2, nodeOstKon);
         setValuesToPanelWithStates(p2_3, nodeIsp3);
         setValuesToPanelWithStates(p2_4, nodeIsp4);

         p2_5.setValueToTextBoxById("IdСумПред", XmlUtils.ReadAttr(nodeIsp, "СумПред"));
         p2_5.setValueToTextBoxById("IdСумОтч", XmlUtils.ReadAttr(nodeIsp, "СумОтч"));
         p1_1.setValueToTextBoxByTagName("СумПред", XmlUtils.ReadAttr(nodePos, "СумПред"));
         p1_1.setValueToTextBoxByTagName("СумОтч", XmlUtils.ReadAttr(nodePos, "СумОтч"));

         p2_1_1.setValueToTextBoxByTagName("СумОтч", XmlUtils.ReadAttr(nodeIsp1, "СумОтч"));
         p2_1_1.setValueToTextBoxByTagName("СумПред", XmlUtils.ReadAttr(nodeIsp1, "СумПред"));

         p2_2_1.setValueToTextBoxByTagName("СумОтч", XmlUtils.ReadAttr(nodeIsp2, "СумОтч"));
         p2_2_1.setValueToTextBoxByTagName("СумПред", XmlUtils.ReadAttr(nodeIsp2, "СумПред"));

         setVpis(nodePos, "ВПокПоступ", p1.findPanelByTagName("holder"), this.pageCelIspRas);
         PanelMul holderIsp = p2.findPanelByTagName("holder1");
         setVpis(nodeIsp, "ВПокИспольз", holderIsp, this.pageCelIspRas);

         setVpis(nodeIsp1, "ВПокЦелМер", p2_1.findPanelByTagName("holder"), this.pageCelIspRas);
         setVpis(nodeIsp2, "ВПокСодАУ", p2_2.findPanelByTagName("holder"), this.pageCelIspRas);
         setVpis(nodeIsp4, "ВПокОП", p2_4, this.pageCelIspRas);
      }

      /// <summary>
      /// Switching either liability block sets its sibling, found in the nearest parent PanelMul,
      /// to the opposite of p's current Excluded value. Example: if КапРез reads Excluded true,
      /// ЦелевФин becomes false. All other panels go to the base handler.
      /// </summary>
      public override void OnPanelExcluding(PanelMul p) {
         if (p.TagName == CELEV_FIN || p.TagName == KAP_RES) {
            PanelMul bal = CommonHelper.getFirstParentByType(p, typeof(PanelMul)) as PanelMul;
            string s;
            if (p.TagName == CELEV_FIN) s = KAP_RES; else s = CELEV_FIN;
            PanelMul p1 = bal.findPanelByTagName(s);
            p1.Excluded = !p.Excluded;
         } else {
            base.OnPanelExcluding(p);
         }
      }

      /// <summary>
      /// Rows with id ВПокКапРезId share one template. They are written as ВПокКапРез while КапРез
      /// is active and as ВПокЦелФин otherwise, which matches the node names loadKapResOrCelFin
      /// reads back.
      /// </summary>
      protected override string processTagNameOfNode(ITagablePanel pan1) {
         if (pan1.Id == "ВПокКапРезId") {
            string s = "ВПокЦелФин";
            bool iskapres = isKapRez();
            if (iskapres) s = "ВПокКапРез";

            return s;
         } else {
            return base.processTagNameOfNode(pan1);
         }
      }

      public override void init(XmlDocument doc) {
         base.init(doc);
         if (engineLib.IsDevMode) {
         }
      }

      public override void setHandlers(UIElement uiTarget) {
         base.setHandlers(uiTarget);
         // сделать у всех вторых чистых блоков таблицы 2110 у строки 1 высоту 0 -
         int n = 0;
         // For each panel tagged holder whose grid has exactly one row, that row's height is set
         // to 0 pixels, so the row takes no space.
         processElements(uiTarget, u => {
            if (u is PanelMul && (u as PanelMul).TagName == "holder") {
               PanelMul p = u as PanelMul;
               Grid g = p.child as Grid;
               if (g.RowDefinitions.Count == 1) {
                  RowDefinition rd = g.RowDefinitions[0];
                  rd.Height = new GridLength(0, GridUnitType.Pixel);
               }
               n++;
            }
         });
      }

      protected override List<string> getListOfOkopf() {
         string okopfs = "71 | 74 | 76 | 77 | 78 | 80 | 81 | 82 | 83 | 84 | 85 | 86 | 88 | 89 | 93 | 94 | 96 | 97\r\n|20101 | 20102 | 20103 | 20104 | 20105 | 20106 \r\n| 20107 | 20108 | 20109 | 20110 | 20111 | 20112 \r\n| 20113 | 20114 | 20115 | 20120 | 20121 | 20200 \r\n| 20201 | 20202 | 20210 | 20211 | 20217 | 20601 \r\n| 20603 | 20604 | 20605 | 20606 | 20607 | 20608 \r\n| 20609 | 20610 | 20611 | 20612 | 20613 | 20614 \r\n| 20615 | 20616 | 20617 | 20618 | 20619 | 20620 \r\n| 20701 | 20716 | 20900 | 20902 | 20904 | 20905 \r\n| 20906 | 20908 | 21001 | 21002 | 21003 | 21100 | 21200";
         // Splits on space, '|', CR and LF, dropping empty pieces, so "71 | 74\r\n|20101" yields
         // "71", "74" and "20101".
         string[] li = okopfs.Split(" |\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
         return new List<string>(li);
      }

      /// <summary>
      /// Adds one error for the active liability block when it has no text. The excluded block is
      /// never checked.
      /// </summary>
      public override List<ErrorItem> check() {
         List<ErrorItem> li = base.check();

         if (!blockCelevFin.Excluded) {
            if (blockCelevFin.IsEmptyText) addError(li, blockCelevFin, "блок Целевое финансирование обязателен для заполнения");
         }
         if (!blockKapRez.Excluded) {
            if (blockKapRez.IsEmptyText) addError(li, blockKapRez, "блок Капитал и резервы обязателен для заполнения");
         }

         return li;
      }

      /// <summary>
      /// Wraps one ПрибУб row grid. The code is read from the TextBlock in cell 2 of row 0. The
      /// text boxes are collected from cell 3 onward.
      /// </summary>
      class PribUbItem {
         private string kod;
         private TextBox1 t1, t2;
         private List<TextBox1> list = new List<TextBox1>();

         public PribUbItem(Grid g) {
            Dictionary<int, List<UIElement>> di = CommonHelper.getMapOfRowsSorted(g);
            Border b = di[0][2] as Border;
            Panel p = b.Child as Panel;
            // Any cell with an empty panel ends construction early, leaving later fields unset.
            if (p.Children.Count == 0) return;
            TextBlock tb = p.Children[0] as TextBlock;
            kod = tb.Text;

            for (int i = 3; i < di[0].Count; i++) {
               b = di[0][i] as Border;
               string s = CommonHelper.getXamlFromElement(b);
               p = b.Child as Panel;
               if (p.Children.Count == 0) return;
               Grid g1 = p.Children[0] as Grid;
               TextBoxBuhOtch tb1 = g1.Children[0] as TextBoxBuhOtch;
               list.Add(tb1);
            }
         }
      }
   }

   /// <summary>
   /// Keeps the 5.06 layout and logic, overriding only the version and barcode tags.
   /// </summary>
   public class NoBuhotch507 : NoBuhotch506 {

      protected override string getVersForm() {
         return "5.07";
      }

      protected override void loadReferences() {
         base.loadReferences();
         Console.WriteLine(DateTime.Now.ToString());
         // The barcode with id a49 on pageFirst gets its tag set directly.
         ITagableAttrib atr = this.findAtribById(pageFirst, "a49");
         (atr as Barcode1).TagName = "10507018";

         change("6028", "7025");
         change("6035", "7032");
         change("6066", "7063");
         change("6103", "7100");
         change("6110", "7117");
         change("6134", "7131");
         change("6165", "7162");
         change("6172", "7179");
         change("6196", "7193");
         change("6202", "7209");
         change("6219", "7216");
      }

      /// <summary>
      /// Both codes are prefixed with "1050", so change("6028", "7025") retags every Barcode1 under
      /// tab1 tagged "10506028" to "10507025". Matches are collected first and renamed after the
      /// walk. The match count is logged.
      /// </summary>
      void change(string old, string new1) {
         old = "1050" + old;
         new1 = "1050" + new1;
         List<Barcode1> li = new List<Barcode1>();
         processElements(tab1, u => {
            if (u is Barcode1 && (u as Barcode1).TagName == old) {
               li.Add(u as Barcode1);
            }
         });
         Console.WriteLine(string.Format("нашли баркод {0}: {1}", old, li.Count));
         foreach (Barcode1 bb in li) bb.TagName = new1;
      }


   }
}
