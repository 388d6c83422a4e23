/*
 * Runs a WPF declaration form built on generic_nbo_oktmo_kbk, with XML format "5.03" and root node
 * "ИмущНД". Section 1 holds parent blocks, each keyed by a KBK/OKTMO pair, and each pair owns one
 * section-2 tab and one section-3 tab; they are matched by the children's lbl_kbk/lblOktmo labels.
 * calc1 derives each parent's НалПУ1/НалПУ2 from sums over the pair's two child tabs, and check
 * validates all three sections. Loading clones a parent block and a pair of child tabs for each
 * СумНалПУ node. Saving merges the two tax fields into one signed НалПУ attribute, and several
 * fields are stored as "first/second" values spread over two text boxes in one grid row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib;
using WpfFormsLib.classes;
using WpfFormsLib.forms;
using System.Xml;
using WpfFormsLib.classes.nabivalka;

namespace WpfFormsRes.forms.fns.imud {
	public class NoImud503 : WpfFormsLib.forms.generic_nbo_oktmo_kbk {
		/// <summary>
		/// Identifies a parent/child link. Matching elsewhere compares both trimmed strings with
		/// ==, so two blank pairs also match each other; isFull is true only when both parts are
		/// non-blank.
		/// </summary>
		private struct KBK_OKTMO {
			public string kbk { get; set; }
			public string oktmo { get; set; }
			public bool isFull { get { return !string.IsNullOrWhiteSpace( kbk ) && !string.IsNullOrWhiteSpace( oktmo ); } }
		}

		/// <summary>
		/// Ids of text boxes whose XML value is this box's text joined with '/' to the other text
		/// box in the same grid row; processAtrValue joins them on save and
		/// processAtrValueBeforeSet splits them on load.
		/// </summary>
		protected List<string> listIdSlashed = new List<string>() {
			"2КодНалЛьг", "2ДолСт", "2КодЛгПНС", "2КодЛгУмен",
			"3КодНалЛьг", "3ДолСт", "3КодЛгПНС", "3КоэфК", "3КодЛгУмен",
		};
		/// <summary>
		/// page1, panelParent and the two section ids are filled by loadReferences; the matching,
		/// calculation and loading code below reads them, so loadReferences has to run first.
		/// </summary>
		private PanelMul page1 = null;
		private PanelMul panelParent = null;
		private string idRazdel2, idRazdel3;
		private const string TAG_RAZD_2 = "РасОбДеятРФ";
		private const string TAG_RAZD_3 = "РасОБНедИО";
		private const char SLASH = '/';
		private const string ID_TB_NAL_PU1 = "НалПУ1";
		private const string ID_TB_NAL_PU2 = "НалПУ2";
		private const string RAS_OB = "РасОб";

		#region check-import doc version

		/// <summary>
		/// Returns the number after the dot for a four-character value that contains a dot, else
		/// -1; "5.03" splits into "5" and "03" and yields 3, while a missing attribute or "5.0"
		/// yields -1.
		/// </summary>
		private int getLastDigit1( XmlAttribute a ) {
			if( a == null )
				return -1;
			bool b = ( a.Value.Length == 4 );
			if( !b )
				return -1;
			if( !a.Value.Contains( "." ) )
				return -1;
			string[] arr = a.Value.Split( '.' );
			int lastDigit;
			if( !int.TryParse( arr[1], out lastDigit ) )
				return -1;
			return lastDigit;
		}

		public override List<ImportCheckItem> checkImportingFormat( XmlDocument doc ) {
			List<ImportCheckItem> list = base.checkImportingFormat( doc );
			return checkImportingFormat503( doc, list );
		}

		/// <summary>
		/// Adds a version item when ВерсФорм is missing or malformed, or when its minor number is
		/// above 3, so "5.03" passes and "5.04" is reported.
		/// </summary>
		protected virtual List<ImportCheckItem> checkImportingFormat503( XmlDocument doc, List<ImportCheckItem> list ) {
			XmlAttribute a = doc.DocumentElement.Attributes["ВерсФорм"];
			int lastDigit = getLastDigit1( a );
			if( lastDigit == -1 || lastDigit > 3 )
				list.Add( new ImportCheckItem( "версия формата", "5.03" ) );
			return list;
		}

		#endregion
		protected override string getVersForm() { return "5.03"; }
		protected override string getFilePrefix() { return "NO_IMUD"; }
		protected override string getMainNodeName() { return "ИмущНД"; }
		protected override string isPanelCanBeCloned( PanelMul p ) { return base.isPanelCanBeCloned( p ); }
		protected override void afterRefPressed( TextBox1 cbr, Button btn, string val, string valOld, string[] sarr ) {
			base.afterRefPressed( cbr, btn, val, valOld, sarr );
		}

		/// <summary>
		/// The tag returned is always "imud", whatever the base class computes.
		/// </summary>
		protected override string getHashtagForKbk() {
			string r = base.getHashtagForKbk();
			return "imud";
		}

		/// <summary>
		/// Tab 1 is section 1, and tabs 2 and 3 are the first section-2 and section-3 tabs; their
		/// Ids become the markers that isRazdel2Or3 uses for every tab of those sections.
		/// </summary>
		protected override void loadReferences() {
			base.loadReferences();
			page1 = getMainElementOfTabItemByIndexAsPanelMul( 1 );
			PanelMul p2 = getMainElementOfTabItemByIndexAsPanelMul( 2 );
			PanelMul p3 = getMainElementOfTabItemByIndexAsPanelMul( 3 );
			idRazdel2 = p2.Id;
			idRazdel3 = p3.Id;

			// The first СумНалПУ block serves as the target for the first XML node and as the
			// template that later parent blocks are cloned from.
			panelParent = page1.findPanelByTagName( "СумНалПУ" );
		}

		/// <summary>
		/// Returns every parent block (id parentOktmoMul) in section 1, one per KBK/OKTMO pair.
		/// </summary>
		private PanelMul[] getParentPanels() {
			return findPanelMulById( page1, "parentOktmoMul" );
		}

		/// <summary>
		/// A panel with a null Id never counts as section 2 or 3.
		/// </summary>
		private bool isRazdel2Or3( PanelMul pm ) {
			if( pm.Id != null && ( pm.Id == idRazdel2 || pm.Id == idRazdel3 ) )
				return true;
			return false;
		}

		/// <summary>
		/// Puts the first section with this id back into a blank, excluded state: inputs and
		/// KBK/OKTMO labels are cleared, it is locked against exclusion and cloning, the block
		/// buttons are refreshed and the header loses its OKTMO. Throws when no section has the id.
		/// </summary>
		private void resetAndExclude( string id ) {
			var arr = base.getRazdelsById( id );
			if( arr.Length == 0 )
				throw new Exception( "Не найден раздел с id=" + id );
			arr[0].clearTextBoxes();
			arr[0].setValueToTextBoxById( "lblOktmo", "" );
			arr[0].setValueToTextBoxById( "lbl_kbk", "" );
			arr[0].Excluded = true;
			arr[0].IsExcludable = false;
			arr[0].IsClonable = false;
			PanelNabivalka panelNabivalka = engineLib.getPanelNabivalka( arr[0] );
			panelNabivalka.setEnabToButtonsByPageProps( arr[0] );
			updateHeaderWithOktmo( arr[0], "" );
		}

		/// <summary>
		/// Children keep the pair in the labels lbl_kbk/lblOktmo, while parents keep it in the
		/// inputs tbKbk/tbOktmo1, so each side has its own reader.
		/// </summary>
		private KBK_OKTMO getPairFromChild( PanelMul p ) {
			string kbk = p.findTextBoxValueTrimmed( "lbl_kbk" );
			string oktmo = p.findTextBoxValueTrimmed( "lblOktmo" );
			return new KBK_OKTMO() { kbk = kbk, oktmo = oktmo };
		}

		private KBK_OKTMO getPairFromParent( PanelMul p ) {
			string kbk = p.findTextBoxValueTrimmed( "tbKbk" );
			string oktmo = p.findTextBoxValueTrimmed( "tbOktmo1" );
			return new KBK_OKTMO() { oktmo = oktmo, kbk = kbk };
		}

		/// <summary>
		/// Removes the first parent whose pair equals the given one, then removes matching tabs one
		/// at a time until getTabItemByKbkOktmo finds none, so both the section-2 and the section-3
		/// tab go. Throws when no parent matches.
		/// </summary>
		private void deletePArentAndChilds( KBK_OKTMO pair ) {
			var arr = getParentPanels();
			PanelMul pmPar = null;
			foreach( var pm in arr ) {
				KBK_OKTMO pPair = getPairFromParent( pm );
				if( pair.kbk == pPair.kbk && pair.oktmo == pPair.oktmo ) {
					pmPar = pm;
					break;
				}
			}
			if( pmPar == null )
				throw new Exception( String.Format( "Не найдена родительская панель кбк: {0} октмо: {1}!",
				pair.kbk, pair.oktmo ) );
			Panel p = pmPar.Parent as Panel;
			p.Children.Remove( pmPar );
			while( true ) {
				bool b = false;
				TabItem ti = getTabItemByKbkOktmo( pair );
				if( ti != null ) {
					tab1.Items.Remove( ti );
					b = true;
				}
				if( !b )
					break;
			}
		}

		/// <summary>
		/// Starts at index 1 so the section-1 tab is never returned, and returns the first
		/// section-2/3 tab whose labels match the pair.
		/// </summary>
		private TabItem getTabItemByKbkOktmo( KBK_OKTMO pair ) {
			for( int i = 1; i < tab1.Items.Count; i++ ) {
				TabItem ti = tab1.Items[i] as TabItem;
				PanelMul pm = this.getMainElementOfTabItem( ti ) as PanelMul;
				if( pm != null && pm.Id != null && isRazdel2Or3( pm ) ) {
					KBK_OKTMO p = getPairFromChild( pm );
					if( pair.kbk == p.kbk && pair.oktmo == p.oktmo ) {
						return ti;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Virtual so that a derived form can reset its own set of child sections.
		/// </summary>
		protected virtual void resetAndExludeRazdel2And3() {
			resetAndExclude( idRazdel2 );
			resetAndExclude( idRazdel3 );
		}

		/// <summary>
		/// For a section-2/3 tab there are three outcomes. With several parents but only one tab of
		/// each section, deletion is refused. With a single parent, the user may instead reset both
		/// children and clear the parent. Otherwise, after confirmation, the parent and both
		/// children of this tab's pair are removed. Every other tab goes to the base class.
		/// </summary>
		protected override bool deleteRazdel( PanelMul pm, TabItem ti ) {
			if( isRazdel2Or3( pm ) ) {
				List<PanelMul> res2 = findRazdelsByTagNameStart( TAG_RAZD_2 );
				List<PanelMul> res3 = findRazdelsByTagNameStart( TAG_RAZD_3 );
				PanelMul[] arr = getParentPanels();
				if( arr.Length > 1 && res2.Count == 1 && res3.Count == 1 ) {
					engineLib.tell( "Нельзя удалить последние две множественные вкладки, если в разделе 1 есть блок, в котором не выбраны КБК/ОКТМО!" );
					return false;
				}
				if( arr.Length == 1 ) {
					bool b2 = engineLib.ask( "Нельзя удалить последние две множественные вкладки. Привести их в исходное отключенное состояние?" );
					if( !b2 )
						return false;
					resetAndExludeRazdel2And3();
					arr[0].clearTextBoxes();
					return true;
				} else {
					bool ask = engineLib.ask( "Удаление этого раздела удалит также парный и родительский. Хотите продолжить?" );
					if( ask ) {
						KBK_OKTMO p = getPairFromChild( pm );
						deletePArentAndChilds( p );
						return true;
					} else {
						return false;
					}
				}
			} else
				return base.deleteRazdel( pm, ti );
		}

		/// <summary>
		/// Builds the saved value "first/second"; for example "2012000" with "123" beside it gives
		/// "2012000/123", and an empty neighbour gives just "2012000".
		/// </summary>
		protected string getSecondSlashValue( TextBox1 t ) {
			#region whatever
			string suff = "";
			var tSecond = getSecondTextBox1( t );
			if( !tSecond.IsEmpty )
				suff = "/" + tSecond.getText();
			return t.getText() + suff;
			#endregion
		}

		/// <summary>
		/// Walks up to the enclosing Border and reads its grid row. It then scans that row's
		/// borders in the parent Grid and returns the first TextBox1 that is the first child of a
		/// border's panel and is not t. Returns null when there is none and throws when the row is
		/// missing from the map.
		/// </summary>
		private TextBox1 getSecondTextBox1( TextBox1 t ) {
			#region whatever
			var par = CommonWpfLib.utils.CommonHelper.getParentalsChain( t, true );
			var bp = CommonWpfLib.utils.CommonHelper.getFirstParentByType( t, typeof( Border ), par );
			Border b = bp as Border;
			int nRow = Grid.GetRow( b );
			Grid g = CommonWpfLib.utils.CommonHelper.getFirstParentByType( b, typeof( Grid ) ) as Grid;
			var m = CommonWpfLib.utils.CommonHelper.getMapOfRows( g );
			if( !m.ContainsKey( nRow ) )
				throw new Exception( "Не найден ряд " + nRow );
			var row = m[nRow];
			foreach( Border bb in row ) {
				Panel p = bb.Child as Panel;
				if( p.Children.Count > 0 && p.Children[0] is TextBox1 ) {
					TextBox1 t2 = p.Children[0] as TextBox1;
					if( t2 != t ) {
						return t2;
					}
				}
			}
			return null;
			#endregion
		}

		/// <summary>
		/// Blank text is turned into "0" so that empty fields count as zero in the sums.
		/// </summary>
		private double getDoubleFromString( string s ) {
			#region whatever
			if( string.IsNullOrWhiteSpace( s ) )
				s = "0";
			return CommonLib.util.CommonUtils.getDouble( s, false );
			#endregion
		}

		/// <summary>
		/// Adds СумНалИсчисл − (СумАвИсчисл + СумЛгУмен) from the НалПер panel of every РасОб
		/// block; for example 1000 − (250 + 100) gives 650 for one block.
		/// </summary>
		private double getSumRazdel3( PanelMul pRaz3 ) {
			#region whatever
			List<PanelMul> res = pRaz3.findPanelsByTagName( RAS_OB );
			double sum = 0;
			foreach( var pm in res ) {
				var b1 = pm.findPanelByTagName( "НалПер" );
				string s1 = b1.findTextBoxValueByTagNameTrimmed( "СумНалИсчисл" );
				string s2 = b1.findTextBoxValueByTagNameTrimmed( "СумАвИсчисл" );
				string s3 = b1.findTextBoxValueByTagNameTrimmed( "СумЛгУмен" );
				double d1 = getDoubleFromString( s1 );
				double d2 = getDoubleFromString( s2 );
				double d3 = getDoubleFromString( s3 );
				double ss = d1 - ( d2 + d3 );
				sum += ss;
			} // for i
			return sum;
			#endregion
		}

		/// <summary>
		/// Blocks with a blank 001 code are skipped. With isKod4 false, each block whose code is
		/// not 4 adds 220 − (230 + 250); with 500, 100 and 50 that is 350. With isKod4 true, each
		/// code-4 block adds min(220 − 250, 260); with 500, 100 and 300 that is min(400, 300) =
		/// 300.
		/// </summary>
		private double getSumRasOb( PanelMul pRazdel2, bool isKod4 ) {
			#region whatever
			List<PanelMul> res = pRazdel2.findPanelsByTagName( RAS_OB );
			double sum = 0;
			for( int i = 0; i < res.Count; i++ ) {
				PanelMul pm = res[i];
				string s1 = pm.findTextBoxValueTrimmed( "001" );
				if( string.IsNullOrWhiteSpace( s1 ) )
					continue;
				if( !isKod4 && s1 == "4" )
					continue;
				if( isKod4 && s1 != "4" )
					continue;
				string s220 = pm.findTextBoxValueByIdTrimmedOrZero( "220" );
				string s230 = pm.findTextBoxValueByIdTrimmedOrZero( "230" );
				string s250 = pm.findTextBoxValueByIdTrimmedOrZero( "250" );
				string s260 = pm.findTextBoxValueByIdTrimmedOrZero( "260" );
				double d220 = FormProcGeneric.getDoubleOrZero( s220 );
				double d230 = FormProcGeneric.getDoubleOrZero( s230 );
				double d250 = FormProcGeneric.getDoubleOrZero( s250 );
				double d260 = FormProcGeneric.getDoubleOrZero( s260 );
				double d1 = d220 - ( d230 + d250 );
				double d2 = d220 - ( d250 );
				double min1 = Math.Min( d2, d260 );
				if( isKod4 ) {
					sum += min1;
				} else {
					sum += d1;
				}
			} // for i
			return sum;
			#endregion
		}

		/// <summary>
		/// The result is the sum over non-code-4 blocks minus the sum of the code-4 minimums; with
		/// the figures above that is 350 − 300 = 50. The second pass runs only when the collected
		/// codes include "4".
		/// </summary>
		private double getSumRazdel2( PanelMul pRazdel2, List<string> listKod ) {
			#region whatever
			bool isKod4 = listKod.Contains( "4" );

			double es = getSumRasOb( pRazdel2, false );
			double esKod4 = 0;
			if( isKod4 ) {
				esKod4 = getSumRasOb( pRazdel2, true );
			}
			es -= esKod4;

			return es;
			#endregion
		}

		/// <summary>
		/// Collects every section-2/3 tab whose labels equal the pair, in processRazdels order; for
		/// a linked pair these are its two children.
		/// </summary>
		private List<PanelMul> getCoupleOfPanelsByKbkOktmo( KBK_OKTMO p ) {
			List<PanelMul> res = new List<PanelMul>();
			processRazdels( delegate ( PanelMul pm ) {
				if( isRazdel2Or3( pm ) ) {
					KBK_OKTMO pair = getPairFromChild( pm );
					if( pair.kbk == p.kbk && pair.oktmo == p.oktmo ) {
						res.Add( pm );
					}
				}
			} );
			return res;
		}

		private void calcRaz2() {

		}

		private void calcRaz3() {

		}

		/// <summary>
		/// For each parent, НалПУ1 must not start with a minus, and НалПУ2 must not be "0" or start
		/// with a minus. Exactly one of the two must be filled. The tests look at the text itself;
		/// nothing is parsed as a number.
		/// </summary>
		protected virtual void checkRazdel1( List<ErrorItem> a ) {
			var arr = getParentPanels();
			foreach( var p in arr ) {
				TextBox1 tb1 = p.findTextBoxById( ID_TB_NAL_PU1 );
				TextBox1 tb2 = p.findTextBoxById( ID_TB_NAL_PU2 );
				string s = "должно быть пустым, или содержать положительное число";
				if( tb1.getText().StartsWith( "-" ) )
					addError( a, tb1, "может содержать только 0 или положительное значение" );
				if( tb2.getText() == "0" || tb2.getText().StartsWith( "-" ) )
					addError( a, tb2, s );
				if( tb1.IsEmpty && tb2.IsEmpty ) {
					addError( a, tb1, "Должна быть указана или сумма налога или сумма налога к уменьшению" );
				}
				if( !tb1.IsEmpty && !tb2.IsEmpty ) {
					addError( a, tb2, "Нельзя одновременно указать сумму налога и сумму налога к уменьшению" );
				}
			}
		}

		/// <summary>
		/// Base checks run first, then section 1, then each section 2 or 3 chosen by TagName, then
		/// pair coverage; all errors go into the same list.
		/// </summary>
		public override List<ErrorItem> check() {
			List<ErrorItem> a = base.check();
			checkRazdel1( a );
			processRazdels( delegate ( PanelMul p ) {
				if( p.TagName != null && p.TagName == TAG_RAZD_2 ) {
					checkRazd2( a, p );
				}
				if( p.TagName != null && p.TagName == TAG_RAZD_3 ) {
					checkRazd3( a, p );
				}
			} );
			checkAtLeastOneIncluded( a );
			return a;
		}

		/// <summary>
		/// Parents whose pair is incomplete are skipped. The number of full pairs without an
		/// included child only decides whether one error, attached to the section-1 panel, is
		/// added.
		/// </summary>
		protected virtual void checkAtLeastOneIncluded( List<ErrorItem> a ) {
			// каждая пара КБК ОКТМО должна иметь хотя бы один включенный avd vfnajh d
			var pmMain = this.getMainElementOfTabItemByIndexAsPanelMul( 1 );
			var parents = pmMain.findPanelsById( "parentOktmoMul" );
			int empty = 0;
			parents.ForEach( delegate ( PanelMul p ) {
				var pair = getPairFromParent( p );
				if( !pair.isFull )
					return;
				var children = getIncludedChildrenByKbkOktmo( pair.kbk, pair.oktmo );
				if( children.Count == 0 ) {
					empty++;
				}
			} );
			if( empty > 0 )
				addError( a, pmMain, "Для некоторых пар КБК/ОКТМО раздела 1 отключены оба дочерних раздела (2 и 3). Один из дочерних разделов должен быть включен" );
		}

		/// <summary>
		/// Here children are recognised by the Id prefix "oktmoChild", and only children that are
		/// not excluded are returned.
		/// </summary>
		private List<PanelMul> getIncludedChildrenByKbkOktmo( string kbk, string oktmo ) {
			List<PanelMul> res = new List<PanelMul>();
			processRazdels( delegate ( PanelMul p ) {
				if( p.Id != null && p.Id.StartsWith( "oktmoChild" ) ) {
					KBK_OKTMO pair = getPairFromChild( p );
					if( pair.kbk == kbk && pair.oktmo == oktmo && !p.Excluded ) {
						res.Add( p );
					}
				}
			} );
			return res;
		}

		/// <summary>
		/// Excluded sections are skipped. In each РасОб block, the ВидИмущ code decides which
		/// checks apply to the block's other fields.
		/// </summary>
		protected virtual void checkRazd2( List<ErrorItem> a, PanelMul pBig ) {
			if( pBig.Excluded ) return;
			PanelMul[] arr = findPanelMulByTagname( pBig, RAS_OB );
			for( int i = 0; i < arr.Length; i++ ) {
				PanelMul pm = arr[i];
				var t1 = pm.findTextBoxByTagName( "ВидИмущ" );
				string presCode = t1.getText();
				TextBox1 tMain, tSecond;
				// exceptions
				tMain = pm.findTextBoxById( "2КодНалЛьг" );
				tSecond = pm.findTextBoxById( "t160" );
				checkKodNalLg( a, tMain, tSecond );
				// Code 5 with either exemption part filled yields a warning-level item; the
				// non-empty part gets the message.
				if( presCode == "5" && ( tMain.IsNonEmpty || tSecond.IsNonEmpty ) ) {
					TextBox1 t3 = tMain.IsEmpty ? tSecond : tMain;
					addError( a, t3, ErrorItem.LVL_WARN, "при значении", t1, "= 5 для организации, исключенной из единого реестра резидентов Особой экономической зоны в Калининградской области до получения свидетельства о выполнении условий инвестиционной декларации строка 160 не заполняется" );
				}
				// drob
				TextBox1 d1 = pm.findTextBoxById( "2ДолСт" );
				TextBox1 d2 = pm.findTextBoxById( "t180" );
				checkDrob( a, d1, d2 );
				checkLeadZeroes( a, d1 );
				checkLeadZeroes( a, d2 );
				addErrorBothMustBe( a, d1, d2 );
				// The share fields are allowed only for code 2 and are then both required.
				if( presCode != "2" && !d1.IsEmpty )
					addError( a, d1, "заполняется только если", t1, "равно 2" );
				if( presCode != "2" && !d2.IsEmpty )
					addError( a, d2, "заполняется только если", t1, "равно 2" );
				if( presCode == "2" && d1.IsEmpty ) {
					addError( a, d1, "обязательно к заполнению, если", t1, "равно 2" );
				}
				if( presCode == "2" && d2.IsEmpty ) {
					addError( a, d2, "обязательно к заполнению, если", t1, "равно 2" );
				}
				// conditionals
				tMain = pm.findTextBoxByTagName( "СумАвИсчисл" );
				// For code 4, СумАвИсчисл must be exactly "0", so an empty field is also reported.
				if( presCode == "4" && ( tMain.getText() != "0" ) )
					addError( a, tMain, "должно содержать 0, если", t1, "равно 4" );
				tMain = pm.findTextBoxByTagName( "СумНалПред" );
				if( !tMain.IsEmpty && presCode != "4" )
					addError( a, tMain, "заполняется только если", t1, "равно 4" );
				TextBox1 d3, d4, d5, d6;
				d3 = pm.findTextBoxById( "2КодЛгПНС" );
				d4 = pm.findTextBoxById( "t200" );
				d5 = pm.findTextBoxById( "2КодЛгУмен" );
				d6 = pm.findTextBoxById( "t240" );
				// The code fields and their second parts (t200 and t240) must be filled together.
				addErrorBothMustBe( a, d3, d4 );
				addErrorBothMustBe( a, d5, d6 );
			}
		}

		/// <summary>
		/// Same as checkLeadZeroes, except that a lone "0" is accepted. "007" trims to "7", the
		/// lengths differ and it is reported; checkLeadZeroes would also report "0", because it
		/// trims to "".
		/// </summary>
		private void checkLeadZeroesAndZero( List<ErrorItem> a, TextBox1 t1 ) {
			if( t1.IsEmpty )
				return;
			string s = t1.getText();
			if( s == "0" )
				return;
			string trim = s.TrimStart( '0' );
			bool b = s.Length == trim.Length;
			if( !b )
				addError( a, t1, "не должно содержать ведущих нулей" );
		}

		private void checkLeadZeroes( List<ErrorItem> a, TextBox1 t1 ) {
			if( t1.IsEmpty )
				return;
			string s = t1.getText();
			string trim = s.TrimStart( '0' );
			bool b = s.Length == trim.Length;
			if( !b )
				addError( a, t1, "не должно содержать ведущих нулей" );
		}

		/// <summary>
		/// The second part is allowed, and required, only when the first part equals "2012000".
		/// </summary>
		private void checkKodNalLg( List<ErrorItem> a, TextBox1 tMain, TextBox1 tSecond ) {
			if( !tSecond.IsEmpty && tMain.getText() != "2012000" ) {
				addError( a, tSecond, "заполняется только в случае, если в первой части показателя указан код льготы 2012000" );
			}
			if( tMain.getText() == "2012000" && tSecond.IsEmpty ) {
				addError( a, tSecond, "обязательно к заполнению при", tMain, "равном 2012000" );
			}
		}

		/// <summary>
		/// Runs only when both boxes hold integers. A negative value is reported on its own box,
		/// and the first value is reported when it is larger than the second: 3 and 2 fail, 2 and 2
		/// pass.
		/// </summary>
		private void checkDrob( List<ErrorItem> a, TextBox1 t1, TextBox1 t2 ) {
			if( !t1.IsInteger || !t2.IsInteger )
				return;
			long l1 = long.Parse( t1.getText() );
			long l2 = long.Parse( t2.getText() );
			if( l1 < 0 )
				addError( a, t1, "Значение не может быть отрицательным" );
			if( l2 < 0 )
				addError( a, t2, "Значение не может быть отрицательным" );
			if( l1 > l2 ) {
				addError( a, t1, "Значение не должно превышать или быть равным", t2 );
			}
		}

		/// <summary>
		/// Uses the same pattern as section 2 without the ВидИмущ rules. Both the share pair and
		/// the coefficient pair must be filled together and stay within the checkDrob ranges, and
		/// the coefficient's first part may be "0".
		/// </summary>
		protected virtual void checkRazd3( List<ErrorItem> a, PanelMul pBig ) {
			if( pBig.Excluded ) return;
			PanelMul[] arr = findPanelMulByTagname( pBig, RAS_OB );
			for( int i = 0; i < arr.Length; i++ ) {
				PanelMul pm = arr[i];
				TextBox1 tMain, tSecond;
				// exceptions
				tMain = pm.findTextBoxById( "3КодНалЛьг" );
				tSecond = pm.findTextBoxById( "t040_3" );
				checkKodNalLg( a, tMain, tSecond );
				// drob
				TextBox1 d1 = pm.findTextBoxById( "3ДолСт" );
				TextBox1 d2 = pm.findTextBoxById( "t050" );
				checkLeadZeroes( a, d1 );
				checkLeadZeroes( a, d2 );
				addErrorBothMustBe( a, d1, d2 );
				checkDrob( a, d1, d2 );
				TextBox1 d3 = pm.findTextBoxById( "3КоэфК" );
				TextBox1 d4 = pm.findTextBoxById( "3КоэфК_2" );
				checkDrob( a, d3, d4 );
				addErrorBothMustBe( a, d3, d4 );
				checkLeadZeroesAndZero( a, d3 );
				checkLeadZeroes( a, d4 );
				TextBox1 d5, d6, d7, d8;
				d5 = pm.findTextBoxById( "3КодЛгПНС" );
				d6 = pm.findTextBoxById( "t70" );
				d7 = pm.findTextBoxById( "3КодЛгУмен" );
				d8 = pm.findTextBoxById( "t120" );
				addErrorBothMustBe( a, d5, d6 );
				addErrorBothMustBe( a, d7, d8 );
			}

		}

		/// <summary>
		/// For each parent, takes its two children and tells section 2 from section 3 by Id. It
		/// sums the included children, applying the code-4 rule, and writes the result into НалПУ1
		/// when it is zero or more, and its absolute value into НалПУ2 otherwise. For example, es
		/// 50 and isp −80 give −30, so НалПУ2 becomes "30".
		/// </summary>
		private void calcRazd1() {
			var arr = getParentPanels();
			foreach( var p in arr ) {
				var pair = getPairFromParent( p );
				var list2 = getCoupleOfPanelsByKbkOktmo( pair );
				double es = 0, isp = 0;
				// The branch reads list2[1], so a pair that has any child is expected to have both
				// of its tabs.
				if( list2.Count > 0 ) {
					PanelMul pRazd2 = null;
					PanelMul pRazd3 = null;
					if( list2[0].Id == idRazdel2 )
						pRazd2 = list2[0];
					else
						pRazd3 = list2[0];
					if( list2[1].Id == idRazdel2 )
						pRazd2 = list2[1];
					else
						pRazd3 = list2[1];
					// Codes come from every non-blank 001 field in section 2. Without any code, es
					// stays 0 even when the section is included.
					var arrAttr = pRazd2.getAtribsById( "001" );
					var lstAttr = arrAttr.Where( a => !string.IsNullOrWhiteSpace( a.getText() ) )
						.Select( a => a.getText() );
					var lstKod = lstAttr.ToList();
					if( lstKod.Count > 0 ) {
						if( pRazd2.Excluded )
							es = 0;
						else
							es = getSumRazdel2( pRazd2, lstKod );
					}
					// When any block of an included section 2 has property-kind code 4, section 3
					// adds nothing to the total for this pair.
					if( lstKod.Contains( "4" ) && !pRazd2.Excluded ) {
						isp = 0;
					} else {
						if( pRazd3.Excluded )
							isp = 0;
						else
							isp = getSumRazdel3( pRazd3 );
					}
				}
				double found = es + isp;
				// Both fields are cleared before the new value is written, so only one of them
				// holds a value afterwards; a parent without children gets the formatted zero in
				// НалПУ1.
				p.setValueToTextBoxByIdIfAC( ID_TB_NAL_PU1, "" );
				p.setValueToTextBoxByIdIfAC( ID_TB_NAL_PU2, "" );
				if( found >= 0 ) {
					string s = getStringFromDouble( found );
					p.setValueToTextBoxByIdIfAC( ID_TB_NAL_PU1, s );
				} else {
					string s = getStringFromDouble( found * -1 );
					p.setValueToTextBoxByIdIfAC( ID_TB_NAL_PU2, s );
				}
			}
		}

		/// <summary>
		/// Base calculations run before this form's own ones.
		/// </summary>
		protected override void calc1() {
			base.calc1();
			calcImud503();
		}

		protected virtual void calcImud503() {
			calcRazd1();
			calcRaz2();
			calcRaz3();
		}

		#region xml resate

		#region load
		public override void xmlLoadFromDoc( XmlDocument doc ) {
			base.xmlLoadFromDoc( doc );
			xmlLoadFromDocImud503( doc );
		}

		/// <summary>
		/// Reads the СумНалПУ nodes under Документ/ИмущНД. The first node fills the existing parent
		/// and tabs 2 and 3; every further node gets a cloned parent. Only when that parent's KBK
		/// and OKTMO are both non-blank are tabs 2 and 3 cloned and linked; otherwise the filled
		/// clone stays without children.
		/// </summary>
		protected virtual void xmlLoadFromDocImud503( XmlDocument doc ) {
			var root = doc.DocumentElement.SelectSingleNode( "Документ/ИмущНД" );
			XmlNodeList list = root.SelectNodes( "СумНалПУ" );
			if( list.Count == 0 )
				return;
			TabItem ti2 = tab1.Items[2] as TabItem;
			TabItem ti3 = tab1.Items[3] as TabItem;
			xmlLoadParentAndChildren( list[0], panelParent, ti2, ti3 );
			for( int i = 1; i < list.Count; i++ ) {
				PanelMul p1 = clonePanelPure( panelParent );
				setValuesToPanelWithStatesFull( p1, list[i] );
				string kbk = p1.findTextBoxValueByIdTrimmed( "tbKbk" );
				string oktmo = p1.findTextBoxValueByIdTrimmed( "tbOktmo1" );
				if( string.IsNullOrWhiteSpace( kbk ) || string.IsNullOrWhiteSpace( oktmo ) )
					continue;
				TabItem ti21 = clonePageByTabItem( ti2, false, true );
				TabItem ti31 = clonePageByTabItem( ti3, false, true );
				xmlLoadParentAndChildren( list[i], p1, ti21, ti31 );
			} // for
		}

		/// <summary>
		/// A fresh GUID in NameRef/Ref links the parent with both children.
		/// </summary>
		private void xmlLoadParentAndChildren( XmlNode n, PanelMul pPar, TabItem pRazd2, TabItem pRazd3 ) {
			// pRazd2, pRazd3 - это TabItem
			PanelMul pm2 = this.getMainElementOfTabItem( pRazd2 ) as PanelMul;
			PanelMul pm3 = this.getMainElementOfTabItem( pRazd3 ) as PanelMul;
			pPar.NameRef = Guid.NewGuid().ToString( "N" );
			pm2.Ref = pPar.NameRef;
			pm3.Ref = pPar.NameRef;
			// A database save writes НалПУ2 under its own name with a leading minus (see
			// processAtrValue), so the minus is stripped before the values are set.
			XmlAttribute at2 = n.Attributes[ID_TB_NAL_PU2];
			if( at2 != null ) {
				at2.Value = at2.Value.TrimStart( '-' );
			}
			if( engineLib.IsDevMode ) {
				string s1 = n.OuterXml;
			}
			setValuesToPanelWithStates( pPar, n );
			// When ОКТМО is blank, the ОКАТО attribute is parsed into the ОКТМО box instead.
			string ОКТМО = CommonLib.XmlUtils.ReadAttr( n, "ОКТМО" );
			if( string.IsNullOrWhiteSpace( ОКТМО ) ) {
				ОКТМО = CommonLib.XmlUtils.ReadAttr( n, "ОКАТО" );
				var tb = pPar.findTextBoxByTagName( "ОКТМО" );
				tb.parseNode( n, "ОКАТО" );
			}
			// The file format keeps one signed НалПУ: "-1500" puts "1500" into НалПУ2, and "1500"
			// goes to НалПУ1.
			at2 = n.Attributes["НалПУ"];
			if( at2 != null ) {
				if( at2.Value.StartsWith( "-" ) ) {
					pPar.setValueToTextBoxById( ID_TB_NAL_PU2, at2.Value.TrimStart( '-' ) );
				} else
					pPar.setValueToTextBoxById( ID_TB_NAL_PU1, at2.Value );
			}
			XmlNode razdel2 = n.SelectSingleNode( TAG_RAZD_2 );
			XmlNode razdel3 = n.SelectSingleNode( TAG_RAZD_3 );
			// A child is excluded exactly when its section node is absent from the XML.
			pm2.Excluded = razdel2 == null;
			pm3.Excluded = razdel3 == null;
			string kod = CommonLib.XmlUtils.ReadAttr( n, "КБК" );
			string oktmo = CommonLib.XmlUtils.ReadAttr( n, "ОКТМО" );
			if( string.IsNullOrWhiteSpace( oktmo ) )
				oktmo = CommonLib.XmlUtils.ReadAttr( n, "ОКАТО" );
			setKbkOktmo( pm2, kod, oktmo );
			setKbkOktmo( pm3, kod, oktmo );
			xmlRazdel2Or3( razdel2, pm2 );
			xmlRazdel2Or3( razdel3, pm3 );
			string s = getJoined( oktmo, kod );
			this.updateHeaderWithOktmo( pm2, s );
			this.updateHeaderWithOktmo( pm3, s );
			// A child can be excluded only when it carries a KBK or an OKTMO.
			pm2.IsExcludable = isHasKbkOktmo( pm2 );
			pm3.IsExcludable = isHasKbkOktmo( pm3 );
		}

		private bool isHasKbkOktmo( PanelMul p ) {
			string kod = p.findTextBoxValueTrimmed( "lbl_kbk" );
			string oktmo = p.findTextBoxValueTrimmed( "lblOktmo" );
			return !string.IsNullOrWhiteSpace( kod ) || !string.IsNullOrWhiteSpace( oktmo );
		}

		private void setKbkOktmo( PanelMul p, string k, string o ) {
			p.setValueToTextBoxById( "lbl_kbk", k );
			p.setValueToTextBoxById( "lblOktmo", o );
		}

		private void log1( string s ) {
		}

		/// <summary>
		/// Does nothing for an absent node. Otherwise it clones the РасОб template once per XML
		/// node. Each clone then gets ВидИмущ, the monthly cost subpanels and СтОстВс, then blocks
		/// bl1–bl4 from ДанРас and again from НалПер, and the blKad/blInv blocks from their own
		/// nodes.
		/// </summary>
		private void xmlRazdel2Or3( XmlNode n2, PanelMul p2 ) {
			if( n2 == null )
				return;
			XmlNodeList list = n2.SelectNodes( RAS_OB );
			PanelMul pattern = p2.findPanelByTagName( RAS_OB );
			List<PanelMul> clones = xmlClonePanelsFromNodesList( pattern, list );
			for( int i = 0; i < list.Count; i++ ) {
				clones[i].updatePanelsMapId();
				clones[i].setValueToTextBoxByTagNameFromAtr( "ВидИмущ", list[i] );
				PanelMul p4 = clones[i].findPanelByTagName( "СтоимМес" );
				XmlNode n5 = list[i].SelectSingleNode( "ДанРас/СтоимМес" );
				xmlLoadPanelWithSubPanels( p4, n5, delegate ( XmlNode n, PanelMul p ) {
					p.setValuesFromAtribs( n );
				} );

				if( n5 != null ) {
					XmlNode n6 = n5.SelectSingleNode( "СтОстВс" );
					if( n6 != null ) {
						PanelMul p5 = clones[i].getPanelFromIdMap( "bl5" );
						// СтОстВс is set from the node's inner text rather than from an attribute,
						// after its _AC_ attribute has been copied.
						TextBox1 tb = p5.findTextBoxByTagName( "СтОстВс" );
						setACattrPure( tb, n6, "_AC_" );
						tb.Text = n6.InnerText;
					}
				}

				Dictionary<string, PanelMul> map = clones[i].mapPanelsId;
				PanelMul pm1 = clones[i];
				PanelMul pm2 = pm1.getPanelFromIdMap( "bl1" );
				PanelMul pm3 = pm1.getPanelFromIdMap( "bl2" );
				PanelMul pm4 = pm1.getPanelFromIdMap( "bl3" );
				PanelMul pm5 = pm1.getPanelFromIdMap( "bl4" );


				XmlNode n3 = list[i];
				XmlNode n4 = n3.SelectSingleNode( "ДанРас" );
				if( n4 != null ) {
					setValuesToPanelWithStates( pm2, n4 );
					setValuesToPanelWithStates( pm3, n4 );
					setValuesToPanelWithStates( pm4, n4 );
					setValuesToPanelWithStates( pm5, n4 );
					// раскладываем дочерные отдельно, это надо
					XmlNode nKad = n4.SelectSingleNode( "СведСтКад" );
					XmlNode nInv = n4.SelectSingleNode( "СведСтИнв" );
					if( nKad != null ) {
						PanelMul p7 = pm1.getPanelFromIdMap( "blKad" );
						setValuesToPanelWithStates( p7, nKad );
					}
					if( nInv != null ) {
						PanelMul p8 = pm1.getPanelFromIdMap( "blInv" );
						setValuesToPanelWithStates( p8, nInv );
						// Outside database loading, including blInv through OnPanelExcluding makes
						// setState exclude blKad, so only one of the two blocks stays on.
						if( !IsDatabaseSaveLoad ) {
							// включаем вручную
							p8.Excluded = false;
							OnPanelExcluding( p8 );
						}
					}
				}
				n4 = list[i].SelectSingleNode( "НалПер" );
				if( n4 != null ) {
					setValuesToPanelWithStates( pm2, n4 );
					setValuesToPanelWithStates( pm3, n4 );
					setValuesToPanelWithStates( pm4, n4 );
					setValuesToPanelWithStates( pm5, n4 );
				}
			} // for
		}

		#endregion

		#region save

		/// <summary>
		/// For СумНалПУ, a database save writes both fields, while a file save writes НалПУ1 when
		/// it is filled and НалПУ2 otherwise. Both are named НалПУ by processTagName, so НалПУ2
		/// "30" is written as НалПУ="-30".
		/// </summary>
		protected override void afterOpenTagWriting( XmlTextWriter w, UIElement ui, string tag ) {
			base.afterOpenTagWriting( w, ui, tag );
			if( tag == "СумНалПУ" ) {
				PanelMul pm = ui as PanelMul;
				TextBox1 t1 = pm.findTextBoxById( ID_TB_NAL_PU1 );
				TextBox1 t2 = pm.findTextBoxById( ID_TB_NAL_PU2 );
				if( IsDatabaseSaveLoad ) {
					writeTagableAttrib( w, t2 );
					writeTagableAttrib( w, t1 );
				} else {
					if( t1.IsEmpty ) {
						writeTagableAttrib( w, t2 );
					} else
						writeTagableAttrib( w, t1 );
				}
			}
		}

		// слэш вручную
		protected override string processAtrValue( TextBox1 tb ) {
			// A non-empty НалПУ2 is written with a minus in front, so a single signed attribute
			// can carry either field.
			if( tb.Id == ID_TB_NAL_PU2 ) {
				if( tb.IsEmpty )
					return base.processAtrValue( tb );
				string s = tb.getText();
				return "-" + s;
			} else if( listIdSlashed.Contains( tb.Id ) ) {
				return getSecondSlashValue( tb );
			} else
				return base.processAtrValue( tb );
		}

		/// <summary>
		/// Splits at the first '/': "2012000/123" leaves "2012000" in this box and puts "123" into
		/// the neighbour, and any further parts rejoin with '/'. Without a slash the neighbour is
		/// left as it is.
		/// </summary>
		protected override string processAtrValueBeforeSet( ITagableAttrib a, string s, object o ) {
			if( listIdSlashed.Contains( a.Id ) ) {
				string[] arr = s.Split( SLASH );
				if( arr.Length > 1 ) {
					var ext = new List<string>( arr );
					var t2 = getSecondTextBox1( a as TextBox1 );
					ext.RemoveAt( 0 );
					t2.Text = string.Join( SLASH.ToString(), ext.ToArray() );
				}
				return arr[0];
			} else
				return base.processAtrValueBeforeSet( a, s, o );
		}

		/// <summary>
		/// The shared name applies only to file saves; database saves keep the ids apart, matching
		/// the two-attribute write above.
		/// </summary>
		protected override string processTagName( ITagableAttrib a ) {
			if( !IsDatabaseSaveLoad && ( a.Id == ID_TB_NAL_PU1 || a.Id == ID_TB_NAL_PU2 ) ) {
				// ид для обоих полей = НалПУ ... (NalPU)
				return "НалПУ";
			} else
				return base.processTagName( a );
		}

		#endregion

		#endregion

		#region refs content in file
		public override string[] filterRef( string[] sarr1, TextBox1 cbr ) {
			if( cbr.Id == "2КодЛгПНС" || cbr.Id == "3КодЛгПНС" ) {
				return filterByRequisit( sarr1, "2012400" );
			}
			if( cbr.Id == "2КодЛгУмен" || cbr.Id == "3КодЛгУмен" ) {
				return filterByRequisit( sarr1, "2012500" );
			}
			return base.filterRef( sarr1, cbr );
		}

		protected override string getRefContentPeriods() {
			return "34 – календарный год\r\n" +
				   "50–последний налоговый период при реорганизации (ликвидации) организации";

		}

		/// <summary>
		/// Reference lines for the "по месту" code, converted by getRefStringFromFreeStrings.
		/// </summary>
		protected override string getRefContentPoMestu() {
			string s = "213 – по месту учета в качестве крупнейшего налогоплательщика\r\n" +
				"214 – по месту нахождения российской организации, не являющейся крупнейшим налогоплательщиком\r\n" +
				"215 – по месту нахождения правопреемника, не являющегося крупнейшим налогоплательщиком\r\n" +
				"216 – по месту учета правопреемника, являющегося крупнейшим налогоплательщиком\r\n" +
				"221 – по месту нахождения обособленного подразделения российской организации, имеющего отдельный баланс\r\n" +
				"245 – по месту постановки на учет в налоговом органе иностранной организации\r\n" +
				"281 – по месту нахождения объекта недвижимого имущества (в отношении которого установлен отдельный порядок исчисления и уплаты налога)";
			return getRefStringFromFreeStrings( s );

		}

		protected override string getRefContentPeriodsReorg() {
			return "50–последний налоговый период при реорганизации (ликвидации) организации";
		}

		#endregion

		#region dev

		public override void init( XmlDocument doc ) {
			base.init( doc );
		}
		/// <summary>
		/// Sets the Excluded flag on the child panel with the given id.
		/// </summary>
		private void setState( PanelMul p, string id, bool excl ) {
			PanelMul p2 = p.findPanelById( id );
			p2.Excluded = excl;
		}

		#endregion
		/// <summary>
		/// Adds an empty raz3excl element after the base extra info.
		/// </summary>
		protected override void writeExtraInfo( XmlTextWriter w ) {
			base.writeExtraInfo( w );
			w.WriteStartElement( "raz3excl" );
			processRazdels( delegate ( PanelMul p ) {
				if( p.Id == "oktmoChild3" ) {
					p.findPanelsByTagName( "" );
				}
			} );
			w.WriteEndElement();
		}

		#region excluding

		/// <summary>
		/// blKad and blInv under the same nearest PanelMul are kept opposite: including one
		/// excludes the other, and excluding one includes the other.
		/// </summary>
		public override void OnPanelExcluding( PanelMul p ) {
			base.OnPanelExcluding( p );
			string idKad = "blKad";
			string idInv = "blInv";
			if( p.Id == idKad || p.Id == idInv ) {
				var pPar = CommonWpfLib.utils.CommonHelper.getFirstParentByType( p, typeof( PanelMul ) ) as PanelMul;
				if( p.Id == idKad )
					setState( pPar, idInv, !p.Excluded );
				else
					setState( pPar, idKad, !p.Excluded );
			}
		}

		#endregion

		#region abons
		/// <summary>
		/// Only abonents for which isUl() is true are accepted; the base check runs after that.
		/// </summary>
		public override bool IsGoodAbonentType( Abonent a ) {
			if( !a.isUl() )
				return false;
			return base.IsGoodAbonentType( a );
		}
		#endregion

		public override object getHelpForTab( int i, TabItem ti ) {
			return getHelpForTabImud503( i, ti );
		}

		/// <summary>
		/// Tabs whose main panel is oktmoChild3 get a help text on switching the valuation blocks
		/// on, naming the current on/off button; every other tab gets the base help.
		/// </summary>
		protected virtual object getHelpForTabImud503( int i, TabItem ti ) {
			PanelMul p = getMainElementOfTabItemAsPanel( ti );
			if( p != null && p.Id == "oktmoChild3" ) {
				return String.Format( "Чтобы включить блок [Сведения по инвентаризационной стоимости], щелкните по нему левой кнопкой и нажмите кнопку [{0}] на панели Блоки в левой части окна. Такую же операцию можно проделать с блоком [Сведения по кадастровой стоимости]"
					, engineLib.getVklOtklButtonName() );
			} else
				return base.getHelpForTab( i, ti );
		}

		#region visual
		/// <summary>
		/// Child sections are made non-clonable as soon as they get their initial data.
		/// </summary>
		protected override void setInitialDataToChild( PanelMul c, string nameRef ) {
			base.setInitialDataToChild( c, nameRef );
			c.IsClonable = false;
		}

		/// <summary>
		/// A cloned child may be excluded but never cloned again.
		/// </summary>
		protected override void afterChildClone( PanelMul p ) {
			base.afterChildClone( p );
			p.IsExcludable = true;
			p.IsClonable = false;
		}

		/// <summary>
		/// Clearing a parent block resets and excludes sections 2 and 3 instead of running the base
		/// clear.
		/// </summary>
		protected override void beforeClearPanelSingle( PanelMul panelMul ) {
			if( panelMul.Id == ( "parentOktmoMul" ) )
				resetAndExludeRazdel2And3();
			else
				base.beforeClearPanelSingle( panelMul );
		}
		#endregion
		#region hints
		/// <summary>
		/// Keys are field ids. Dictionary.Add throws on a duplicate key, so the base hints must not
		/// already contain these keys.
		/// </summary>
		protected virtual void setHintsImud503( Dictionary<string, string> map ) {
			string s1 = @"Значение строки с [b]кодом 030[/b] определяется:

1. В случае отсутствия в Декларации Раздела 2 с отметкой 4 по строке ""код вида имущества"" - путем суммирования:
    - разностей значений строк с [b]кодами 220[/b] и суммы значений строк с [b]кодами 230[/b] и [b]250[/b] всех Разделов 2 Декларации с соответствующими кодами по ОКТМО;
    - разностей значений строк с [b]кодами 100[/b] и суммы значений строк с [b]кодами 110[/b] и [b]130[/b] Разделов 3 Декларации с соответствующими кодами по ОКТМО;

2. В случае наличия в Декларации Раздела 2 с отметкой 4 по строке ""код вида имущества"" - путем суммирования:
    - разностей значений строк с [b]кодами 220[/b] и суммы значений строк с [b]кодами 230[/b] и [b]250[/b] всех Разделов 2 Декларации с отметками 1, 2, 3, 5 и 6 по строке ""код вида имущества"" с соответствующими кодами по ОКТМО, за вычетом минимального из значений:
        - разность значений строк с [b]кодами 220[/b] и [b]250[/b] Раздела 2 Декларации с отметкой 4 по строке ""код вида имущества"";
        - значение строки с [b]кодом 260[/b] Раздела 2 Декларации с отметкой 4 по строке ""код вида имущества"".

В случае, если подсчитанное таким образом значение меньше нуля, то строка с [b]кодом 030[/b] оставляется пустой, а полученное значение заносится в строку с [b]кодом 040[/b] без знака ""минус""";

			map.Add( "id30_40", s1 );
			map.Add( "2_150", "среднегодовая стоимость имущества за налоговый период, исчисленная как частное от деления на 13 суммы значений по графе 3 строк с [b]кодами 020 - 140[/b]" );
			map.Add( "2_170", "среднегодовая стоимость не облагаемого налогом имущества за налоговый период, исчисленная как частное от деления на 13 суммы значений по графе 4 строк с [b]кодами 020 - 140[/b]" );
			map.Add( "2_190", "-при заполнении Раздела 2 с отметкой 2 по строке \"код вида имущества\" - как произведение разницы значений строк с [b]кодами 150 и 170[/b] на значение строки с кодом 180;\r\n\r\n" +
				"-при заполнении раздела 2 с прочими отметками по строке \"код вида имущества\" - как разница значений строк с кодами [b]150 и 170[/b] данного раздела;" );
			map.Add( "2_220", "произведение значений строк с [b]кодами 190 и 210[/b], деленное на 100" );

			map.Add( "3_100", "-произведение значений строк с [b]кодами 060, 080 и 090[/b], деленное на 100, - в случае возникновения (прекращения) у налогоплательщика в течение налогового периода права собственности на объект недвижимого имущества, в отношении которого заполняется Раздел 3 Декларации;\r\n\r\n" +
				"-произведение значений строк с [b]кодами 060 и 080[/b], деленное на 100, - в остальных случаях;" );

		}

		/// <summary>
		/// Base hints go in first and this form's hints are added after them.
		/// </summary>
		protected override void setHints( Dictionary<string, string> map ) {
			base.setHints( map );
			setHintsImud503( map );
		}

		#endregion
	}
}
