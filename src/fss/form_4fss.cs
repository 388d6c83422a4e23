/*
 * Drives a multi-tab report form that reads and writes an XML document rooted at F4REPORT. When
 * the form is set up, loadReferences caches the section panels and turns on auto-calculation for
 * two derived cells, and setAbonentInfo fills the title fields from subscriber data. calc1 first
 * clears the auto-calculated boxes, then recomputes the totals in dependency order and ends with
 * two differences clamped at zero. Before upload, Pass and Required flags are set on F4DECODE and
 * payment-order panels so that empty ones are not written. Loading first registers the "a"
 * namespace prefix, then copies attributes back into the panels and repeating blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WpfFormsLib.forms;
using System.Xml;
using System.Windows;
using WpfFormsLib;
using WpfFormsLib.classes.nabivalka;
using System.Windows.Controls;
using WpfFormsLib.classes.nabivalka.dirs;
using WpfFormsLib.classes;
using CommonLib;
using CommonLib.util;

namespace WpfFormsRes.forms.fss {
  /// <summary>
  /// Form logic layered over generic_fss. Most work happens in overrides that the base class calls
  /// at fixed points: reference loading, calculation, checking, and XML upload and download.
  /// </summary>
  public class form_4fss : generic_fss {

    /// <summary>
    /// Section panels cached by loadReferences and procRazdels1_7. calc1, calc7 and calcStroka19
    /// read them, so those calls depend on reference loading having run first.
    /// </summary>
    PanelMul pRazd1, pRazd7, pRazd6;

    /// <summary>
    /// Text written into a percentage cell when the divisor is zero, in place of a number.
    /// </summary>
    const string DIV_ZERO = "дел. 0";

    // namespaces
    protected XmlNamespaceManager nsm;

    protected const string TAX_TYPE = "TaxType";
    protected const string TAX_TYPE2 = "TaxType2";
    const string OKVED1 = "OKVED1";
    protected const string BUD = "bud";
    const string PAYM_ORDER = "PAYM_ORDER";

    /// <summary>
    /// A PanelMul writes its own tags through procTags and logs into sbResLog; every other element
    /// goes to the base writer.
    /// </summary>
    public override void processTags(XmlTextWriter w, UIElement ui) {
      if (ui is PanelMul) {
        PanelMul pm = ui as PanelMul;
        pm.procTags(w, this, sbResLog, "");
      } else
        base.processTags(w, ui);
    }

    // алиасы - для месяцев номера из квартала 
    Dictionary<int, List<int>> mapQuarts = new Dictionary<int, List<int>>();
    /// <summary>
    /// Key is a month's position inside a quarter (1..3), and the value lists the months that hold
    /// that position, so key 2 covers months 2, 5, 8 and 11. The constructor replaces the initial
    /// empty instance.
    /// </summary>
    Dictionary<int, List<int>> mapMonths = new Dictionary<int, List<int>>();
    /// <summary>
    /// Looked up by sumElemsFromTab5AndAddToId; an id missing from it makes the dictionary indexer
    /// throw KeyNotFoundException.
    /// </summary>
    Dictionary<string, IElement> mapTab5 = new Dictionary<string, IElement>();
    public form_4fss() {
      mapMonths = new Dictionary<int, List<int>>{
          { 1, new List<int>() {1, 4, 7, 10} },
          { 2, new List<int>() {2, 5, 8, 11} },
          { 3, new List<int>() {3, 6, 9, 12} }
        };

      // Quarter number mapped to its three calendar months. checkDatesInPaymOrders uses it to test
      // a payment date against the reporting period.
      mapQuarts.Add(1, new List<int>() { 1, 2, 3 });
      mapQuarts.Add(2, new List<int>() { 4, 5, 6 });
      mapQuarts.Add(3, new List<int>() { 7, 8, 9 });
      mapQuarts.Add(4, new List<int>() { 10, 11, 12 });
    }

    /// <summary>
    /// Adds the default namespace, the XML Schema instance prefix and a schema location to the root
    /// element. Subclasses change the location by overriding getSchemaNamespace.
    /// </summary>
    public override void writeRootAttribs(XmlTextWriter w) {
      base.writeRootAttribs(w);

      attr(w, "xmlns", "http://fz122.fss.ru");
      attr(w, "xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
      attr(w, "xsi:schemaLocation", getSchemaNamespace());
    }

    protected virtual string getSchemaNamespace() {
      return "http://fz122.fss.ru/doc/f4form_2015.xsd";
    }

    public override DirGeneric getDirection() {
      return new DirFss();
    }

    // получить текст элемента по его ид, "" - нет искомых, иначе первый найденый
    string getTextById(List<IElement> elems, string id) {
      // Returns the text of the first element whose Id matches, or "" if none match. Every
      // matching element is cast to ITagableAttrib.
      List<string> l = elems.Where(a => a.Id == id).Select(a => (a as ITagableAttrib).getText()).ToList();
      if (l.Count == 0)
        return "";
      else
        return l[0];
    }

    // считывание адреса с титульника
    protected string getCadrFromForm() {

      // Reads the address parts a1..a9 from title panel p1 and joins them with commas in a fixed
      // order. xmlLoadFromDoc splits CADDR back into fields using the same positions.
      PanelMul p1 = findFirstPanelMulById("p1");
      IElement[] l = findElementsById(p1, "a1", "a2", "a3", "a4", "a5", "a6", "a7", "a8", "a9");

      // убрать TextBlock1
      IElement[] arr = l.Where(el => !(el is TextBlock1)).ToArray();

      List<IElement> l2 = new List<IElement>(arr);
      List<string> l3 = new List<string>();

      l3.Add(getTextById(l2, "a1"));
      l3.Add(getTextById(l2, "a2"));
      // Position 2 of the joined string holds a5 and position 3 holds a3. xmlLoadFromDoc reads
      // indices 2 and 3 back the same way, so the two orders must be changed together.
      l3.Add(getTextById(l2, "a5")); // a5 сюда, а не в $
      l3.Add(getTextById(l2, "a3"));
      l3.Add(getTextById(l2, "a6"));
      l3.Add(getTextById(l2, "a7"));
      l3.Add(getTextById(l2, "a8"));
      l3.Add(getTextById(l2, "a9"));


      // Missing ids contribute "", so the join always gives eight slots. With every part empty it
      // is ",,,,,,,", which becomes blank once the commas are removed, and the method then returns
      // "" so no address is sent.
      string un = string.Join(",", l3.ToArray());
      string clear = un.Replace(",", "");

      // тогда адрес не отправлять
      if (string.IsNullOrWhiteSpace(clear))
        un = "";

      return un;
    }

    // 1.5 п/п Платежные поручения
    private List<PanelMul> getPaymOrders(PanelMul p) {
      return p.findPanelsByTagName(PAYM_ORDER);
    }

    protected override void afterOpenTagWriting(XmlTextWriter w, UIElement ui, string tag) {
      base.afterOpenTagWriting(w, ui, tag);

      // The address is written straight as an attribute because the $ and # mechanisms do not work
      // on attributes. CADDR is omitted when it is blank.
      if (tag == "TITLE") {
        // суем прямо, так как (если что) $ и # не работают на атрибутах
        string s = getCadrFromForm();
        if (!string.IsNullOrWhiteSpace(s))
          attr(w, "CADDR", s);
      }


      if (tag == "F4INFO") {
        // IS_BUDJET is taken from the "bud" field of panel tag_another and is written whatever its
        // value, empty included.
        PanelMul p = getAnotherPanel();
        string s = findValueById(p, BUD);

        attr(w, "IS_BUDJET", s);
      }
    }

    /// <summary>
    /// Sums the SUM fields of the payment orders whose date month falls at position mon of its
    /// quarter and writes the total as attribute atrName. Panels that are empty, have no parsable
    /// date, fall outside that position or have an empty SUM are skipped. For example, with mon = 2
    /// an order dated in month 5 counts and one dated in month 4 does not. In database save/load
    /// mode nothing is written at all.
    /// </summary>
    private void writeSumForMonth(XmlTextWriter w, List<PanelMul> orders, int mon, string atrName) {
      if (IsDatabaseSaveLoad)
        return;

      double sum = 0;
      foreach (PanelMul p in orders) {
        if (p.IsEmptyText)
          continue;

        DateTime? dd = getDateFromPaymOrderPanel(p);
        if (!dd.HasValue)
          continue;
        DateTime d = dd.Value;

        int mon1 = d.Month;
        if (!mapMonths[mon].Contains(mon1))
          continue;

        var a = p.findAtribById("SUM");
        if (a.IsEmpty)
          continue;

        string s = a.getText();
        double v = FormProcGeneric.getDouble(s, false);
        sum += v;
      }

      attr(w, atrName, getStringFromDouble(sum));

    }

    // записать генерик панели - просто в ид указать панель чье содержимое показывать
    private void writeIfNotExcluded(string idPanelExclu, string idPanelHiding, XmlTextWriter w) {
      // The child panels of idPanelHiding are written only if panel idPanelExclu is not excluded.
      // In database save/load mode they are always written.
      PanelMul p = findFirstPanelMulById(idPanelExclu);
      if (!p.Excluded || IsDatabaseSaveLoad)
        writeEachPassedPanelById(idPanelHiding, w);
    }

    // генерация платёжек - 422,490
    private void runPayment(string s, XmlTextWriter w) {
      // Writes every PAYM_ORDER panel found under panel s. The writeOnePassedPanel override still
      // drops the ones that are empty.
      PanelMul p1 = findFirstPanelMulById(s);
      PanelMul[] l = findPanelMulByTagname(p1, PAYM_ORDER);
      writeEachPassedPanel(l, w);
    }

    // пустые панели не записываем
    protected override void writeOnePassedPanel(PanelMul pm1, XmlTextWriter w) {
      // Concatenates the text of every taggable element except TextBlock1 captions. A panel whose
      // inputs are all blank is not written, even if it has caption text.
      string s1 = "";
      processElements(pm1, u => {
        if (u is ITagableAttrib) {
          if ((u is TextBlock1) == false) {
            ITagableAttrib ta = u as ITagableAttrib;
            string s = ta.getText();
            s1 += s;
          }
        }
      });

      s1 = s1.Trim();
      if (string.IsNullOrWhiteSpace(s1))
        return;


      base.writeOnePassedPanel(pm1, w);
    }


    // посчитать строку 19, передаётся ид строки и 2 ид элементов через пробел
    private void calcStroka19(PanelMul p, string s) {
      if (p == null)
        return;

      string[] l = s.Split(' ');

      string id = l[0];
      string id1 = l[1];
      string id2 = l[2];

      TextBox1 tb = p.findTextBoxById(id);

      string v1 = p.findTextBoxValueTrimmed(id1);
      string v2 = p.findTextBoxValueTrimmed(id2);

      if (string.IsNullOrWhiteSpace(v1) || string.IsNullOrWhiteSpace(v2))
        return;

      double? d1 = v1.getDoubleOrNull();
      double? d2 = v2.getDoubleOrNull();

      if (!d1.HasValue || !d2.HasValue)
        return;

      double dd1 = d1.Value;
      double dd2 = d2.Value;
      double dd = dd2 > dd1 ? dd2 - dd1 : 0;

      // setTextIfAC writes only through the box's AC state. procRazdels1_7 turns AC on for InsDebt
      // and T7R34C1, the two targets calc1 uses.
      tb.setTextIfAC(getStringFromDouble(dd));
    }
    protected override void calc1() {
      DateTime t1 = DateTime.Now;
      log("начинаем расчет...");

      // Every auto-calculated box that has no formula and no RefText is blanked. Values computed
      // in code below therefore never keep a stale result when their inputs become empty.
      processAll<TextBox1>(t => {
        if (!t.IsHasFormula && t.AC && string.IsNullOrWhiteSpace(t.RefText))
          t.setText("");
      });

      base.calc1();


      // The last3_* values are computed first because the sum2..sum6 lines below add them in.
      IElement[] l = findElementsById("Ch1", "Ch2", "Ch3");
      double sum = sumElemsInArray(l);
      setCustomValuesToForm("last3_1", sum);


      // 1 последняя строка
      double sum1_2 = sumElemsWithId("N1", "N2", "N3");
      setCustomValuesToForm("last3_2", sum1_2);

      // 3я строка 
      double sum3 = sumElemsWithId("NRe1", "NRe2", "S2R13");
      setCustomValuesToForm("last3_3", sum3);

      // и 6я строка
      double sum6 = sumElemsWithId("S2F1", "S2F2", "S2R16");
      setCustomValuesToForm("last3_4", sum6);

      // ============= сводим 13 строк раздела 1
      // последняя строка
      sumElemsAndAddToId("sum2", "S2R3", "last3_1");
      sumElemsAndAddToId("sum3", "N0", "last3_2");

      // строки посложней
      sumElemsAndAddToId("sum5", "NRe0", "last3_3");

      sumElemsAndAddToId("sum6", "S2F0", "last3_4");

      PanelMul p = pRazd1;
      // sum8 reads sum2, sum3, sum5 and sum6, so it must follow them. Ids may be separated by
      // commas and any amount of spaces.
      sumElemsAndAddToIdOneString(p, "sum8", "S2R1,    sum2 sum3,  S2R2, sum5, sum6, S2N ");


      //// --------- СТРОКА 15
      sumElemsAndAddToIdOneString(p, "last15", "  Re1 Re2 Re3 ");
      sumElemsAndAddToIdOneString(p, "sum15", " S2R21 last15 ");


      // строка 16 + строка 16 строчка
      sumElemsAndAddToId(p,"sum1_16", "S2R29", "S2R30", "S2R26");
      sumElemsAndAddToId(p, "sum1_16_full", "sum1_16", "S2R27");

      // на 18ую строку + расчет
      sumElemsAndAddToIdOneString(p, "sum18", " S2R19 sum15  S2R32 sum1_16_full");
      // ============= сводим 13 строк раздела 1

      sumElemsAndAddToIdOneString("sum15_4", " S3R1C2 S3R9C2 S3R4C2 S3R5C2 S3R6C2 S3R7C2 S3R3C2 S3R11C2 S3R8C2 ");
      sumElemsAndAddToIdOneString("sum15_5", " S3R1C3 S3R4C3 S3R7C3 S3R3C3 S3R11C3 S3R8C3 ");



      // ---------
      // Расчет по Таблицам 3 и 5
      calcTables3_5();

      // таблица 6
      calc6();
      // таблица 7
      calc7();


      // 'ТАБЛИЦА 8, 9'
      PanelMul t89 = findFirstPanelMulById("tab89");
      // This sum8 is looked up inside tab89, so it is a different element from the sum8 in section
      // 1.
      sumElemsAndAddToIdOneString(t89, "sum8", "T6R3C2 T6R8C2 T6R5C2 T6R10C2");
      sumElemsAndAddToIdOneString(t89, "sum9", " M1 M3");


      // These run last because they read totals produced by the earlier steps. InsDebt becomes
      // max(sum8 − sum18, 0) and T7R34C1 becomes max(sum7_8 − a1018, 0).
      calcStroka19(pRazd1, "InsDebt sum18 sum8");
      calcStroka19(pRazd7, "T7R34C1 a1018 sum7_8");

      log($"закончили расчет. ушло: {DateTime.Now - t1}");
    }

    // создать для комфорта алисасы для таблиц 3 и 5
    protected virtual void calcTables3_5() {

      // ============= 3я таблица 1 раздела 
      // Pi = Ai − Bi − Ci
      diffTrio("dif3_3", "S1", "S2", "S4");
      // Each row gives P = A − B − C for its own column. For example, 100 − 30 − 20 gives 50 in
      // dif3_4.
      diffTrio("dif3_4", "S1_1", "S2_1", "S4_1");
      diffTrio("dif3_5", "S1_2", "S2_2", "S4_2");
      diffTrio("dif3_6", "S1_3", "S2_3", "S4_3");
      // ============= 3я таблица 1 раздела 

      // ============= 4я  таблица 1 сл
      PanelMul content = findFirstPanelMulById("p473");
      // Each target holds the first id as a percentage of the second, both looked up inside panel
      // p473.
      calcTab4(content, "sum4_3", "IT_PRF_SPC", "IT_PRF_ALL");
      calcTab4(content, "sum4_4", "IT2PRF_SPC", "IT2PRF_ALL");
      // ============= 4я  таблица 1 сл

      // ============= 5я - cтажеры
      content = findFirstPanelMulById("p514");
      calcTab4(content, "sum41", "OKV_S2", "OKV_S1");
      // calc42 takes the divisor id first, followed by the three ids it adds.
      calc42("sum42_3", "CUL_SP1", "CUL_SP2", "CUL_SP4", "CUL_SP3");
      calc42("sum42_4", "CUL_S1", "CUL_S2", "CUL_S3", "CUL_S4");

      sumElemsAndAddToId("sum43_6", "S");
      sumElemsAndAddToId("sum43_7", "S1a");
      sumElemsAndAddToId("sum43_8", "S2a");
      sumElemsAndAddToId("sum43_9", "S3");

      // 4.3 форма Таблица 5 Стажеры
      calc5();
    }

    // Таблица 7 (здоровье)
    private void calc7() {
      // Each "_full" sum reads the partial sum computed just before it, and calcSum7_8 and
      // calcA_10_18 read those full sums. The order of these calls must stay as it is.
      PanelMul t = pRazd7;
      // строка 5-6-7
      sumElemsAndAddToIdOneString(t, "sum7_2", "T7R5C1 T7R6C1 T7R7C1");
      // строка 23-24-25
      sumElemsAndAddToIdOneString(t, "sum7_15", "T7R23C1 T7R24C1 T7R25C1");
      // строка 3 +  строка 5-6-7
      sumElemsAndAddToIdOneString(t, "sum7_2_full", "T7R3C1 sum7_2");


      calcSum7_8(t);

      // строка 21 +  строка 23-24-25        
      sumElemsAndAddToIdOneString(t, "sum7_15_full", "T7R21C1 sum7_15");

      // итог по 16 строке
      sumElemsAndAddToId(t, "sum7_16", "T7R29C1", "T7R30C1", "T7R31C1");
      sumElemsAndAddToIdOneString(t, "sum7_16_full", "T7R27C1 sum7_16");

      // а18
      calcA_10_18(t);
    }

    // расчет для а18 таблица 7
    protected virtual void calcA_10_18(PanelMul tab7) {
      // a1018 adds row 19, the full sums for rows 15 and 16, and row 38. calcStroka19 subtracts it
      // from sum7_8.
      sumElemsAndAddToIdOneString(tab7, "a1018", "T7R19C1 sum7_15_full sum7_16_full T7R38C1");
    }

    // расчет для SUM 7, 8
    protected virtual void calcSum7_8(PanelMul tab7) {
      // Overridable so that a subclass can change which rows make up sum7_8.
      sumElemsAndAddToIdOneString(tab7, "sum7_8", "T7R1C1 sum7_2_full T7R9C1 T7R13C1 T7R11C1 T7R16C1 T7R17C61");
    }

    protected virtual void calc6small() {
      sumElemsAndAddToIdOneString("sum63", "C1 C2 C3");
      sumElemsAndAddToIdOneString("sum64", "I1 I2 I3");
      sumElemsAndAddToIdOneString("sum65", "NC1 NC2 NC3");
    }
    // таблица 6
    private void calc6() {

      calc6small();

      PanelMul tab6 = findFirstPanelMulById("tab6");
      // Missing or blank rates are fetched with the same flag as elsewhere. The result is v1
      // raised by the net percentage (v2 − v3). For example, v1 = 2, v2 = 10 and v3 = 5 give 2 × 5
      // / 100 + 2 = 2.1, and getValToSetCustom then rounds it to two decimals.
      double v1 = getDoubleById("RATE_MIS", tab6, true);
      double v2 = getDoubleById("RATE_INC", tab6, true);
      double v3 = getDoubleById("RATE_DEC", tab6, true);
      // 4ая формула
      double v10 = v1 * (v2 - v3) / 100 + v1;

      setCustomValuesToForm(tab6, "sum6_10", v10);
    }


    // сумма поэлементно, через запятую или пробел, элементы берутся из mapTab5
    void sumElemsFromTab5AndAddToId(UIElement uiBase, string id, string s) {

      // Ids may be separated by commas, spaces or both, and RemoveEmptyEntries drops the gaps.
      // Every id must be a key in mapTab5.
      string[] l1 = s.Split(", ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
      string[] l = l1.Select(ss => ss.Trim()).ToArray();
      IElement[] l2 = new IElement[l.Length];


      for (int i = 0; i < l.Length; i++) {
        l2[i] = mapTab5[l[i]];
      }

      double sum = sumElemsInArray(l2);


      // если ид имеет ключ то записать сумму в этот элемент
      if (mapTab5.ContainsKey(id)) {
        FrameworkElement t = mapTab5[id] as FrameworkElement;

        setCustomToConcrete(t, sum);
      }
    }

    private void calc5() {
      // 4.3 форма Таблица 5 Стажеры
      PanelMul t = findFirstPanelMulById("tab5");

      // sum5_31 только для 3го раздела
      sumElemsAndAddToIdOneString(t, "sum5_31", "T5R1C4 ,T5R1C6 ,T5R1C8 ,T5R1C10 ,T5R1C12 ");
      // The three rows split table 5's columns into even columns 4–12, even columns 14–22 and odd
      // columns 3–11.
      sumElemsAndAddToIdOneString(t, "sum5_41", "T5R1C14 ,T5R1C16 ,T5R1C18 ,T5R1C20 ,T5R1C22");
      sumElemsAndAddToIdOneString(t, "sum5_51", "T5R1C3 ,T5R1C5 ,T5R1C7 ,T5R1C9 ,T5R1C11 ");

      // строка 2
      sumElemsAndAddToIdOneString(t, "sum5_32", "T5R2C4 ,T5R2C6 ,T5R2C10 ,T5R2C12 ");
      sumElemsAndAddToIdOneString(t, "sum5_42", "T5R2C14 ,T5R2C16 ,T5R2C20 ,T5R2C22 ");
      sumElemsAndAddToIdOneString(t, "sum5_52", "T5R2C3 ,T5R2C5 ,T5R2C9 ,T5R2C11");

      // cума по гр3..
      sumElemsAndAddToIdOneString(t, "sum5_73", "T5R31C14 ,T5R32C14");
      sumElemsAndAddToIdOneString(t, "sum5_83", "T5R31C3 ,T5R32C3");

      sumElemsAndAddToIdOneString(t, "sum5_10_3", "T5R31C16 T5R32C16");
      sumElemsAndAddToIdOneString(t, "sum5_11_3", "T5R31C5 T5R32C5");

      sumElemsAndAddToIdOneString(t, "sum5_16_3", "T5R31C20 T5R32C20");
      sumElemsAndAddToIdOneString(t, "sum5_17_3", "T5R31C9 T5R32C9");

      // строка 3
      sumElemsAndAddToIdOneString(t, "sum5_33", "T5R3C4 ,T5R3C6 ,T5R3C10");
      // Rows 3's sums reuse the group sums for the 31/32 sub-rows computed just above, so those
      // must run first.
      sumElemsAndAddToIdOneString(t, "sum5_43", "sum5_73 sum5_10_3 sum5_16_3");
      sumElemsAndAddToIdOneString(t, "sum5_53", "sum5_83 sum5_11_3 sum5_17_3");

      // cума по строке 3..
      sumElemsAndAddToIdOneString(t, "sum5_34", "T5R31C4 T5R31C6 T5R31C10");
      sumElemsAndAddToIdOneString(t, "sum5_44", "T5R31C14 T5R31C16 T5R31C20");
      sumElemsAndAddToIdOneString(t, "sum5_54", "T5R31C3 T5R31C5 T5R31C9");

      sumElemsAndAddToIdOneString(t, "sum5_35", "T5R32C4 T5R32C6 T5R32C10");
      sumElemsAndAddToIdOneString(t, "sum5_45", "T5R32C14 T5R32C16 T5R32C20");
      sumElemsAndAddToIdOneString(t, "sum5_55", "T5R32C3 T5R32C5 T5R32C9");

      // строка 4
      sumElemsAndAddToIdOneString(t, "sum5_36", "T5R4C4 T5R4C6 T5R4C10");
      sumElemsAndAddToIdOneString(t, "sum5_46", "T5R4C14 T5R4C16 T5R4C20");
      sumElemsAndAddToIdOneString(t, "sum5_56", "T5R4C3 T5R4C5 T5R4C9");

      // горизонтальные линии с окончательного расчёта
      sumElemsAndAddToIdOneString(t, "sum5_39", "sum5_31 sum5_32 sum5_33 sum5_36 T5R5C");
      sumElemsAndAddToIdOneString(t, "sum5_59", "sum5_51 sum5_52 sum5_53 sum5_56 T5R5C2 T5R6C2");

      // вертикальные линии c окончательного расчёта
      sumElemsAndAddToIdOneString(t, "sum5_69", "T5R1C4 T5R2C4 T5R3C4 T5R4C4");
      // In the odd columns, row 3 is taken from the sub-row sums (sum5_83 and so on) rather than
      // from a T5R3 cell.
      sumElemsAndAddToIdOneString(t, "sum5_89", "T5R1C3 T5R2C3 sum5_83 T5R4C3");
      sumElemsAndAddToIdOneString(t, "sum5_99", "T5R1C6 T5R2C6 T5R3C6 T5R4C6");
      sumElemsAndAddToIdOneString(t, "sum5_11_9", "T5R1C5 T5R2C5 sum5_11_3 T5R4C5");
      sumElemsAndAddToIdOneString(t, "sum5_15_9", "T5R1C10 T5R2C10 T5R3C10 T5R4C10");
      sumElemsAndAddToIdOneString(t, "sum5_17_9", "T5R1C9 T5R2C9 sum5_17_3 T5R4C9");
      sumElemsAndAddToIdOneString(t, "sum5_18_9", "T5R1C12 T5R2C12");
      sumElemsAndAddToIdOneString(t, "sum5_20_9", "T5R1C11 T5R2C11");
    }

    // 3я таблица 4 раздела
    void calc42(string idTarget, string div, string s1, string s2, string s3) {
      // The divisor is read from tab1, while the three addends are looked up across the whole
      // form. If the divisor is missing the target is left as it is; if it is zero the target gets
      // DIV_ZERO. Otherwise the result is (Di1 + Di2 + Di3) / d × 100, so 10, 20 and 30 over 200
      // give 30.
      double? d0 = getDoubleOrNullById(tab1, div);
      if (!d0.HasValue)
        return;

      double d = d0.Value;
      if (d == 0) {
        setCustomValuesToForm(idTarget, DIV_ZERO);
      } else {
        double Di1 = getDoubleById(s1, true);
        double Di2 = getDoubleById(s2, true);
        double Di3 = getDoubleById(s3, true);

        // Σ (Di1 +Di2 +Di3) / Di4  x 100%
        double d43 = (Di1 + Di2 + Di3) / d * 100;
        setCustomValuesToForm(idTarget, d43);
      }
    }

    void calcTab4(UIElement uiBase, string id, string s1, string s2) {

      // The numerator is read with the same flag used for other lookups in this class, but a
      // missing denominator leaves the target untouched. A zero denominator gives DIV_ZERO, and
      // otherwise the result is d4 / tot × 100, so 25 of 200 gives 12.5.
      double d4 = getDoubleById(s1, uiBase, true);
      double? d5 = getDoubleOrNullById(uiBase, s2);
      if (!d5.HasValue)
        return;


      double tot = d5.Value;
      if (tot == 0) {
        setCustomValuesToForm(id, DIV_ZERO);
      } else {
        double d44 = d4 / tot * 100;
        setCustomValuesToForm(id, d44);
      }
    }

    // Pi = Ai − Bi − Ci
    void diffTrio(string idTarget, string s1, string s2, string s3) {
      // Reads the Text of all three boxes directly, so every id must exist on the form.
      TextBox1 t1 = findTextBoxById(s1);
      TextBox1 t2 = findTextBoxById(s2);
      TextBox1 t3 = findTextBoxById(s3);

      double d1 = FormProcGeneric.getDouble(t1.Text, true);
      double d2 = FormProcGeneric.getDouble(t2.Text, true);
      double d3 = FormProcGeneric.getDouble(t3.Text, true);

      double d = d1 - d2 - d3;
      setCustomValuesToForm(idTarget, d);
    }

    public override string getAlias() {
      return "Форма 4ФСС";
    }


    // последний месяц отчетного периода
    private string getPer() {
      // Maps period number 1, 2 or 3 to the quarter's last month, 3, 6 or 9; any other number
      // gives 12. PadLeft turns "3" into "03", which matches the values that checkPeriod accepts.
      string s = "12";

      PeriodItem pp = FormInfo.PeriodOnForm.Period;
      if (pp.Num == 1)
        s = "3";
      if (pp.Num == 2)
        s = "6";
      if (pp.Num == 3)
        s = "9";

      s = s.PadLeft(2, '0');

      return s;
    }

    // + станд установить признак корректировки
    protected override void setAbonentInfo() {
      // KPP is filled only when abn.isUl() returns true. The correction number is set here and
      // again after loading XML.
      base.setAbonentInfo();
      setCustomValuesToForm("NAME", abn.NaimOrgOrFio);

      setCustomValuesToForm("QUART_NUM", getPer());

      // + станд установить признак корректировки - редакция годом 2015
      runNumCorr();

      setCustomValuesToForm("YEAR_NUM", FormInfo.PeriodOnForm.Year.ToString());

      setCustomValuesToForm("REG_NUM", abn.FssRegNom);
      setCustomValuesToForm("INN", abn.Inn);
      if (abn.isUl())
        setCustomValuesToForm("KPP", abn.Kpp);
      setCustomValuesToForm("OGRN", abn.Ogrn);
      setCustomValuesToForm("PHONE", abn.Phone);
    }

    private PanelMul getAnotherPanel() {
      return findFirstPanelMulById("tag_another");
    }

    // станд установить признак корректировки
    private void runNumCorr() {
      setCustomValuesToForm("NumCorr", FormInfo.Corr.ToString());
    }

    // 1.5 общий код
    protected override void setBorderSpecialProps(Border b, string tag) {
      // Thickness takes left, top, right and bottom. left_table gets only a top border, and
      // right_table gets left and top borders.
      base.setBorderSpecialProps(b, tag);
      if (tag == "left_table") {
        b.BorderThickness = new Thickness(0, 1, 0, 0);
      }

      if (tag == "right_table") {
        b.BorderThickness = new Thickness(1, 1, 0, 0);
      }
    }

    protected virtual void procRazdels1_7() {

      // The InsDebt and T7R34C1 cells are made auto-calculated so that calcStroka19 can write them
      // through setTextIfAC. pRazd7 must already be assigned, which loadReferences does just
      // before calling this method.
      pRazd1 = findRazdelByIdStart("tabl1")[0];
      pRazd1.processAtribById("InsDebt", atrib => {
        atrib.CanAC = true;
        atrib.AC = true;
      });

      pRazd7.processAtribById("T7R34C1", atrib => {
        atrib.CanAC = true;
        atrib.AC = true;
      });


      TextBox1 t = pRazd1.findTextBoxById(OKVED1);
      // The same OKVED input restriction is applied to the OKVED1 field of section 1 and the
      // OKVED2 field of section 6.
      TextBox1.setSimpleRestrOkved(t);

      // 1.5 - тоже самое для 6го раздела
      pRazd6 = findRazdelByIdStart("tab6")[0];
      TextBox1 t2 = pRazd6.findTextBoxById("OKVED2");
      TextBox1.setSimpleRestrOkved(t2);
    }

    // код подчиненности подставляется из данных абонента
    protected override void loadReferences() {
      base.loadReferences();

      pRazd7 = findRazdelByIdStart("tabl7")[0];
      procRazdels1_7();
      setCustomValuesToForm("KPS_NUM", abn.FssKodPodchi);
      // CRE_DATE is set to the current time each time references are loaded.
      setCustomValuesToForm("CRE_DATE", DateTime.Now);
    }

    public override List<ImportCheckItem> checkImportingFormat(XmlDocument doc) {
      List<ImportCheckItem> a = new List<ImportCheckItem>();

      string root = "F4REPORT";
      // Only the root element name is checked. Any other mismatch produces no ImportCheckItem, and
      // an empty list means the format is accepted.
      if (doc.DocumentElement.Name != root) {
        a.Add(new ImportCheckItem("Корневой тег", root));
      }

      return a;
    }

    public override Abonent readAbonentDataFromXml(XmlDocument doc) {
      createNsm(doc);
      Abonent abonent = new Abonent();
      // Needs TITLE under the root in the "a" namespace, with an INN attribute. Only the INN is
      // read.
      abonent.Inn = doc.DocumentElement.SelectSingleNode("a:TITLE", nsm).Attributes["INN"].Value;
      return abonent;
    }

    string getCadr(string[] sarr, int ind) {
      // Returns "" for an index past the end, so a CADDR with fewer than eight comma-separated
      // parts leaves the remaining address fields empty.
      if (sarr.Length - 1 >= ind)
        return sarr[ind];
      else
        return "";
    }

    public override void xmlLoadFromDoc(XmlDocument doc) {
      base.xmlLoadFromDoc(doc);

      // namespaces
      createNsm(doc);

      // адрес
      XmlNode n1 = doc.DocumentElement.SelectSingleNode("a:TITLE", nsm);

      // записать адрес
      XmlAttribute aCaddr = n1.Attributes["CADDR"];
      // The indices reverse the join order of getCadrFromForm, so index 2 goes to a5 and index 3
      // goes to a3.
      if (aCaddr != null) {
        string s = aCaddr.Value;
        string[] arr = s.Split(',');

        PanelMul pp = findFirstPanelMulById("p1");
        setCustomValuesToForm(pp, "a1", getCadr(arr, 0));
        setCustomValuesToForm(pp, "a2", getCadr(arr, 1));
        setCustomValuesToForm(pp, "a3", getCadr(arr, 3));
        setCustomValuesToForm(pp, "a5", getCadr(arr, 2));
        setCustomValuesToForm(pp, "a6", getCadr(arr, 4));
        setCustomValuesToForm(pp, "a7", getCadr(arr, 5));
        setCustomValuesToForm(pp, "a8", getCadr(arr, 6));
        setCustomValuesToForm(pp, "a9", getCadr(arr, 7));
      }

      loadByAtribs(doc, "TITLE");
      loadByAtribs(doc, "F4INF1");
      loadByAtribs(doc, "F4INFO");

      string pathInost = "F4REPORT/F4INF1/F4INOST";
      string pathPat = "F4REPORT/F4INF1/F4PAT";

      xmlCreateMulty(doc, pathInost, "F4INOST", false, nsm);
      xmlCreateMulty(doc, pathPat, "F4PAT", false, nsm);

      // загрузка платежек
      xmlCreateMulty(doc, "F4REPORT/F4INF1/PAYM_ORDER", "po1", false, nsm);
      xmlCreateMulty(doc, "F4REPORT/F4INFO/PAYM_ORDER", "po2", false, nsm);

      // The first F4DECODE panel is cleared before the repeating F4DECODE blocks are rebuilt from
      // the document.
      PanelMul[] l = findPanelMulByTagname("F4DECODE");
      if (l.Length != 0)
        l[0].clearTextBoxes();
      xmlCreateMulty(doc, "F4REPORT/F4DECODE", "F4DECODE", false, nsm);


      // OKVED is stored as an attribute of F4INF1 and F4INFO and is copied into OKVED1 and OKVED2
      // only when that attribute exists.
      XmlNode f4 = doc.DocumentElement.SelectSingleNode("a:F4INF1", nsm);
      if (f4 != null) {
        XmlAttribute a = f4.Attributes["OKVED"];
        if (a != null)
          setCustomValuesToForm(OKVED1, a.Value);
      }

      XmlNode f14 = doc.DocumentElement.SelectSingleNode("a:F4INFO", nsm);
      if (f14 != null) {
        XmlAttribute a = f14.Attributes["OKVED"];
        if (a != null)
          setCustomValuesToForm("OKVED2", a.Value);
      }

      // чтение IS_BUDJET
      XmlNode xmlInfo = doc.DocumentElement.SelectSingleNode("a:F4INFO", nsm);
      string isBudj = XmlUtils.ReadAttr(xmlInfo, "IS_BUDJET");
      // A blank IS_BUDJET leaves the form's current bud value unchanged.
      if (!string.IsNullOrWhiteSpace(isBudj)) {
        setCustomValuesToForm(BUD, isBudj);
      }

      // включить страницы, если в атрибутах есть данные
      string xpathInost = getSpaced1(pathInost);
      string xpathPat = getSpaced1(pathPat);
      XmlNodeList l1 = doc.SelectNodes(xpathInost, nsm);
      XmlNodeList l2 = doc.SelectNodes(xpathPat, nsm);

      // A tab page is switched back on when any attribute of its repeating nodes holds text: page
      // 4 for F4INOST and page 8 for F4PAT.
      string textInost = getSumAtribs(l1);
      if (!string.IsNullOrWhiteSpace(textInost)) {
        PanelMul pm = getMainElementOfTabItemByIndexAsPanelMul(4);
        pm.Excluded = false;
      }

      string textPat = getSumAtribs(l2);
      if (!string.IsNullOrWhiteSpace(textPat)) {
        PanelMul pm = getMainElementOfTabItemByIndexAsPanelMul(8);
        pm.Excluded = false;
      }

      runNumCorr();
    }

    /// <summary>
    /// Joins the values of all attributes of all nodes with no separator. The result is blank only
    /// if every value is blank.
    /// </summary>
    string getSumAtribs(XmlNodeList a) {
      StringBuilder sb = new StringBuilder();

      foreach (XmlNode n in a) {
        foreach (XmlAttribute at in n.Attributes) {
          sb.Append(at.Value);
        }
      }

      return sb.ToString();
    }

    protected override string getDateFormat() {
      return "yyyy-MM-dd";
    }

    private void loadByAtribs(XmlDocument doc, string tag) {
      // The "a:" prefix is needed because XPath 1.0 cannot match elements in a default namespace
      // without a prefix. Each attribute of the matched node is then passed to xmlSetVal by name.
      // A missing node is skipped.
      tag = "a:" + tag;
      XmlNode node = doc.DocumentElement.SelectSingleNode(tag, nsm);
      if (node == null)
        return;

      foreach (XmlAttribute at in node.Attributes) {
        xmlSetVal(node, at.Name, true);
      }
    }



    protected override double getPageWidth(XmlNode n) {
      return Double.NaN;
    }

    // название - {рег_ном}_{год}_{кв}.xml
    public override string getFilename() {

      // getPer already returns two digits, so PadLeft changes nothing here. For example, period
      // number 2 gives a name ending in "_06.xml".
      string qr = getPer();

      string regNum = (pageFirst as PanelMul).findTextBoxValueByIdTrimmed("REG_NUM");
      return $"{regNum}_{FormInfo.PeriodOnForm.Year}_{qr.PadLeft(2, '0')}.xml";
    }

    // 1.5 separated
    public override string getSaxonFilename() {
      // With the default getVersion the name is "F4Report_0.7.xsl", so a subclass that changes the
      // version also changes the stylesheet name.
      string s = getVersion();
      return $"F4Report_{s}.xsl";
    }

    protected virtual string getVersion() {
      return "0.7";
    }

    // 1.5 - обязательный VERSION_APP аттрибут
    protected override void writeProcInstru(XmlTextWriter w) {
      // Writes an F4FORM processing instruction carrying the form version, the program name and
      // the program version as pseudo-attributes.
      w.WriteProcessingInstruction("F4FORM",
        string.Format("version=\"{0}\" appname=\"{1}\" version_app=\"{2}\" ",
          getVersion(),
          engineLib.getProgName(),
          engineLib.VerProg));
    }

    protected void createNsm(XmlDocument doc) {
      // Binds prefix "a" to the namespace that writeRootAttribs declares as the default, so "a:"
      // paths match the elements this form writes.
      nsm = new XmlNamespaceManager(doc.NameTable);
      nsm.AddNamespace("a", "http://fz122.fss.ru");
    }

    protected override XmlNode getNodeViaNsm(XmlDocument doc) {
      string s = "a:extra_node_rennefen_uchet/a:excludedPages";
      return doc.DocumentElement.SelectSingleNode(s, nsm);
    }

    protected override void afterRefPressed(TextBox1 textBox1, Button btn, string valNew, string valOld, string[] sarr) {
      base.afterRefPressed(textBox1, btn, valNew, valOld, sarr);
      // Only changes to TAX_TYPE recompute whether OKVED1 is required.
      if (textBox1.Id == TAX_TYPE) {
        setTaxTypeDepends();
      }
    }



    private void setTaxTypeDepends() {
      TextBox1 t2 = findTextBoxByIdFree(tab1, OKVED1);
      if (t2 != null) {
        TextBox1 tt = findTextBoxById(TAX_TYPE);
        // OKVED1 in tab1 becomes required only when TAX_TYPE is exactly "121" or "151", and stops
        // being required for any other value. Nothing happens if OKVED1 is not found in tab1.
        if (tt.getText() == "121" || tt.getText() == "151")
          t2.Required = true;
        else
          t2.Required = false;
      }
    }




    // проверка отчетного периода на титульнике
    private void checkPeriod(List<ErrorItem> a) {
      FrameworkElement uc1 = getMainElementOfTabItemByIndex(0);
      TextBox1 oneTb = findTextBoxByIdFree(uc1, "QUART_NUM");
      // A blank QUART_NUM is not reported here. Any other value must match one of the four
      // two-digit strings exactly, so "3" fails where "03" passes.
      List<string> l = new List<string> { "03", "06", "09", "12" };

      string s = oneTb.getText();
      if (string.IsNullOrWhiteSpace(s))
        return;

      if (!l.Contains(s))
        addError(a, oneTb, "может принимать только одно из значений: " + string.Join(",", l.ToArray()));
    }

    public override List<ErrorItem> check() {

      // "если не бюджетной то не анализировать панельки"
      setPaymReq();

      List<ErrorItem> a = base.check();

      checkPeriod(a);

      // "Обязательное заполнение (КПП, только если ИНН 10 цифр)"      
      checkKpp(a);

      return a;
    }

    // "Обязательное заполнение (КПП, только если ИНН 10 цифр )"
    void checkKpp(List<ErrorItem> a) {
      TextBox1 innTb = findTextBoxByIdFree(pageFirst, "INN");
      TextBox1 kppTb = findTextBoxByIdFree(pageFirst, "KPP");


      // Reports an error only when the trimmed INN is 12 characters and the trimmed KPP is 9
      // characters. Any other combination passes.
      if (innTb.Text.Trim().Length == 12 && kppTb.Text.Trim().Length == 9) {
        addError(a, kppTb, "не должен заполняться если ИНН 12 знаков");
      }
    }

    IEditableAtrib getDateAtribFromPaymOrder(PanelMul p) {
      // Payment-order panels keep their date under id dt1 or, failing that, DT.
      IEditableAtrib dtAttrib = p.findAtribById("dt1");
      if (dtAttrib == null)
        dtAttrib = p.findAtribById("DT");

      return dtAttrib;
    }

    // дата платежки, null - если пустая или не разбирается
    DateTime? getDateFromPaymOrderPanel(PanelMul p) {
      IEditableAtrib dtAttrib = getDateAtribFromPaymOrder(p);

      if (dtAttrib.IsEmpty)
        return null;

      string s = dtAttrib.getText();
      DateTime dt = DateTime.Now;
      // Uses DateTime.TryParse with the current culture. Text that does not parse gives null, and
      // callers then skip the panel.
      if (!DateTime.TryParse(s, out dt))
        return null;

      return dt;
    }

    // 1.6 проверять указанный месяц в дате п/п
    void checkDatesInPaymOrders(List<ErrorItem> a, PanelMul pRazdel) {
      List<PanelMul> l = getPaymOrders(pRazdel);
      for (int i = 0; i < l.Count; i++) {
        PanelMul p = l[i];

        DateTime? dt1 = getDateFromPaymOrderPanel(p);
        if (!dt1.HasValue)
          continue;

        DateTime dtt = dt1.Value;


        // The payment month must fall inside the reporting quarter. For example, with period 2
        // (months 4–6), an order dated in month 7 gets an error on its date field.
        int qt = FormInfo.PeriodOnForm.Period.Num;
        if (!mapQuarts[qt].Contains(dtt.Month)) {
          IEditableAtrib dtAttrib = getDateAtribFromPaymOrder(p);
          addError(a, dtAttrib as UIElement, "месяц не соответствует текущему отчетному периоду");
        }
      }
    }

    // double to ""
    protected override string getValToSetCustom(object o) {
      // NaN becomes an empty cell. Other doubles are rounded to two places, so 3.456 is shown as
      // 3.46. Non-double values go to the base conversion.
      if (o is double) {
        double d = (double) o;
        if (double.IsNaN(d))
          return "";
        else {
          d = Math.Round(d, 2);
          return getStringFromDouble(d);
        }
      } else
        return base.getValToSetCustom(o);
    }

    protected string getBudjetValue() {
      return findAtribValueById(BUD);
    }



    protected virtual void beforeUploadBudjet() {

    }
    /// <summary>
    /// при выгрузке в xml убирать пустые панели
    /// </summary>
    protected override void beforeUploadActions() {
      base.beforeUploadActions();

      // The F4DECODE pass flags are set first, then payment-order Required flags. runThruPanels
      // runs last, once all flags are set.
      setPassIfBudgetDisabled();

      setPaymReq();
      runThruPanels();
    }

    // (0 – не бюджетная; 1 – бюджетная). В случае указания «0» не выгружать F4DECODE
    protected virtual void setPassIfBudgetDisabled() {
      // Pass is true only when bud is exactly "0". Any other value, empty included, keeps the
      // F4DECODE panels in the output.
      string b = getBudjetValue();

      PanelMul[] l = findPanelMulById("F4DECODE");
      foreach (PanelMul p in l) {
        p.Pass = b == "0";
      }
    }
    /// <summary>
    /// 1.5 дополнительный анализ - нужно также пропускать полностью пустые панели
    /// </summary>
    protected override bool isPassPanelByConditions(PanelMul p) {
      // In normal upload a PAYM_ORDER panel is passed when all its text is blank. In database
      // save/load mode, and for every other panel, the base rule decides.
      if (p.TagName != null && p.TagName == PAYM_ORDER && !IsDatabaseSaveLoad) {
        string inside = p.getAllText();
        return string.IsNullOrWhiteSpace(inside);
      } else
        return base.isPassPanelByConditions(p);
    }

    // обязательность полей платежек - только для заполненных
    protected void setPaymReq() {

      List<PanelMul> ll = new List<PanelMul>();
      // Only payment orders inside the tabl1 and tabl7 sections are handled.
      processRazdels(p => {
        if (p.Id != null && (p.Id == "tabl1" || p.Id == "tabl7")) {
          ll.Add(p);
        }
      });

      foreach (PanelMul p in ll) {
        List<PanelMul> inner = p.findPanelsByTagName(PAYM_ORDER);
        foreach (PanelMul p1 in inner) {

          // All flags are cleared first so that a panel emptied after being filled stops being
          // required. Then any non-blank text makes every field of that panel required.
          p1.processAllAtribs(a => {
            a.Required = false;
          });

          string s1 = p1.getAllText();
          if (!string.IsNullOrWhiteSpace(s1)) {
            p1.processAllAtribs(a => {
              a.Required = true;
            });
          }
        }
      }
    }
    public override void setHandlers(UIElement uiTarget) {
      base.setHandlers(uiTarget);
    }
  }

}
