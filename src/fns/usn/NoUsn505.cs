/*
 * Drives a tax-return form with main node УСН: it writes the form to XML, loads it back, keeps
 * paired sections and paired fields mutually exclusive, and adds form-level checks. Many fields
 * come in "alt" pairs, where a tag ending in 1 holds the decrease or loss variant of the tag
 * without the 1. On export the variant goes out under the shorter name with a leading minus, and
 * on load a leading minus routes a value back into the 1 field. loadReferences must run before
 * writing, checking or exclusion handling, because these use the panels it stores.
 * IsDatabaseSaveLoad turns off the renaming and the extra elements written around РасчНал2 and
 * Расход.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;
using System.Windows;
using CommonWpfLib.utils;
using System.Xml;

namespace WpfFormsRes.forms.fns.usn
{
	public class NoUsn505 : generic_nbo_reorg {
		/// <summary>
		/// razdel12, razdel11 and page5 are the main panels of tabs 2, 1 and 5, set in
		/// loadReferences.
		/// </summary>
		PanelMul razdel12;
		PanelMul razdel11;
		PanelMul page5;
		/// <summary>
		/// Tag names of the two alternative section sets. OnPanelExcluding includes one set
		/// whenever the other is excluded.
		/// </summary>
		List<string> listRazd1 = new List<string> { "СумНалПУ_НП", "РасчНал1" };
		List<string> listRazd2 = new List<string> { "СумНалПУ_СмНП", "РасчНал2" };

		/// <summary>
		/// Paired field ids on tab 5: listAlter[i] and listAlter1[i] form one pair. The two lists
		/// must keep the same length and order, because getAlterList walks them by shared index.
		/// </summary>
		List<string> listAlter = new List<string> { "t240", "t241","t242","t243" };
		List<string> listAlter1 = new List<string> { "t250", "t251", "t252", "t253" };
		/// <summary>
		/// The two tab-5 panels NалБазаУбыт and НалБазаУбыт1; including one excludes the other.
		/// </summary>
		PanelMul panAlter1;
		PanelMul panAlter2;

		protected override string getVersForm() {
			return "5.05";
		}

		protected override string getFilePrefix() {
			return "NO_USN";
		}

		protected override string getMainNodeName() {
			return "УСН";
		}

		/// <summary>
		/// НалПУ2 and alt fields are written with a leading minus added when missing, so 1500
		/// becomes -1500 and -1500 stays as is. Empty text falls back to the base formatting.
		/// </summary>
		protected override string processAtrValue(TextBox1 tb) {
			if(tb.Id=="НалПУ2" || tb.Descr=="alt") {
				string res = tb.getText();
				if(string.IsNullOrWhiteSpace(res))
					return base.processAtrValue(tb);
				if(!res.StartsWith("-"))
					res = "-" + res;
				return res;
			}else if(tb.Descr=="alt"){
				return base.processAtrValue(tb);
			}

			return base.processAtrValue(tb);
		}

		protected override void beforeUploadActions() {
			base.beforeUploadActions();

			setPassToAlterable();
		}

		class MyPair {
			public ITagableAttrib elemAlter { get; set; }
			public ITagableAttrib elemMain { get; set; }
		}

		/// <summary>
		/// For every alt attribute whose tag ends in 1, finds the field named without the 1 in the
		/// nearest PanelMul ancestor and sets Pass on one side of the pair. If the main field is
		/// blank, main gets Pass true; otherwise alt does. Example: main empty and alt 300 gives
		/// main true, alt false.
		/// </summary>
		private void setPassToAlterable() {
			List<MyPair> list = new List<MyPair>();

			processAll<ITagableAttrib>(a => {
				if(a.Descr=="alt" && a.TagName.EndsWith("1"))
					list.Add(new MyPair { elemAlter=a });
			} );

			for(int i = 0; i<list.Count; i++) {
				MyPair pair = list[i];
				string numberAtr = pair.elemAlter.TagName;
				// Drops the final character, so НалПУУменПер1 gives НалПУУменПер.
				string atrName = numberAtr.Substring(0, numberAtr.Length-1);

				PanelMul pan = CommonHelper.getFirstParentByType(pair.elemAlter as FrameworkElement, typeof(PanelMul)) as PanelMul;

				TextBox1 tb = pan.findTextBoxByTagName(atrName);

				pair.elemMain = tb;

				// Both flags are cleared first. During a database save or load they stay false.
				pair.elemAlter.Pass = false;

				if(pair.elemMain != null) {
					pair.elemMain.Pass = false;
					if(!IsDatabaseSaveLoad) {
						string mainText = pair.elemMain.getText();

						if(string.IsNullOrWhiteSpace(mainText)) {
							pair.elemMain.Pass = true;
						} else {
							pair.elemAlter.Pass = true;
						}
					}
				}
			}

		}

		/// <summary>
		/// When РасчНал2 is about to open, writes НалПУУменПер from section 1.2, using НалПУ2 when
		/// it is filled and НалПУ1 otherwise. It then writes the НалПУМин panel.
		/// </summary>
		protected override void beforeOpenTagWriting(XmlTextWriter w, ITagablePanel pan1) {
			base.beforeOpenTagWriting(w, pan1);

			if(pan1.TagName=="РасчНал2" && !IsDatabaseSaveLoad) {
				PanelMul pan = razdel12;
				TextBox1 tb1 = pan.findTextBoxById("НалПУ1");
				TextBox1 tb2 = pan.findTextBoxById("НалПУ2");
				if(!tb1.IsEmpty || !tb2.IsEmpty) {
					start(w, "НалПУУменПер");
					if(tb2.IsEmpty) {
						writeTagableAttrib(w, tb1);
					} else {
						writeTagableAttrib(w, tb2);
					}
					end(w);
				}

				PanelMul pmin = pan.findPanelByTagName("НалПУМин");
				// НалПУМин is marked required only when it has text. Its Pass flag is cleared for
				// the processTags call and restored afterwards.
				pmin.Required = !pmin.IsEmptyText;

				bool passLast = pmin.Pass;
				pmin.Pass = false;
				processTags(w, pmin);
				pmin.Pass = passLast;
			}
		}

		protected override void loadReferences() {
			base.loadReferences();

			// Tab indices are fixed: tabs 1 and 2 hold the two alternative sections, and tab 5
			// holds the РасчНал2 panels, including both loss panels.
			page5 = getMainElementOfTabItemByIndexAsPanelMul(5);
			panAlter1 = page5.findPanelByTagName("НалБазаУбыт");
			panAlter2 = page5.findPanelByTagName("НалБазаУбыт1");

			razdel12 = getMainElementOfTabItemByIndexAsPanelMul(2);
			razdel11 = getMainElementOfTabItemByIndexAsPanelMul(1);
		}

		/// <summary>
		/// After the base load, matches the sections under Документ/УСН by node name to fixed tabs
		/// and splits alt values by sign. Each section found is marked included and passed to
		/// OnPanelExcluding, so its alternative set is excluded.
		/// </summary>
		public override void xmlLoadFromDoc(XmlDocument doc) {
			base.xmlLoadFromDoc(doc);

			XmlNode node = doc.DocumentElement.SelectSingleNode("Документ/УСН");
			if(node==null)
				return;

			XmlNode nodeRazdel11 = node.SelectSingleNode("СумНалПУ_НП");
			if(nodeRazdel11!=null) {
				PanelMul pRazdel11 = getMainElementOfTabItemByIndexAsPanelMul(1);
				loadAlter(pRazdel11, nodeRazdel11);

				PanelMul pRazdel15 = getMainElementOfTabItemByIndexAsPanelMul(3);
				XmlNode nRazdel15 = nodeRazdel11.SelectSingleNode("РасчНал1");
				if(nRazdel15!=null) {
					loadParAndChilds(pRazdel15, nRazdel15);

					XmlNode nRasT = nRazdel15.SelectSingleNode("РасчТоргСбор");
					PanelMul pRasT = getMainElementOfTabItemByIndexAsPanelMul(4);
					// loadParAndChilds ignores a null node, so a missing РасчТоргСбор leaves tab 4
					// unfilled, and the tab is then excluded when empty.
					loadParAndChilds(pRasT, nRasT);

					

					pRazdel11.Excluded = false;
					pRasT.Excluded = pRasT.IsEmptyText;
					OnPanelExcluding(pRazdel11);
				}
			}

			XmlNode nodeRazdel12 = node.SelectSingleNode("СумНалПУ_СмНП");
			if(nodeRazdel12!=null) {
				PanelMul pRazdel12 = getMainElementOfTabItemByIndexAsPanelMul(2);

				restore(nodeRazdel12, pRazdel12, "НалПУ1");
				restore(nodeRazdel12, pRazdel12, "НалПУ2");
				restore(nodeRazdel12, pRazdel12, "НалПУМин");

				XmlNode n212 = nodeRazdel12.SelectSingleNode("НалПУУменПер");
				if(n212!=null) {
					TextBox1 t1 = pRazdel12.findTextBoxById("НалПУ1");
					TextBox1 t2 = pRazdel12.findTextBoxById("НалПУ2");

					TextBox1 tfound;

					// A leading minus selects НалПУ2 and is stripped. For example, -700 loads 700
					// into НалПУ2, while 700 loads into НалПУ1; this reverses the minus added in
					// processAtrValue.
					string val = n212.InnerText.TrimStart('-');
					if(n212.InnerText.StartsWith("-")) {
						tfound = t2;
					} else
						tfound = t1;

					setACattrPureWithText(tfound, n212, "_AC_", val);
				}

				loadAlter(pRazdel12, nodeRazdel12);

				PanelMul pRazdel212 = getMainElementOfTabItemByIndexAsPanelMul(5);
				XmlNode n212_ = nodeRazdel12.SelectSingleNode("РасчНал2");

				loadParAndChilds(pRazdel212, n212_);

				pRazdel12.Excluded = false;
				OnPanelExcluding(pRazdel12);
			}

			XmlNode nodeRazdel2 = node.SelectSingleNode("ОтчетИсп");
			if(nodeRazdel2!=null) {
				PanelMul pRazdel2 = getMainElementOfTabItemByIndexAsPanelMul(6);
				pRazdel2.Excluded = false;
				setValuesToPanelWithStates(pRazdel2, nodeRazdel2);

				PanelMul pidRaz2 = pRazdel2.findPanelByTagName("ОтчетИспКод");
				XmlNodeList nodeCodes = nodeRazdel2.SelectNodes("ОтчетИспКод");
				List<PanelMul> raz2codes = xmlClonePanelsFromNodesList(pidRaz2, nodeCodes);

				for(int i = 0; i<raz2codes.Count; i++) {
					setValuesToPanelWithStates(raz2codes[i], nodeCodes[i]);
				}
			}
		}

		/// <summary>
		/// Fills p from nBig, then fills each element child into the sub-panel with the same tag,
		/// skipping children with no such sub-panel. НалБазаУбыт and Исчисл are redirected to the
		/// panels with ids НалБазаУбыт and Исчисл1.
		/// </summary>
		private void loadParAndChilds(PanelMul p, XmlNode nBig) {

			if(nBig==null)
				return;

			setValuesToPanelWithStates(p, nBig);

			foreach (XmlNode c in nBig.ChildNodes) {
				if(c.NodeType!=XmlNodeType.Element)
					continue;

				PanelMul sub = p.findPanelByTagName(c.Name);
				if(sub==null)
					continue;

				if(c.Name=="НалБазаУбыт") {
					sub = p.findPanelById("НалБазаУбыт");
				}
				if(c.Name=="Исчисл") {
					sub = p.findPanelById("Исчисл1");
				}

				setValuesToPanelWithStates(sub, c);
			}
		}

		/// <summary>
		/// Loads every attribute of n into p1 by tag name, stripping the minus from alt names and
		/// their 1 variants. A negative value on an alt base name clears the base field and goes to
		/// the 1 field instead. Example: -500 on НалПУУменПер leaves it empty and puts 500 into
		/// НалПУУменПер1.
		/// </summary>
		private void loadAlter(PanelMul p1, XmlNode n) {
			List<string> atribsAlter = getAlterAtribsNames(p1);
			List<string> atribsAlter1 = atribsAlter.Select(aa => aa+"1").ToList();

			foreach (XmlAttribute a in n.Attributes) {
				string name = a.Name;
				string val = a.Value;
				//убираем возможный символ минус у уменьшений
				if(atribsAlter.Contains(a.Name)||atribsAlter1.Contains(a.Name))
					val = val.TrimStart('-');

				//в случае отрицательного числа загружаем его не в атрибут наличия убытка, а в атрибут отсутствия убытка
				if(atribsAlter.Contains(a.Name)) {
					if(a.Value.StartsWith("-")) {
						p1.setValueToTextBoxByTagName(name, "");
						name += "1";
					}
				}
				p1.setValueToTextBoxByTagName(name, val);
			}
		}

		/// <summary>
		/// Returns the alt tag names of p with their last character removed; the names are matched
		/// against attribute names in loadAlter.
		/// </summary>
		private List<string> getAlterAtribsNames(PanelMul p) {
			List<ITagableAttrib> list1 = p.getAtribsByCondi(a => {
				return a.Descr=="alt";
			} );

			List<string> listNames = new List<string>();
			foreach (ITagableAttrib p1 in list1) {
				//отсекаем последний символ 1, 0
				listNames.Add(p1.TagName.Substring(0, p1.TagName.Length-1));
			}
			return listNames;
		}


		/// <summary>
		/// Copies the text of child s into the text box with id s. An absent child leaves the box
		/// unchanged.
		/// </summary>
		private void restore(XmlNode n2, PanelMul pRaz2, string s) {
			XmlNode n = n2.SelectSingleNode(s);
			if(n!=null) {
				TextBox1 s1 = pRaz2.findTextBoxById(s);
				setACattrPureWithText(s1, n, "_AC_", n.InnerText);
			}
		}

		/// <summary>
		/// On export the НалБазаУбыт1 panel is written as НалБазаУбыт, so either loss panel
		/// produces the same element name.
		/// </summary>
		protected override string processTagNameOfNode(ITagablePanel pan1) {
			if(pan1.TagName=="НалБазаУбыт1" && !IsDatabaseSaveLoad)
				return "НалБазаУбыт";
			else
				return base.processTagNameOfNode(pan1);
		}

		public override void init(XmlDocument doc) {
			base.init(doc);
		}

		/// <summary>
		/// Sets Excluded to excl on sections tagged from listBad and to the opposite on those from
		/// listGood. Sections with a null tag are skipped.
		/// </summary>
		private void runExcluding(List<string> listBad, List<string> listGood, bool excl) {
			processRazdels(p => {
				if(p.TagName!=null) {
					if(listBad.Contains(p.TagName)) {
						p.Excluded=excl;
					}
					if(listGood.Contains(p.TagName)) {
						p.Excluded=!excl;
					}
				}
			} );
		}

		/// <summary>
		/// Keeps the alternatives in step. For example, excluding СумНалПУ_НП calls
		/// runExcluding(listRazd2, listRazd1, false). This includes СумНалПУ_СмНП and РасчНал2 and
		/// excludes СумНалПУ_НП and РасчНал1.
		/// </summary>
		public override void OnPanelExcluding(PanelMul p) {
			base.OnPanelExcluding(p);

			if(listRazd1.Contains(p.TagName)) {
				runExcluding(listRazd2, listRazd1, !p.Excluded);

				if(p.Excluded) {
					// Excluding the first set also excludes the first РасчТоргСбор section, so at
					// least one such section must exist.
					PanelMul pan = findRazdelsByTagNameStart("РасчТоргСбор")[0];
					pan.Excluded = true;
				}
			}

			if(listRazd2.Contains(p.TagName)) {
				runExcluding(listRazd1, listRazd2, !p.Excluded);
			}

			// The two tab-5 loss panels toggle each other in the same way.
			if(p==panAlter1) {
				panAlter2.Excluded=!p.Excluded;
			}
			if(p==panAlter2) {
				panAlter1.Excluded=!p.Excluded;
			}
		}

		protected override void afterPanelWriting(XmlTextWriter w, PanelMul pan1) {
			base.afterPanelWriting(w, pan1);
		}

		/// <summary>
		/// Builds the НалБазаУбыт attributes pair by pair, skipping pairs where both fields are
		/// empty. A filled partner field wins and is written under its own tag name with a leading
		/// minus; otherwise the base field is written as is. Example: a blank first field with 100
		/// in its partner gives the partner's tag and -100.
		/// </summary>
		private List<string[]> getAlterList() {
			List<string[]> list2 = new List<string[]>();
			for(int i = 0; i<listAlter.Count; i++) {
				TextBox1 t1 = page5.findTextBoxById(listAlter[i]);
				TextBox1 t2 = page5.findTextBoxById(listAlter1[i]);

				if(t1.IsEmpty && t2.IsEmpty) {
					continue;
				}
				if(t2.IsEmpty) {
					list2.Add(new string[] { t1.TagName, t1.getText() });
				} else {
					string val = t2.getText();
					if(!val.StartsWith("-"))
						val = "-"+val;
					list2.Add(new string[] { t2.TagName, val });
				}
			}
			return list2;
		}

		protected override void afterElementEnding(XmlTextWriter w, ITagablePanel p) {
			base.afterElementEnding(w, p);

			// After the Расход element ends, writes all pairs as one НалБазаУбыт element. Nothing
			// is written when every pair is empty.
			if(p.TagName=="Расход" && !IsDatabaseSaveLoad) {
				List<string[]> list = getAlterList();
				if(list.Count>0) {
					start(w, "НалБазаУбыт");
					foreach (string[] str in list) {
						w.WriteAttributeString(str[0], str[1]);
					}
					end(w);
				}
			}
		}

		/// <summary>
		/// Alt fields are exported under their name without the last character, so both fields of a
		/// pair share one attribute name.
		/// </summary>
		protected override string processTagName(ITagableAttrib a) {
			if(a.Descr=="alt" && !IsDatabaseSaveLoad) {
				return a.TagName.Substring(0, a.TagName.Length-1);
			} else
				return base.processTagName(a);
		}

		protected override string getRefContentPoMestu() {
			string s = getRefStringFromFreeStrings(@"120 - по месту жительства индивидуального предпринимателя
210 - по месту нахождения российской организации
215 - по месту нахождения правопреемника, не являющимся крупнейшим налогоплательщиком");
			return s;
		}

		protected override string getRefContentPeriods() {
			string s1 =
@"34 - календарный год
50 - последний налоговый период при реорганизации (ликвидации) организации (при прекращении деятельности в качестве индивидуального предпринимателя)
95 - последний налоговый период при переходе на иной режим налогообложения
96 - последний налоговый период при прекращении предпринимательской деятельности, в отношении которой налогоплательщиком применялась упрощенная система налогообложения";
			return getRefStringFromFreeStrings(s1);
		}

		/// <summary>
		/// Appends this form's checks to the base list in a fixed order; each one skips excluded
		/// sections.
		/// </summary>
		public override List<ErrorItem> check() {
			List<ErrorItem> list = base.check();

			checkRazdel11(list);
			checkRazdel12(list);
			check212(list);
			check22(list);

			return list;
		}

		private void check212(List<ErrorItem> list) {
			// Sections with ids starting id211 and id212 must exist. Rows 0 to 3 are compared only
			// when both sections are included.
			PanelMul p211 = findRazdelByIdStart("id211")[0];
			PanelMul p212 = findRazdelByIdStart("id212")[0];
			if(!p211.Excluded && !p212.Excluded) {
				for(int i = 0; i<4; i++) {
					checkString160(list, i, p211, p212);
				}
			}
		}

		private void checkString160(List<ErrorItem> list, int i, PanelMul p211, PanelMul p212) {
			string v13 = p211.findTextBoxValueByIdTrimmedOrZero("211_13"+i);
			string v14 = p211.findTextBoxValueByIdTrimmedOrZero("211_14"+i);
			string v17 = p212.findTextBoxValueByIdTrimmedOrZero("212_13"+i);
			string v18 = p212.findTextBoxValueByIdTrimmedOrZero("212_14"+i);
			string id = "212_15"+i;
			string v26 = p212.findTextBoxValueByIdTrimmedOrZero(id);

			double d13 = getDouble(v13, true);
			double d14 = getDouble(v14, true);
			double d17 = getDouble(v17, true);
			double d18 = getDouble(v18, true);
			double d26 = getDouble(v26, true);

			double d134x = d13-d14;
			double d174x = d17-d18;

			string s1 = getStringFromDouble(d134x);
			string s2 = getStringFromDouble(d174x);
			string s3 = getStringFromDouble(d26);

			if(d174x<d26) {

				if(d174x>d134x) {
					addError(list, p212, ErrorItem.LVL_WARN, "разница строк "+"13"+i+" и "+"14"+i +" ("+s2+") должна быть меньше или равна разнице строк "+"13"+i+" и "+"14"+i +" ("+s1+") раздела 2.1.1");
				}
			}else{
				if(d26>d134x){
					TextBox1 tb = p212.findTextBoxById(id);
					addError(list, p212, ErrorItem.LVL_WARN, tb, "значение (" +s3 +") должно быть меньше или равно разнице строк "+"13"+i+" и "+"14"+i +" ("+s1+") раздела 2.1.1");
				}
			}
		}

		/// <summary>
		/// At least one of the two loss panels must have text. The pairs t240/t250 to t242/t252 are
		/// checked with addErrorCannotBeBoth, and t243/t253 with addErrorOnlyOneOfTwoMustBe.
		/// </summary>
		private void check22(List<ErrorItem> list) {
			PanelMul pan = findRazdelByIdStart("РасчНал2")[0];
			if(pan.Excluded)
				return;

			PanelMul pNalBazaUbyt = pan.findPanelByTagName("НалБазаУбыт");
			PanelMul pNalBazaUbyt1 = pan.findPanelByTagName("НалБазаУбыт1");
			if(pNalBazaUbyt.IsEmptyText && pNalBazaUbyt1.IsEmptyText)
				addError(list, pan, "Должны быть заполнены панели [Налоговая база...] или [Сумма полученного убытка...]");
			addErrorCannotBeBoth(list, pan, "t240", "t250");
			addErrorCannotBeBoth(list, pan, "t241", "t251");
			addErrorCannotBeBoth(list, pan, "t242", "t252");
			addErrorOnlyOneOfTwoMustBe(list, pan, "t243", "t253");
		}

		/// <summary>
		/// At most one of НалПУ1 and НалПУ2 may be filled. НалПУМин excludes both of them. At least
		/// one of the three must be filled.
		/// </summary>
		private void checkRazdel12(List<ErrorItem> list) {
			if(razdel12.Excluded)
				return;

			TextBox1 t1 = razdel12.findTextBoxById("НалПУ1");
			TextBox1 t2 = razdel12.findTextBoxById("НалПУ2");
			TextBox1 t3 = razdel12.findTextBoxById("НалПУМин");
			if(t1.IsNonEmpty && t2.IsNonEmpty)
				addError(list, t1, "и", t2, " не могут быть заполнены одновременно");
			if((t1.IsNonEmpty || t2.IsNonEmpty) && t3.IsNonEmpty)
				addError(list, t3, "не может быть заполнено одновременно с одной из строк 100 и 110");
			if(t1.IsEmpty && t2.IsEmpty && t3.IsEmpty) {
				addError(list, t1, "или", t2, t3, "должны быть заполнены");
			}

			checkMustBeOnlyOne(list, razdel12, "a113", "a114");
			checkMustBeOnlyOne(list, razdel12, "a117", "a118");
		}

		/// <summary>
		/// Of НалПУУменПер and its 1 variant, which share one attribute name on export, exactly one
		/// must be filled.
		/// </summary>
		private void checkRazdel11(List<ErrorItem> list) {
			if(razdel11.Excluded)
				return;

			TextBox1 t1 = razdel11.findTextBoxByTagName("НалПУУменПер");
			TextBox1 t2 = razdel11.findTextBoxByTagName("НалПУУменПер1");

			if(t1.IsNonEmpty && t2.IsNonEmpty)
				addError(list, t1, "и", t2, " не могут быть заполнены одновременно");
			if(t1.IsEmpty && t2.IsEmpty)
				addError(list, t1, "или", t2, "должны быть заполнены");

			checkMustBeOnlyOne(list, razdel11, "АвПУУменПг", "a109");
			checkMustBeOnlyOne(list, razdel11, "АвПУУмен9м", "a110");
		}

		protected override void calc1() {
			base.calc1();
		}
	}
}
