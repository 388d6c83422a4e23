/*
 * Holds one person's list of PanelLight panels, plus name parts and a GUID, and builds, edits,
 * checks and writes them as a group. Panels enter the list in three ways: built fresh from the
 * stored XML node, added ready-made, or swapped in by index. loadStructureOfDocument keeps only
 * the sub-panel that matches abn.isUl(). writeAllDocumentsAsRaw streams the panels that pass a
 * filter to an XmlTextWriter with a constant attribute and, in db mode, the GUID. check rejects a
 * Признак+ОКТМО pair that repeats within this person.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.fake;

namespace WpfFormsRes.forms.fns.ndfl2.ver505
{

public class Person
{
    /// <summary>
    /// Written as the guid attribute in db mode; it is random for each instance unless the
    /// three-argument constructor supplies one.
    /// </summary>
    string guid;

    protected FormProcGeneric proc;


    protected XmlNode n;

    /// <summary>
    /// The two-argument constructor runs first, so its random GUID is overwritten by gu.
    /// </summary>
    public Person(XmlNode n1, FormProcGeneric proc1,string gu) : this(n1, proc1)
    {
        guid = gu;
    }

    /// <summary>
    /// List order is the write order, and every index taken by getSpravkaByIndex, replace,
    /// deleteSpravkaByIndex and procSpravkas refers to it.
    /// </summary>
    List<PanelLight> listSpravkas = new List<PanelLight>();

    /// <summary>
    /// Stays null until setList is called; writeAllDocuments throws NullReferenceException before
    /// then.
    /// </summary>
    public List<string> listTextNodes = null;


    public Person(XmlNode n1, FormProcGeneric proc1)
	{
        guid = Guid.NewGuid().ToString();
	    n = n1;
        proc = proc1;
	}
    /// <summary>
    /// Static, so a panel can be built without a Person: it loads n as the template, then hides
    /// СвНАФЛ when abn.isUl() is true and СвНАЮЛ otherwise.
    /// </summary>
    public static void loadStructureOfDocument(WpfFormsLib.classes.nabivalka.panelext.PanelLight p,XmlNode n, WpfFormsLib.forms.FormProcGeneric proc)
    {
        p.loadStructureCuTemplate(n);
        PanelLight pSvNa,pSvNaUl, pSvNaFl;
        pSvNa = p.getPanelOwnByTagName("СвНА");
        pSvNaUl = pSvNa.getPanelOwnByTagName("СвНАЮЛ");
        pSvNaFl = pSvNa.getPanelOwnByTagName("СвНАФЛ");
        var abn = proc.getAbn();
        if (abn.isUl())
            pSvNaFl.Visible = false;
        else
            pSvNaUl.Visible = false;
    }
    /// <summary>
    /// загрузить структуру в конец
    /// </summary>
    /// <param name="proc"></param>
    public void addSpravkaWithLoadingStructure(WpfFormsLib.forms.FormProcGeneric proc)
    {
        addSpravkaWithLoadingStructure(proc, -1);
    }
    /// <summary>
    /// загрузить структуру в нужную позицию
    /// </summary>
    /// <param name="proc"></param>
    /// <param name="insertIndex"></param>
    public void addSpravkaWithLoadingStructure(WpfFormsLib.forms.FormProcGeneric proc, int insertIndex)
    {
        PanelLight p = new PanelLight(proc);
        loadStructureOfDocument(p, n, proc);
        // Every panel built here starts with НомКорр set to "00".
        p.setAtrValueByTag("НомКорр", "00");

        // A value of -1 appends; any other value goes to List.Insert, which throws
        // ArgumentOutOfRangeException unless 0 ≤ index ≤ CountSpravka.
        if (insertIndex == -1)
            listSpravkas.Add(p);
        else
        {
            listSpravkas.Insert(insertIndex, p);
        }
    }

    public void deleteSpravkaByIndex(int x)
    {
        listSpravkas.RemoveAt(x);
    }

    public void addSpravka(WpfFormsLib.classes.nabivalka.panelext.PanelLight p)
    {
        listSpravkas.Add(p);
    }

    public string Fam { get; set; }

    public string Ima { get; set; }

    public string Otch { get; set; }

    internal void setList(List<string> res1)
    {
        this.listTextNodes = res1;
    }

    /// <summary>
    /// For each stored XML string, this builds a new panel from n, fills it with that string's
    /// values and runs the form's local pass, calculation and checks on it; listSpravkas is not
    /// touched.
    /// </summary>
    internal void writeAllDocuments(WpfFormsLib.forms.FormProcGeneric proc)
    {
        foreach (var v in listTextNodes)
        {
            XmlDocument docu = new XmlDocument();
            docu.LoadXml(v);
            WpfFormsLib.classes.fake.GridSplittered2 g2 = new GridSplittered2();
            g2.initFromXml(n);
            var p = g2.getElement(proc) as WpfFormsLib.PanelMul;
            proc.setValuesToPanelWithStatesFull(p, docu.DocumentElement);
            proc.runThruPanelsLocal(p);

            var ops = proc.checkOnlyForCalc(p);
            proc.calc(true);
            var ops2 = proc.check(p);
        }
    }

    /// <summary>
    /// A null isGood writes every panel, and otherwise panels for which it returns false are
    /// skipped; db picks writeGuidAndConstants instead of writeConstants as the attribute callback.
    /// </summary>
    public void writeAllDocumentsAsRaw(XmlTextWriter w,bool db,Func<PanelLight,bool> isGood)
    {
        foreach (var v in listSpravkas)
        {
            if (isGood != null)
            {
                if (!isGood(v))
                    continue;
            }
            if (db)
            {
                v.writeToStream(w, writeGuidAndConstants, db);
            }
            else
            {
                v.writeToStream(w, writeConstants,db);
            }
        }
    }

    private void writeConstants(XmlTextWriter w)
    {
        w.WriteAttributeString("КНД", "1151078");
    }
    private void writeGuidAndConstants(XmlTextWriter w)
    {
        // guid is written before the constant attribute.
        w.WriteAttributeString("guid", guid);
        writeConstants(w);
    }

    internal PanelLight getSpravkaByIndex(int p)
    {
        return listSpravkas[p];
    }

    public int CountSpravka
    {
        get
        {
            return listSpravkas.Count;
        }
    }

    internal void replace(int x, PanelLight pext)
    {
        listSpravkas[x] = pext;
    }

    /// <summary>
    /// Passes each panel with its index, in list order.
    /// </summary>
    internal void procSpravkas(Action<PanelLight, int> act)
    {
        for (int i = 0; i < listSpravkas.Count; i++)
        {
            act(listSpravkas[i], i);
        }
    }

    /// <summary>
    /// Builds the key used by check: Признак "1" with ОКТМО "45000000" gives "1_45000000".
    /// </summary>
    public static string getPairPriznakOktmo(PanelLight p)
    {
        string prizn = p.getAtribValueByTagname("Признак");
        PanelLight pSvNa = p.getPanelOwnByTagName("СвНА");
        string okt = pSvNa.getAtribValueByTagname("ОКТМО");
        return prizn + "_" + okt;
    }

    /// <summary>
    /// Stops at the first repeat and returns a one-item list, with Index = persIndex and Tag1 = the
    /// later panel's index, or null (not an empty list) when all pairs differ; keys 1_A, 2_A, 1_A
    /// report Tag1 = 2.
    /// </summary>
    internal List<PanelError> check(int persIndex)
    {
        List<string> arr = new List<string>();

        for (int i = 0; i < listSpravkas.Count; i++)
        {
            string s = getPairPriznakOktmo(listSpravkas[i]);
            if (arr.Contains(s))
            {
                PanelError err1 = new PanelError
                {
                    Text = "Пара признак + ОКТМО встретилась второй раз: " + s,
                    Index = persIndex,
                    Tag1 = i
                };
                List<PanelError> lerr1 = new List<PanelError>();
                lerr1.Add(err1);
                return lerr1;
            }
            arr.Add(s);
        }
        return null;
    }

    /// <summary>
    /// Fam Ivanov, Ima Petr and an empty Otch give "Ivanov P."; a null Fam with Ima Petr gives "
    /// P.", which trims to "P."; if none of the three is set, Fam itself becomes "[неизвестный]".
    /// </summary>
    internal string getFioForTitul()
    {
        string fio = Fam;
        if (!string.IsNullOrWhiteSpace(Ima))
        {
            fio = fio + " " + Ima.Substring(0, 1) + ".";
        }
        if (!string.IsNullOrWhiteSpace(Otch))
        {
            fio = fio + " " + Otch.Substring(0, 1) + ".";
        }
        if (string.IsNullOrWhiteSpace(fio))
        {
            fio = "[неизвестный]";
            Fam = fio;
        }
        return fio.Trim();
    }

    /// <summary>
    /// Uses the same lookups as getPairPriznakOktmo, formatted as a display title.
    /// </summary>
    public string getSpravkaTitle(int i)
    {
        PanelLight p = this.getSpravkaByIndex(i);
        string prizn = p.getAtribValueByTagname("Признак");
        PanelLight pSvNA = p.getPanelOwnByTagName("СвНА");
        string okt = pSvNA.getAtribValueByTagname("ОКТМО");
        return string.Format("Справка [Признак: {0}, ОКТМО: {1}]", prizn, okt);
    }
};
}
