using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.forms;

namespace QuaroNia {
	public class NoSrchis401 : generic_nbo {
		protected override void setAbonentInfo() {
			base.setAbonentInfo();//Заполнение общих для всех 1 страниц реквизитов
			//Специфичных для NOSRCHIS немного
			//Сделал дополнительные пассивные поля, так как получатель не предназначен для редактирования
			FormProcGeneric.PODPISANT podpisant = getPodpisantData();
			setCustomValueFree(pageFirst, "ФамилияОтпр", podpisant.f);
			setCustomValueFree(pageFirst, "ИмяОтпр", podpisant.i);
			setCustomValueFree(pageFirst, "ОтчествоОтпр", podpisant.o);
			setCustomValueFree(pageFirst, "ДолжОтв", podpisant.dolgnost);
			setCustomValueFree(pageFirst, "no", abn.Taxcode2NameAnyway);
			setCustomValueFree(pageFirst, "КодНО", abn.Taxcode2Anyway);
		}

		protected override void setFioPodpisanta() {
			base.setFioPodpisanta();

			PanelMul pSvPred = findFirstPanelMulById(pageFirst, "СвПред");
			PanelMul pHidden;
			// Exactly one representative sub-panel is passed over and hidden: the name panel when
			// the representative is an organisation and isUP is set, otherwise the
			// organisation-name panel.
			if (abn.PredstIsUl && abn.isUP) {
				pHidden = pSvPred.findPanelByTagName("ФИО");
				// The organisation's name is the text of НаимОргПред, not the НаимОрг generic_nbo fills.
				pSvPred.setValueToTextBoxById("НаимОргПодпис", abn.PredstNaimOrg);
			} else {
				pHidden = pSvPred.findPanelByTagName("НаимОргПред");
			}

			pHidden.Pass = true;
			pHidden.Visibility = Visibility.Collapsed;
		}

		protected override string getFilePrefix() { return "NO_SRCHIS"; }

		protected override string getVersForm() { return "4.01"; }


		public override void writeRootAttribs(XmlTextWriter w) {
			base.writeRootAttribs(w);
			writeRootAttribsSrChis(w);
		}

		protected virtual void writeRootAttribsSrChis(XmlTextWriter w) {
			
			attr(w, "ТипИнф", "СВЕДСРСПИСЧИСЛ");
			attr(w, "КолДок", "1");
			// The schema reference and xsi namespace are written only for an exported file, not
			// for database saves or printing.
			if (!IsDatabaseSaveLoad && !IsPrint) {
				attr(w, "xsi:noNamespaceSchemaLocation", "NO_SRCHIS_1_082_00_04_01_01.xsd");
				attr(w, "xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
			}
		}

		public override void beginInfo(XmlTextWriter w) {

			//Блок с реквизитами отправителя
			PanelMul pSend = findFirstPanelMulById("ИдОтпр");
			pSend.procTags(w, this, sb);
			
			start(w, "Документ");
				// A new GUID is made on every write, so two exports of the same filing carry
				// different document ids.
				attr(w, "ИдДок", Guid.NewGuid().ToString());

				writeSvNp(w);

				//Описание сведений о реорганизуемой организации (далее - РЕОРГАНИЗУЕМОЙ ОРГАНИЗАЦИИ),
				//или ликвидируемой организации (далее – ЛИКВИДИРУЕМОЙ ОРГАНИЗАЦИИ)
				start(w, "ОписПерСвед",
						"КНД", Knd
					);
				
				writeAttrFoundedById(w, "ДатаДок1");
				
				end(w);

				//Содержание сведений о реорганизуемой организации (далее - РЕОРГАНИЗУЕМОЙ ОРГАНИЗАЦИИ),
				//или ликвидируемой организации (далее – ЛИКВИДИРУЕМОЙ ОРГАНИЗАЦИИ)
				writePanelByTagName(pageFirst, "СодПерСвед", w);

		}

		protected override void beforeElementEnding(XmlTextWriter w, ITagablePanel pm) {
			// Signer data is written just before the taxpayer element closes, and only for the
			// legal-entity and sole-trader elements. Every other element goes to the base
			// handling.
			if (pm.TagName == "НПЮЛ" || pm.TagName == "НПИП") {

				PanelMul pPodpisant = findFirstPanelMulById("Подписант");
				PanelMul pSvPred = pPodpisant.findPanelById("СвПред");//Сведения о представителе на основании доверенности
				if (abn.isUl()) {
					if (abn.isUP) { //Доверительный управляющий всегда через ФИО
						//Сведения о представителе на основании доверенности
						//При отсутствии данного элемента проставляем ФИО из карточки в элемент:
						//СвРукОрг Руководящий орган
						writeSvPred(w, pSvPred);
					} else {//не УО всегда физик
						// A legal entity without isUP writes the name from the representative
						// block as its governing body, wrapped in "СвРукОрг".
						PanelMul pSvRukOrg = pSvPred.findPanelById("ФИО");
						start(w, "СвРукОрг");
						processTags(w, pSvRukOrg.Child);
						end(w);
					}
				} else { //Реорганизованная организация - ЭТО ВСЕГДА ФИЗИК
					// A sole trader writes the representative block only when isUP is set;
					// otherwise nothing is added.
					if (abn.isUP) {
						writeSvPred(w, pSvPred);
					}
				}
			}
			else base.beforeElementEnding(w, pm);
		}

		private void writeSvPred(XmlTextWriter w, PanelMul pSvPred) {
			PanelMul pFio = pSvPred.findPanelByTagName("ФИО");//Сведения о представителе на основании доверенности
			// The panel's tag name is swapped only for this write and restored afterwards, so the
			// same panel still maps to "ФИО" when loading and on later writes.
			string oldTagName = pFio.TagName;
			pFio.TagName = "ФИОПред";
			pSvPred.procTags(w, this, sbResLog, ""); //Сведения о представителе на основании доверенности
			pFio.TagName = oldTagName;
		}

		public override void endInfo(XmlTextWriter w)
		{
			
			// This closes only the root "Файл" element. "Документ" is not closed here, so it is
			// closed elsewhere.
			end(w);//Файл
		}

		protected override string getInnFlAtribName()
		{
            return "ИННИП";
		}

		protected override void loadReferences() {
			base.loadReferences();

			//В отличие от остальных  СРСЧ тут уже может быть дольжность, если ее ввели ошибочно, иначе - нельзя, потому что ФИО вводить не надо
			if (!abn.isUl()) {
				// A non-legal-entity signer's position must be typed by hand, so autocomplete is
				// turned off. The null check covers a form without this field.
				TextBox1 tb = findTextBoxByIdFree(pageFirst, "ДолжОтв");
				if (tb != null) {
					tb.AC = false;
					tb.CanAC = false;
				}
			}

			//Ошибка в схеме у них
			PanelMul pSvPred = findFirstPanelMulById("СвПред");//Сведения о представителе на основании доверенности
			PanelMul pNaimOrgPred = pSvPred.findPanelByTagName("НаимОргПред");
			// The representative organisation name, the representative block and the document name
			// are required only for a legal entity filed through a managing body (isUl and isUP);
			// otherwise all three are optional.
			bool required = pNaimOrgPred.Required = abn.isUl() && abn.isUP;
			pSvPred.Required = required;
			TextBox1 pNaimDokPred = findTextBoxById("НаимДок");
			pNaimDokPred.Required = required;

		}

		public override void setActualPeriod() {
			//По ЕГРЮЛ это не надо
		}


		protected override string TAG_NPFL { get { return "НПИП";} }

		protected override void loadPodpisant(XmlNode docNode) {
			//нет, тут нет ФИО представителя
		}

		protected override void checkPodpisant(List<ErrorItem> a) {
			//нет, тут нет ФИО представителя
		}

		public override void init(XmlDocument doc) {
			base.init(doc);
		}

		protected override bool isNeedsMainTag() { return false; }

		protected virtual void xmlLoadFromDocSrChis(XmlDocument doc) {
			// This assumes the loaded file has "Документ/СвНП"; if it is missing, np is null and
			// the next line throws.
			XmlNode np = doc.DocumentElement.SelectSingleNode("Документ/СвНП");
			XmlNode npul = np.SelectSingleNode("НПЮЛ");
			if (npul != null) {
				xmlLoadSvPred(npul);
			} else {
				XmlNode npFl = np.SelectSingleNode("НПИП");
				if (npFl != null) {
					xmlLoadSvPred(npFl);
				}
			}

			XmlNode dok = doc.DocumentElement.SelectSingleNode("Документ");
			//Описание сведений о реорганизуемой организации (далее - РЕОРГАНИЗУЕМОЙ ОРГАНИЗАЦИИ)
			XmlNode opersved = dok.SelectSingleNode("ОписПерСвед");
			xmlSetVal(pageFirst, opersved, "ДатаДок", "ДатаДок1", true);// Дата составления

			//Содержание сведений о реорганизуемой организации (далее - РЕОРГАНИЗУЕМОЙ ОРГАНИЗАЦИИ)
			XmlNode sodpersved = dok.SelectSingleNode("СодПерСвед");
			setValuesToPanelWithStatesByTag(pageFirst, "СодПерСвед", sodpersved);
			//Реквизиты отправителя
			XmlNode idotpr = doc.DocumentElement.SelectSingleNode("ИдОтпр");
			setValuesToPanelWithStatesByTag(pageFirst, "ИдОтпр", idotpr);
			if (idotpr != null) {
				XmlNode f = idotpr.SelectSingleNode("ФИООтв");
				setValuesToPanelWithStatesByTag(pageFirst, "ФИООтв", f);
			}

			if (!IsDatabaseSaveLoad) {
				// On a file load the headcount date is cleared so the user must enter it again; a
				// database reload keeps the stored value.
				ITagableAttrib sr =	findAtribById(pageFirst, "ДатаСредСпЧисл");
				//Дата средней списочной численности при загрузке не переносится и остается пустой
				(sr as DatePicker).SelectedDate = null;
			}
		}

		public override void correctBeforeCloneIfNeeded(XmlDocument doc) {
			base.correctBeforeCloneIfNeeded(doc);

			// The headcount date attribute is blanked before cloning, so a copied filing never
			// inherits the old date.
			XmlNode da = doc.SelectSingleNode("Файл/Документ/СодПерСвед/@ДатаСредСпЧисл");
			if (da != null) (da as XmlAttribute).Value = "";
		}

		public override void xmlLoadFromDoc(XmlDocument doc) {
			//схема грузить не может, так как не загружается из-за xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" 
			XmlAttribute schemaLocation = doc.DocumentElement.Attributes["xsi:noNamespaceSchemaLocation"];
			// The schema-location attribute is stripped before the base load, because the file
			// cannot be loaded while it carries the xsi namespace declaration.
			if (schemaLocation != null) doc.DocumentElement.Attributes.Remove(schemaLocation);
    
			base.xmlLoadFromDoc(doc);
			xmlLoadFromDocSrChis(doc);
		}

		private void xmlLoadSvPred(XmlNode np) {
			XmlNode svPred = np.SelectSingleNode("СвПред");
			if (svPred != null) {
				PanelMul pSvPred = findFirstPanelMulByTagname(tab1, "СвПред");
				setValuesToPanelWithStates(pSvPred, svPred);
				XmlNode fio = svPred.SelectSingleNode("ФИО");
				if (fio != null) {
					PanelMul pFio = pSvPred.findPanelByTagName("ФИО");
					setValuesToPanelWithStates(pFio, fio);
					// The panel is filled again after the name panel, so the representative values
					// end up set after the nested name has been loaded.
					setValuesToPanelWithStates(pSvPred, svPred);
				}
				XmlNode naimOrg = svPred.SelectSingleNode("НаимОргПред");
				if (naimOrg != null) {
					pSvPred.setValueToTextBoxById("НаимОргПодпис", naimOrg.InnerText);
				}
			}
		}

		protected virtual void checkDay(List<ErrorItem> a) {
			DatePicker1 da = findDatePickerById("ДатаСредСпЧисл");
			// An empty date passes this check; only a set date whose day is not 1 gives a warning.
			// For example, 15 March gives a warning and 1 March does not.
			if (da.SelectedDate.HasValue && da.SelectedDate.Value.Day != 1) {
				addErrorWarn(a, da,
					"День в дате должен быть 01 (первое число месяца), иначе налоговым органом будет отказано в приеме");
			}
		}

		public override List<ErrorItem> check() {
			List<ErrorItem> a = base.check();
			
			checkDay(a);
			
			return a;
		}
		protected override string getOtchestvo() { return ""; }
	}
}
