/*
 * Drives a WPF form for the СЗВ-М report: it reads such XML documents into its panels, checks the
 * entered data and writes the document's namespaces, service block and file name. Importing goes
 * through checkImportingFormat, then readAbonentDataFromXml and xmlLoadFromDoc; the last two use
 * getNamespace to bind the prefix "a" to whichever main namespace the file uses. loadReferences
 * caches the insurer's INN and KPP boxes, and check reads those cached fields, so loadReferences
 * must run before check. One GUID per form instance is shared by endInfo and getFilename.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.forms;
using WpfFormsLib.classes.nabivalka;
using CommonLib;
using CommonLib.XSD;
using CommonWpfLib.XSD;
using CommonWpfLib.XSD.facet_ui;
using CommonWpfLib.utils;
using WpfFormsLib.classes.nabivalka.dirs;

namespace WpfFormsRes.forms.pfr.szv
{
	public class pfr_szv_m : generic_pfr_tabler
	{
		/// <summary>
		/// Created once in the constructor, so the GUID written into the service block and the one
		/// in the file name always match for this instance.
		/// </summary>
		string guid;

		public pfr_szv_m()
		{
			this.guid = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Set in loadReferences; check dereferences tbInnMain and tbKpp, so they stay null until
		/// that call.
		/// </summary>
		private PanelMul pageFirst;
		TextBox1 tbInnMain;
		TextBox1 tbKpp;

		/// <summary>
		/// getNamespace picks one of the three main namespaces when reading, but writeRootAttribs
		/// always writes NS_MAIN_2017 with AF2_2017.
		/// </summary>
		const string NS_MAIN_OLD = "http://пф.рф/ВС/СЗВ-М/2016-04-01";
		const string NS_MAIN = "http://пф.рф/ВС/СЗВ-М/2016-06-21";
		const string NS_MAIN_2017 = "http://пф.рф/ВС/СЗВ-М/2017-01-01";
		const string AF2 = "http://пф.рф/АФ/2016-06-21";
		const string AF2_2017 = "http://пф.рф/АФ/2017-01-01";
		const string AF = "http://пф.рф/АФ";
		const string UNI = "http://пф.рф/унифицированныеТипы/2014-01-01";
		/// <summary>
		/// Compared as whole text against the insurer's INN in check and against each insured
		/// person's INN in checkZL.
		/// </summary>
		const string INN_12 = "000000000000";
		const string SNILS = "СНИЛС";

		protected override void loadReferences()
		{
			base.loadReferences();
			setDatePickerFormatById(tab1, "date", "yyyy-MM-dd");
			setCustomValuesToForm("date", DateTime.Now.ToString());
			// The first tab's main element holds the insurer panel whose ИНН1 box gets the plain
			// INN restriction, unlike the insured persons' ИНН boxes in setHandlers.
			pageFirst = getMainElementOfTabItemByIndexAsPanelMul(0);
			PanelMul pmStrah = pageFirst.findPanelById("Страхователь");
			tbInnMain = pmStrah.findTextBoxById("ИНН1");
			TextBox1.setSimpleRestrInn(tbInnMain);
			tbKpp = findTextBoxByIdFree(pageFirst, "КПП");
		}

		/// <summary>
		/// Applies restrictions inside the given element tree: name and SNILS rules, plus the
		/// individual-INN restriction on every TextBox1 with Id "ИНН".
		/// </summary>
		public override void setHandlers(UIElement uiTarget)
		{
			base.setHandlers(uiTarget);
			this.setRestrictsToNameAndSnils(uiTarget);
			List<TextBox1> lst = findElementsById<TextBox1>(uiTarget, "ИНН");
			for (int i = 0; i < lst.Count; i++)
			{
				TextBox1.setSimpleRestrInnFL(lst[i]);
			}
		}

		/// <summary>
		/// Both name patterns allow letters, brackets, apostrophe, space and hyphen with at most 60
		/// characters; only re also allows a period, and the surname gets re2 without it. The SNILS
		/// restriction is built through PanelCreateRestrict with length 14 and the SNILS facet.
		/// </summary>
		private void setRestrictsToNameAndSnils(UIElement u)
		{
			string re = "^[а-яА-ЯёЁa-zA-Z()'.\\]\\[ -]+$";
			string re2 = "^[а-яА-ЯёЁa-zA-Z()'\\]\\[ -]+$";
			string maxLen = "60";
			TextBox1 tb = findTextBoxById(u, "Фамилия");
			string restr = "-1☻string☺3☻" + maxLen + "☺4☻" + re;
			string restr2 = "-1☻string☺3☻" + maxLen + "☺4☻" + re2;
			tb.restr = restr2;
			tb = findTextBoxById(u, "Имя");
			tb.restr = restr;
			tb = findTextBoxById(u, "Отчество");
			tb.restr = restr;
			TextBox1 tbSnils = findTextBoxById(u, "СНИЛС");
			PanelCreateRestrict pcr = new PanelCreateRestrict();
			pcr.setMaxLength("14");
			pcr.refreshRes(typeof(XmlSchemaFacetSnils).Name, "1");
			string res = pcr.getRes();
			tbSnils.restr = res;
		}

		/// <summary>
		/// An empty result means the file is accepted. Only the first element child of the root is
		/// checked and the loop stops there, so a root with no element children adds only the
		/// root-tag item, if any.
		/// </summary>
		public override List<ImportCheckItem> checkImportingFormat(XmlDocument doc)
		{
			List<ImportCheckItem> res = new List<ImportCheckItem>();
			if (doc.DocumentElement.Name != "ЭДПФР") res.Add(new ImportCheckItem("Корневой тег", "ЭДПФР"));
			foreach (XmlNode xn in doc.DocumentElement.ChildNodes)
			{
				if (xn.NodeType == XmlNodeType.Element)
				{
					if (xn.Name != "СЗВ-М") res.Add(new ImportCheckItem("Главный тег", "СЗВ-М"));
					break;
				}
			}
			return res;
		}

		public override string getFilterForImportFile(Abonent abn1)
		{
			return "Файлы XML (СЗВ-М)|*_СЗВ-М_*.xml";
		}

		/// <summary>
		/// A plain text search of the root's markup for the АФ2 prefix declaration; without it the
		/// old namespace set is used.
		/// </summary>
		private bool isDocNewVer(XmlDocument doc)
		{
			return doc.DocumentElement.OuterXml.Contains("xmlns:АФ2");
		}

		/// <summary>
		/// A missing ИНН or РегНомер node leaves the matching Abonent field as an empty string.
		/// </summary>
		public override Abonent readAbonentDataFromXml(XmlDocument doc)
		{
			bool newVer = isDocNewVer(doc);
			XmlNamespaceManager nsmgr = getNamespace(doc, newVer);
			XmlNode snn = doc.DocumentElement.SelectSingleNode("a:СЗВ-М/a:Страхователь/a:ИНН", nsmgr);
			XmlNode snr = doc.DocumentElement.SelectSingleNode("a:СЗВ-М/a:Страхователь/a:РегНомер", nsmgr);
			string inn = "";
			string regn = "";
			if (snn != null) inn = snn.InnerText;
			if (snr != null) regn = snr.InnerText;
			Abonent abn = new Abonent();
			abn.Inn = inn;
			abn.PfrRegNom = regn;
			return abn;
		}

		/// <summary>
		/// Both abonents must have the same legal-entity flag, the same INN and the same
		/// registration number.
		/// </summary>
		public override bool compareAbonents(Abonent ab2, Abonent abCurr)
		{
			return ab2.isUl() == abCurr.isUl() &&
						ab2.Inn == abCurr.Inn && abCurr.PfrRegNom == ab2.PfrRegNom;
		}

		/// <summary>
		/// Looks only at the default xmlns attribute on the root; with no such attribute the result
		/// is false.
		/// </summary>
		private bool getIs2017(XmlDocument doc)
		{
			//возвращается адрес строкой: http://пф.рф/ВС/СЗВ-М/2017-01-01
			XmlAttribute xaXmlns = doc.DocumentElement.Attributes["xmlns"];
			if (xaXmlns == null) return false;
			return xaXmlns.Value.EndsWith("2017-01-01");
		}

		/// <summary>
		/// Selection example: newVersion false gives NS_MAIN_OLD and no АФ2 prefix; true with a
		/// matching xmlns gives NS_MAIN_2017 and AF2_2017; true otherwise gives NS_MAIN and AF2. УТ
		/// and АФ are bound in every case.
		/// </summary>
		private XmlNamespaceManager getNamespace(XmlDocument doc, bool newVersion = true)
		{
			bool is2017 = getIs2017(doc);
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
			nsmgr.AddNamespace("УТ", UNI);
			nsmgr.AddNamespace("АФ", AF);
			if (newVersion)
			{
				if (is2017)
				{
					nsmgr.AddNamespace("АФ2", AF2_2017);
				}
				else nsmgr.AddNamespace("АФ2", AF2);
			}
			string ns;
			if (newVersion)
			{
				if (is2017)
				{
					ns = NS_MAIN_2017;
				}
				else ns = NS_MAIN;
			}
			else ns = NS_MAIN_OLD;
			nsmgr.AddNamespace("a", ns);
			return nsmgr;
		}


		/// <summary>
		/// The base load runs first, then fields are copied from the СЗВ-М node. Insured-person
		/// panels are paired with the ЗЛ nodes by index, so the i-th ЗЛ panel receives the i-th
		/// node.
		/// </summary>
		public override void xmlLoadFromDoc(XmlDocument doc)
		{
			base.xmlLoadFromDoc(doc);
			bool newVer = isDocNewVer(doc);
			XmlNamespaceManager nsmgr = getNamespace(doc, newVer);
			XmlNode szvm = doc.DocumentElement.SelectSingleNode("a:СЗВ-М", nsmgr);
			restoreZL(tab1, "ТипФормы", "a:ТипФормы", szvm, nsmgr);
			PanelMul pmStrah = findFirstPanelMulById("Страхователь");
			restoreZL(pmStrah, "РегНомер", "a:Страхователь/a:РегНомер", szvm, nsmgr);
			restoreZL(pmStrah, "Наименование", "a:Страхователь/a:НаименованиеКраткое", szvm, nsmgr);
			restoreZL(pmStrah, "ИНН1", "a:Страхователь/a:ИНН", szvm, nsmgr);
			restoreZL(pmStrah, "КПП", "a:Страхователь/a:КПП", szvm, nsmgr);
			PanelMul pmOP = findFirstPanelMulById("ОтчетныйПериод");
			restoreZL(pmOP, "Месяц", "a:ОтчетныйПериод/a:Месяц", szvm, nsmgr);
			restoreZL(pmOP, "year", "a:ОтчетныйПериод/a:КалендарныйГод", szvm, nsmgr);
			XmlNode xmlDate = szvm.SelectSingleNode("a:ДатаЗаполнения", nsmgr);
			// The date is parsed with DateTime.Parse, so it uses the current culture; a blank
			// value leaves the picker untouched.
			if (xmlDate != null && !string.IsNullOrWhiteSpace(xmlDate.InnerText))
			{
				DatePicker1 dp = findFirstElementById<DatePicker1>("date");
				DateTime dt = DateTime.Parse(xmlDate.InnerText);
				dp.SelectedDate = dt;
			}
			XmlNodeList xlZLs = xmlCreateMultyOnlyCopy(szvm, "a:СписокЗЛ/a:ЗЛ", "ЗЛ", true, nsmgr);
			PanelMul[] pm2Zl = findPanelMulById("ЗЛ");
			for (int i = 0; i < pm2Zl.Length; i++)
			{
				restoreZL(pm2Zl[i], "СНИЛС", "a:СНИЛС", xlZLs[i], nsmgr);
				restoreZL(pm2Zl[i], "ИНН", "a:ИНН", xlZLs[i], nsmgr);
				restoreZL(pm2Zl[i], "Фамилия", "a:ФИО/УТ:Фамилия", xlZLs[i], nsmgr);
				restoreZL(pm2Zl[i], "Имя", "a:ФИО/УТ:Имя", xlZLs[i], nsmgr);
				restoreZL(pm2Zl[i], "Отчество", "a:ФИО/УТ:Отчество", xlZLs[i], nsmgr);
			}
		}

		/// <summary>
		/// If the XPath finds nothing, the box keeps its current text and attributes; otherwise
		/// setACattrPure runs before the text is assigned.
		/// </summary>
		private void restoreZL(FrameworkElement pm, string id, string xpath, XmlNode n, XmlNamespaceManager nsm)
		{
			TextBox1 t = findTextBoxById(pm, id);
			XmlNode node = n.SelectSingleNode(xpath, nsm);
			if (node != null)
			{
				setACattrPure(t, node, "_AC_");
				t.Text = node.InnerText;
			}
		}


		/// <summary>
		/// Output always carries the newest namespace set, so a file loaded with older namespaces
		/// is saved with the newest ones.
		/// </summary>
		public override void writeRootAttribs(XmlTextWriter w)
		{
			attr(w, "xmlns", NS_MAIN_2017);
			attr(w, "xmlns:УТ", UNI);
			attr(w, "xmlns:АФ", AF);
			attr(w, "xmlns:АФ2", AF2_2017);
		}

		public override string getSaxonFilename()
		{
			return "szv-m_2017.xsl";
		}


		/// <summary>
		/// A legal entity gets its short name and KPP. Any other abonent gets the full name and
		/// leaves KPP unchanged. The INN goes into ИНН1 of the Страхователь panel.
		/// </summary>
		protected override void setAbonentInfo()
		{
			base.setAbonentInfo();
			string s = "";
			if (abn.isUl())
			{
				s = abn.NaimOrgShort;
			}
			else
			{
				s = abn.getFioFull();
			}
			setCustomValuesToForm("Наименование", s);
			setCustomValuesToForm("РегНомер", abn.PfrRegNom);
			if (abn.isUl()) setCustomValuesToForm("КПП", abn.Kpp);
			PanelMul pmStrah = findFirstPanelMulById("Страхователь");
			setCustomValuesToForm(pmStrah, "ИНН1", abn.Inn);
		}

		public override void afterRestore()
		{
			base.afterRestore();
			string s = FormInfo.PeriodOnForm.Year.ToString();
			setCustomValuesToForm("year", s, true);
			string s1 = FormInfo.PeriodOnForm.getSubPeriodNumber();
			setCustomValuesToForm("Месяц", s1, true);
		}

		public override string getAlias()
		{
			return "СЗВ-М";
		}

		/// <summary>
		/// A panel counts as unnamed when surname plus name concatenate to empty, and one error
		/// covers the whole list. INN duplicates are counted among non-blank values only: "1", "1",
		/// "2" gives 3 against 2 distinct and one error. Blankness is tested on trimmed text but
		/// distinctness on untrimmed text.
		/// </summary>
		private void checkZL(List<ErrorItem> a)
		{
			bool hasZlWithoutName = false;
			PanelMul[] pm2Zl = findPanelMulById("ЗЛ");
			foreach (PanelMul pm in pm2Zl)
			{
				string fio = "";
				processElements(pm, (u) =>
				{
					if (u is TextBox1)
					{
						TextBox1 t = u as TextBox1;
						if (t.Id == "Фамилия" || t.Id == "Имя")
						{
							fio += t.getText();
						}
					}
				});
				if (fio == "")
				{
					hasZlWithoutName = true;
				}
			}
			if (hasZlWithoutName)
			{
				PanelMul pmSpisZL = findFirstPanelMulById("СписокЗЛ");
				ErrorItem ei = ErrorItem.create(pmSpisZL, "Для одного или нескольких застрахованных лиц не заполнено хотя бы имя или фамилия");
				a.Add(ei);
			}
			IElement[] innArr = findElementsById("ИНН");
			var innArr2 = innArr.Where((e) => !string.IsNullOrWhiteSpace((e as ITagableAttrib).getText().Trim())).
				Select((e) => e as ITagableAttrib).ToList();
			List<string> innArr3 = innArr2.Select((e) => e.getText()).Distinct().ToList();
			if (innArr2.Count != innArr3.Count)
			{
				FrameworkElement fe = getMainElementOfTabItemByIndex(0);
				addError(a, fe, "В списке застрахованных лиц есть неуникальные ИНН");
			}

			// Each all-zero INN gets its own error attached to that box.
			innArr2.ForEach((a1) =>
			{
				if (a1.getText() == INN_12) addError(a, a1 as UIElement, "ИНН застрахованного лица должен или отсутствовать или не состоять из одних нулей");
			});
		}

		/// <summary>
		/// After the base checks, the insurer's INN and KPP, the required date, the insured
		/// persons, the year, the KPP length and SNILS uniqueness are checked in order, each adding
		/// errors without stopping.
		/// </summary>
		public override List<ErrorItem> check()
		{
			List<ErrorItem> errs = base.check();
			if (tbInnMain.Text == INN_12) addError(errs, tbInnMain, "ИНН не может состоять из 12 нулей");
			// A 10-character INN is an error for a non-legal-entity abonent; a 12-character INN
			// with any KPP text puts an error on the KPP box.
			if (!abn.isUl() && tbInnMain.Text.Length == 10)
			{
				addError(errs, tbInnMain, "ИНН ИП должен состоять из 12 цифр");
			}
			if (tbInnMain.Text.Length == 12 && tbKpp.Text.Length > 0)
			{
				addError(errs, tbKpp, "для ИП не должно указываться");
			}
			setRequiredById(errs, "date");
			checkZL(errs);
			TextBox1 tbYear = findTextBoxById("year");
			// The year is checked only when it is exactly four digits. "3015" fails the
			// first-digit rule; a value starting with '2' is then parsed and compared with the
			// minimum.
			if (tbYear.Text.Length == 4 && TextUtils.IsDigitString(tbYear.Text))
			{
				string year = tbYear.Text;
				string errYear = null;
				if (year[0] != '2')
				{
					errYear = "Первая цифра должна быть '2'";
				}
				else
				{
					int x = int.Parse(year);
					if (x < 2016) errYear = "Год не может быть указан меньше 2016";
				}

				if (errYear != null)
				{
					ErrorItem ei = ErrorItem.create(tbYear, errYear);
					errs.Add(ei);
				}
			}
			string inn = findAtribValueById("ИНН1");
			TextBox1 tbKppUl = findTextBoxById("КПП");
			// A 10-character ИНН1 needs a KPP of exactly 9 characters.
			if (inn.Length == 10 && tbKppUl.Text.Length != 9)
			{
				ErrorItem ei = ErrorItem.create(tbKppUl, "Для ЮЛ должен быть КПП 9 знаков");
				errs.Add(ei);
			}
			List<ITagableAttrib> snilsArr = findElementsById<ITagableAttrib>(tab1, "СНИЛС");
			// Empty SNILS values are not filtered here, so two empty SNILS boxes count as a
			// duplicate.
			List<string> snilsDistinct = snilsArr.Select((s) => s.getText()).Distinct().ToList();
			if (snilsArr.Count != snilsDistinct.Count)
				addError(errs, null, "Все СНИЛС в документе должны быть уникальными");
			return errs;
		}

		/// <summary>
		/// Refuses when the panel is its container's only child; otherwise the base class decides.
		/// </summary>
		public override string isPanelCanBeDeleted(PanelMul pm)
		{
			Panel panel = pm.Parent as Panel;
			int count = panel.Children.Count;
			if (count == 1) return "Нельзя удалить последнюю панель";
			return base.isPanelCanBeDeleted(pm);
		}

		public override DirGeneric getDirection()
		{
			return new DirPfr();
		}

		public override string getRootTagName()
		{
			return "ЭДПФР";
		}

		/// <summary>
		/// Renumbering after both cloning and deleting keeps the visible numbers consecutive.
		/// </summary>
		protected override void afterPanelClone(PanelMul panelOld, PanelMul panelNew)
		{
			base.afterPanelClone(panelOld, panelNew);
			recalcFaces(panelNew.Parent as Panel);
		}

		protected override void afterDeletePanel(Panel par, PanelMul pm)
		{
			base.afterDeletePanel(par, pm);
			recalcFaces(par);
		}

		protected override void calc1()
		{
			base.calc1();
			// Overwrites the first date field of the calculated form with today's date as
			// yyyy-MM-dd.
			setCustomValuesToFormAnyWay(calculatedForm.matrDatePost[0], DateTime.Now.ToString("yyyy-MM-dd"));
		}

		/// <summary>
		/// After redrawNumbers, each ЗЛ panel's tbNumb box shows its Number plus one, so Number 0
		/// displays "1".
		/// </summary>
		private void recalcFaces(Panel par)
		{
			redrawNumbers(par);
			PanelMul[] zls = findPanelMulById("ЗЛ");
			List<PanelMul> vls = new List<PanelMul>(zls);
			vls.Sort((pa, pb) =>
			{
				return pa.Number.CompareTo(pb.Number);
			});
			vls.ForEach((pp) =>
			{
				TextBox1 tb = findTextBoxById(pp, "tbNumb");
				tb.Text = (pp.Number + 1).ToString();
			});
		}

		public override Encoding getEncoding()
		{
			return Encoding.UTF8;
		}

		/// <summary>
		/// Each start is closed by the end that follows it, and the last end closes
		/// СлужебнаяИнформация. The offset is taken from the local time zone.
		/// </summary>
		public override void endInfo(XmlTextWriter w)
		{
			start(w, "СлужебнаяИнформация");
			start(w, "АФ:GUID");
			w.WriteString(guid);
			end(w);
			start(w, "АФ:ДатаВремя");
			DateTime dt = DateTime.Now;
			TimeZone curTimeZone = TimeZone.CurrentTimeZone;
			TimeSpan currentOffset = curTimeZone.GetUtcOffset(DateTime.Now);
			// The offset is written with its sign, two-digit hours and minutes; for example an
			// offset of 3 hours gives "2024-01-15T10:00:00+03:00".
			string st = dt.ToString("yyyy-MM-ddTHH:mm:ss") + (currentOffset < TimeSpan.Zero ? "-" : "+") + currentOffset.ToString(@"hh\:mm");
			w.WriteString(st);
			end(w);
			start(w, "АФ2:ПрограммаПодготовки");
			w.WriteString(engineLib.getProgName() + " " + engineLib.VerProg);
			end(w);
			end(w);
		}

		public override string getFilename()
		{
			//ПФР_<РегНомер>_<КодТО>_СЗВ-М_<ДатаФормированияЭФ>_<ИдЭФ>.xml
			string k = abn.PfrCodeTO.Replace("-", "");
			string r = findAtribValueById("РегНомер");
			// The date part uses yyyyMMdd, and the GUID is the same one written in endInfo.
			return string.Format("ПФР_{0}_{1}_СЗВ-М_{2}_{3}.xml", r, k, DateTime.Now.ToString("yyyyMMdd"), guid);
		}

		/// <summary>
		/// Both the registration number and the territorial code are required, each with the value
		/// 1.
		/// </summary>
		protected override List<LinkSetting> getRequiredRequisites()
		{
			List<LinkSetting> res = new List<WpfFormsLib.forms.LinkSetting>();
			res.Add(new LinkSetting(getPfrRegnomText(), abn.PfrRegNom, 1));
			res.Add(new LinkSetting(getPfrKodUchastka(), abn.PfrCodeTO, 1));
			return res;
		}

		public override void afterRefSelected(string[] sarr, Button btn)
		{
			base.afterRefSelected(sarr, btn);
			// sarr[0]–sarr[2] fill surname, name and patronymic, sarr[4] fills INN and sarr[5]
			// fills SNILS, all in the panel that contains the pressed button.
			PanelMul zl = CommonHelper.getFirstParentByType(btn, typeof(PanelMul)) as PanelMul;
			processAll<TextBox1>(zl, (i) =>
			{
				if (i.Id == "СНИЛС") i.Text = sarr[5];
				if (i.Id == "Фамилия") i.Text = sarr[0];
				if (i.Id == "Имя") i.Text = sarr[1];
				if (i.Id == "Отчество") i.Text = sarr[2];
				if (i.Id == "ИНН") i.Text = sarr[4];
			});
		}

		public override void clearMultyFields(Button b, PanelNabivalka nabi, TextBox1 t)
		{
			base.clearMultyFields(b, nabi, t);
			// Only a field with Id "zl" clears every text box of its enclosing panel.
			if (t != null && t.Id == "zl")
			{
				PanelMul parent = PanelMul.getFirstParentPanelMul(b);
				parent.clearTextBoxes();
			}
		}

		protected override void beforeUploadActions()
		{
			base.beforeUploadActions();
			string kpp = findAtribValueById("КПП");
			PanelMul pm27 = findFirstPanelMulById("p27");
			// Pass is set on panel p27 when KPP is blank and cleared when KPP has text.
			pm27.Pass = string.IsNullOrWhiteSpace(kpp);
		}
	}
}
