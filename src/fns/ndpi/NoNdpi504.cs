/*
 * Runs a multi-section declaration form on top of generic_nbo_oktmo_kbk, where section 1 holds
 * KBK+OKTMO pairs and sections 2, 3, 4, 5 and 7 must reuse those pairs. Picker lists for a
 * section's KBK and OKTMO fields are built on demand from the section 1 pairs, filtered by the
 * section's allowed KBK positions in the "kbkrefauto" reference. Calculation, validation and XML
 * import all walk the same panels by id: section panels are named "razdel" plus a digit and their
 * fields end in that digit. Import clones tabs and nested panels to match the repeating XML nodes
 * before filling them. The page1 field must be set by loadReferences before xmlLoadFromDoc or
 * check use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using CommonLib;
using WpfFormsLib;
using WpfFormsLib.forms;
using WpfFormsLib.classes;
using System.Windows.Controls;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.uc;

namespace WpfFormsRes.forms.fns.ndpi {
    /// <summary>
    /// Form class whose behaviour comes from overriding the hooks of generic_nbo_oktmo_kbk; it
    /// keeps its own state in the fields below and the inherited mapRefsLocal, tab1 and sbResLog.
    /// </summary>
    public class NoNdpi504 : generic_nbo_oktmo_kbk {
        #region consts

        /// <summary>
        /// Id of the text box inside each section 1 pair panel that getOnePair hands to
        /// StructKbkOktmo as its NalPu box.
        /// </summary>
        private const string ID_NAL_PU = "НалПУ";

        #endregion

        /// <summary>
        /// Main panel of the second tab (index 1), set in loadReferences; xmlLoadFromDoc clones its
        /// "СумПУ" panels and check attaches the duplicate-pair error to it.
        /// </summary>
        PanelMul page1;
        /// <summary>
        /// Suffix appended to the zero-KBK error in checkZeroes1, after the "равно &lt;code&gt;"
        /// text.
        /// </summary>
        const string EXPLAIN_KBK = ". Если в выпадающем списке отсутствует строка с нулями, значит блока с таким значением пока нет в разделе 1";
        /// <summary>
        /// Section digit to the zero-based positions of the entries in the "kbkrefauto" reference
        /// map that the section may use; getKbkListFromMap counts positions in the map's
        /// enumeration order. For example section "3" allows only the third and fourth entries, and
        /// section "7" only the ninth.
        /// </summary>
        Dictionary<string, List<int>> mapFilter = new Dictionary<string, List<int>> 
        {
            {"2", new List<int>{1, 6} },
            {"3", new List<int>{2, 3} },
            {"4", new List<int>{0, 1, 2, 3} },
            {"7", new List<int>{8 } },
            {"5", new List<int>{0, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19} }
        };

        /// <summary>
        /// Field ids that beforeRefPressed treats as KBK pickers; the last character of each id is
        /// the section digit.
        /// </summary>
        List<string> kbkList= new List<string>{"kbk2", "kbk3", "kbk4", "kbk5", "kbk7"};
        /// <summary>
        /// Field ids that beforeRefPressed treats as OKTMO pickers, with the same trailing section
        /// digit.
        /// </summary>
        List<string> oktmoList= new List<string>{"oktmo2", "oktmo3", "oktmo4", "oktmo5", "oktmo7"};
        /// <summary>
        /// Free-text reference, one "code-description" entry per line, turned into the "КодДпи"
        /// reference by loadReferencesPure; the filterRef restrictions pick their codes from this
        /// list.
        /// </summary>
        const string koddpi = @"
01100-антрацит
01150-уголь коксующийся
01300-уголь бурый
01350-уголь, за исключением антрацита, угля коксующегося и угля бурого
01400-Горючие сланцы
02000-Торф
03100-Нефть обезвоженная, обессоленная и стабилизированная
03200-Газовый конденсат из всех видов месторождений углеводородного сырья, прошедший технологию промысловой подготовки в соответствии с техническим проектом разработки месторождения, до направления на переработку
03300-Газ горючий природный из всех видов месторождений углеводородного сырья, за исключением попутного газа
03400-Попутный газ
03401-Попутный газ, добытый на новых морских месторождениях углеводородного сырья
04101-железо
04102-марганец
04103-хром
04201-алюминий
04214-нефелины
04215-бокситы
04202-медь
04203-никель
04204-кобальт
04205-свинец
04206-цинк
04207-олово
04208-вольфрам
04209-молибден
04210-сурьма
04211-ртуть
04212-магний
04213-другие цветные металлы, не предусмотренные в других группировках
04301-титан
04302-цирконий
04303-ниобий
04304-редкие земли
04305-стронций
04306-литий
04307-бериллий
04308-ванадий
04309-германий
04310-цезий
04311-скандий
04312-селен
04313-тантал
04314-висмут
04315-рений
04316-рубидий
05000-Многокомпонентные комплексные руды, а также полезные компоненты многокомпонентной комплексной руды, за исключением драгоценных металлов
06101-апатит-нефелиновые руды
06118-апатитовые руды
06102-фосфоритовые руды
06103-калийные соли
06104-магниевые соли
06105-каменные соли
06106-борные руды
06107-сульфат натрия
06108-сера природная
06109-сера в газовых, серно-колчеданных и комплексных рудных месторождениях
06110-бариты
06111-асбест
06112-йод
06113-бром
06114-плавиковый шпат
06115-краски земляные (минеральные пигменты)
06116-карбонатные породы
06117-другие виды неметаллических полезных ископаемых для химической промышленности и производства минеральных удобрений
07001-абразивные породы
07002-жильный кварц (кроме особо чистого кварцевого и пьезооптического сырья)
07003-кварциты
07004-карбонатные породы для металлургии
07005-кварц-полешпатовое сырье
07006-кремнистое сырье
07007-стекольные пески
07008-графит природный
07009-тальк (стеатит)
07010-магнезит
07011-талько-магнезит
07012-пирофиллит
07013-слюда-московит
07014-слюда-флогопит
07015-вермикулит
07016-глины огнеупорные для производства буровых растворов
07018-сорбенты
07017-другие полезные ископаемые, не включенные в другие группы
08000-Битуминозные породы, за исключением углеводородного сырья
09001-индий
09002-кадмий
09003-теллур
09004-таллий
09005-галлий
09006-другие редкие металлы
09007-другие извлекаемые полезные компоненты, являющиеся попутными компонентами в рудах других полезных ископаемых
10001-гипс
10002-ангидрид
10003-мел природный
10004-доломит
10005-флюс известняковый
10006-известняк
10007-известковый камень для изготовления извести и цемента
10008-песок природный строительный
10009-галька
10010-гравий
10011-песчано-гравийные смеси
10012-камень строительный
10013-облицовочные камни
10014-мергели
10015-глины
10016-другие неметаллические ископаемые, используемые в строительной индустрии
11100-Кондиционный продукт пьезооптического сырья
11200-Кондиционный продукт особо чистого кварцевого сырья
11301-топаз
11302-нефрит
11303-жадеит
11304-родонит
11305-лазурит
11306-аметист
11307-бирюза
11308-агаты
11309-яшма
11310-другие
12001-природные алмазы
12002-изумруд
12003-рубин
12004-сапфир
12005-александрит
12006-янтарь
12007-полудрагоценные камни
13001-золото
13002-серебро
13003-платина
13004-палладий
13005-иридий
13006-родий
13007-рутений
13008-осмий
14100-Соль природная
14200-Чистый хлористый натрий
15100-Подземные воды, содержащие природные лечебные ресурсы (минеральные воды)
15200-Термальные воды
15300-Подземные воды, содержащие полезные ископаемые (промышленные воды)
15400-Подземные воды, используемые исключительно в сельскохозяйственных целях
15500-Лечебные грязи
16100-уран
16200-торий
16300-другие
17000-Полезные ископаемые, не включенные в другие группировки";
        #region ksks
        /// <summary>
        /// Ids for which afterRefPressed checks that a section clone does not repeat another
        /// clone's KBK+OKTMO combination; every other id falls through to the base handler.
        /// </summary>
        List<string> pairFieldIds = new List<string>{"kbk4", "kbk2", "kbk3", "kbk5", "kbk7" , 
            "oktmo2", "oktmo3", "oktmo4", "oktmo5", "oktmo7"};
        /// <summary>
        /// Section digits that check and checkRazdelsToHaveParents loop over, and the keys of
        /// getKbkSubLists.
        /// </summary>
        string[] razdNumbers = new string[] { "2", "3", "4", "5", "7" };
        #endregion

        #region initialize

        /// <summary>
        /// Free-text reference for the "КодОснов" field, loaded by loadReferencesPure; each line
        /// starts with a code and a dash. calcRazdel5 relies on the first digit of these codes,
        /// leaving out codes that start with "1".
        /// </summary>
        private string kodOsnov = @"1010-полезных ископаемых в части нормативных потерь полезных ископаемых	подпункт 1 пункта 1 статьи 342 Кодекса
1040-полезных ископаемых при разработке некондиционных запасов (остаточных запасов пониженного качества) (за исключением случаев ухудшения качества запасов полезных ископаемых в результате выборочной отработки месторождения)	подпункт 4 пункта 1 статьи 342 Кодекса
1045-полезных ископаемых при разработке ранее списанных запасов полезных ископаемых (за исключением случаев ухудшения качества запасов полезных ископаемых в результате выборочной отработки месторождения)	подпункт 4 пункта 1 статьи 342 Кодекса
1050-полезных ископаемых, остающихся во вскрышных, вмещающих (разубоживающих) породах, в отвалах или в отходах перерабатывающих производств в связи с отсутствием в Российской Федерации промышленной технологии их извлечения	часть первая подпункта 5 пункта 1 статьи 342 Кодекса
1060-полезных ископаемых, добываемых из вскрышных и вмещающих (разубоживающих) пород, отходов горнодобывающего и связанных с ним перерабатывающих производств, в том числе в результате переработки нефтешламов, в пределах нормативов содержания полезных ископаемых в указанных породах и отходах	часть вторая подпункта 5 пункта 1 статьи 342 Кодекса
1067-сверхвязкой нефти, добываемой из участков недр, содержащих нефть вязкостью более 10 000 мПа x с (в пластовых условиях)	подпункт 9 пункта 1 статьи 342 Кодекса
1070-налогообложение по налоговой ставке 0% (рублей) по другим основаниям	подпункты 2, 3, 6, 7 пункта 1 статьи 342 Кодекса
1080-газа горючего природного (за исключением попутного газа), закачанного в пласт для поддержания пластового давления при добыче газового конденсата в пределах одного участка недр в соответствии с техническим проектом разработки месторождения	подпункт 13 пункта 1 статьи 342 Кодекса
1081-газа горючего природного на участках недр, расположенных полностью или частично на полуостровах Ямал и (или) Гыданский в Ямало-Ненецком автономном округе, используемого исключительно для производства сжиженного природного газа	подпункт 18 пункта 1 статьи 342 Кодекса
1082-газового конденсата совместно с газом горючим природным, используемым исключительно для производства сжиженного природного газа, на участках недр, расположенных полностью или частично на полуостровах Ямал и (или) Гыданский в Ямало-Ненецком автономном округе	подпункт 19 пункта 1 статьи 342 Кодекса
1083-углеводородного сырья, добытого из залежи углеводородного сырья на участке недр, расположенном полностью в границах внутренних морских вод, территориального моря, на континентальном шельфе Российской Федерации или в Российской части (российском секторе) дна Каспийского моря	подпункт 20 пункта 1 статьи 342 Кодекса
1084-нефти из конкретной залежи углеводородного сырья, отнесенной к баженовским, абалакским, хадумским и доманиковым продуктивным отложениям	подпункт 21 пункта 1 статьи 342 Кодекса
1090-кондиционных руд олова, добываемых на участках недр, расположенных полностью или частично на территории Дальневосточного федерального округа	подпункт 17 пункта 1 статьи 342 Кодекса (на период с 01.01.2013 по 31.12.2017 включительно)
2000-с применением коэффициента 0,7	последний абзац пункта 2 статьи 342 Кодекса
3000-освобождение от уплаты налога в соответствии с международными договорами Российской Федерации	статья 7 Кодекса
4000-без применения коэффициента 0,7	пункт 2 статьи 342 Кодекса, за исключением последнего абзаца
2001-сверхвязкой нефти, добываемой из участков недр, содержащих нефть вязкостью более 200 мПа x с и менее 10 000 мПа x с (в пластовых условиях)	подпункт 1 пункта 4 статьи 342.5 Кодекса
2002-нефти на участках недр, расположенных полностью или частично в границах Республики Саха (Якутия), Иркутской области, Красноярского края	подпункт 2 пункта 4 статьи 342.5 Кодекса
2003-нефти на участках недр, расположенных севернее Северного полярного круга полностью или частично в границах внутренних морских вод и территориального моря, на континентальном шельфе Российской Федерации	подпункт 3 пункта 4 статьи 342.5 Кодекса
2004-нефти на участках недр, расположенных полностью или частично в Азовском и Каспийском морях	подпункт 4 пункта 4 статьи 342.5 Кодекса
2005-нефти на участках недр, расположенных полностью или частично на территории Ненецкого автономного округа, полуострове Ямал в Ямало-Ненецком автономном округе	подпункт 5 пункта 4 статьи 342.5 Кодекса
2006-нефти на участках недр, расположенных полностью или частично в Черном море	подпункт 6 пункта 4 статьи 342.5 Кодекса
2007-нефти на участках недр, расположенных полностью или частично в Охотском море	подпункт 7 пункта 4 статьи 342.5 Кодекса
2008-нефти на участках недр, расположенных полностью или частично севернее 65 градуса северной широты полностью или частично в границах Ямало-Ненецкого автономного округа, за исключением участков недр, расположенных полностью или частично на территории полуострова Ямал в границах Ямало-Ненецкого автономного округа	подпункт 8 пункта 4 статьи 342.5 Кодекса
2009-нефти на участках недр, расположенных полностью  или частично в Азовском море. Основание: подпункт 9 пункта 4 ст. 342.5 Кодекса
2010-нефти на участках недр, расположенных полностью  или частично в Каспийском море. Основание: подпункт 9 пункта 4 ст. 342.5 Кодекса
4001-сверхвязкой нефти, добываемой из участков недр, содержащих нефть вязкостью более 200 мПа x с и менее 10 000 мПа x с (в пластовых условиях)	подпункт 1 пункта 4 статьи 342.5 Кодекса
4002-нефти на участках недр, расположенных полностью или частично в границах Республики Саха (Якутия), Иркутской области, Красноярского края	подпункт 2 пункта 4 статьи 342.5 Кодекса
4003-нефти на участках недр, расположенных севернее Северного полярного круга полностью или частично в границах внутренних морских вод и территориального моря, на континентальном шельфе Российской Федерации	подпункт 3 пункта 4 статьи 342.5 Кодекса
4004-нефти на участках недр, расположенных полностью или частично в Азовском и Каспийском морях	подпункт 4 пункта 4 статьи 342.5 Кодекса
4005-нефти на участках недр, расположенных полностью или частично на территории Ненецкого автономного округа, полуострове Ямал в Ямало-Ненецком автономном округе	подпункт 5 пункта 4 статьи 342.5 Кодекса
4006-нефти на участках недр, расположенных полностью или частично в Черном море	подпункт 6 пункта 4 статьи 342.5 Кодекса
4007-нефти на участках недр, расположенных полностью или частично в Охотском море	подпункт 7 пункта 4 статьи 342.5 Кодекса
4008-нефти на участках недр, расположенных полностью или частично севернее 65 градуса северной широты полностью или частично в границах Ямало-Ненецкого автономного округа, за исключением участков недр, расположенных полностью или частично на территории полуострова Ямал в границах Ямало-Ненецкого автономного округа	подпункт 8 пункта 4 статьи 342.5 Кодекса
4009-нефти на участках недр, расположенных полностью  или частично в Азовском море. Основание: подпункт 9 пункта 4 ст. 342.5 Кодекса
4010-нефти на участках недр, расположенных полностью  или частично в Каспийском море. Основание: подпункт 9 пункта 4 ст. 342.5 Кодекса
6000-с применением коэффициента 0,7 и с учетом налогового вычета	последний абзац пункта 2 статьи 342 Кодекса и пункт 1 статьи 343.1 Кодекса
6001-с учетом налогового вычета	пункт 1 статьи 343.1 Кодекса
6100-с применением коэффициента 0,7 и без учета налогового вычета	последний абзац пункта 2 статьи 342 Кодекса и пункт 1 статьи 343.1 Кодекса
6101-без учета налогового вычета	пункт 1 статьи 343.1 Кодекса
7000-30% при добыче полезных ископаемых на месторождениях, расположенных полностью в Азовском море или на 50 и более процентов своей площади в Балтийском море	подпункт 1 пункта 6 статьи 338 и подпункт 1 пункта 2.1 статьи 342 Кодекса (до истечения 60 календарных месяцев, начинающихся с месяца, следующего за месяцем, на который приходится дата начала промышленной добычи углеводородного сырья на новом морском месторождении углеводородного сырья, но не позднее 31.03.2022)
7001-15% при добыче полезных ископаемых на месторождениях, расположенных на 50 и более процентов своей площади в Черном море (глубина до 100 метров включительно), Печорском, Белом или Японском море, южной части Охотского моря (южнее 55 градуса северной широты) либо в российской части (российском секторе) дна Каспийского моря	подпункт 2 пункта 6 статьи 338 и подпункт 2 пункта 2.1 статьи 342 Кодекса (до истечения 84 календарных месяцев, начинающихся с месяца, следующего за месяцем, на который приходится дата начала промышленной добычи углеводородного сырья на новом морском месторождении углеводородного сырья, но не позднее 31.03.2032)
7002-10% при добыче полезных ископаемых (за исключением газа природного горючего) на месторождениях, расположенных на 50 и более процентов своей площади в Черном море (глубина более 100 метров), северной части Охотского моря (на 55 градусе северной широты или севернее этой широты), южной части Баренцева моря (южнее 72 градуса северной широты)	подпункт 3 пункта 6 статьи 338 и подпункт 3 пункта 2.1 статьи 342 Кодекса (до истечения 120 календарных месяцев, начинающихся с месяца, следующего за месяцем, на который приходится дата начала промышленной добычи углеводородного сырья на новом морском месторождении углеводородного сырья, но не позднее 31.03.2037)
7003-5% при добыче полезных ископаемых (за исключением газа природного горючего) на месторождениях, расположенных на 50 и более процентов своей площади в Карском море, северной части Баренцева моря (на 72 градусе северной широты или севернее этой широты), восточной Арктике (море Лаптевых, Восточно-Сибирском море, Чукотском море и Беринговом море)	подпункт 4 пункта 6 статьи 338 и подпункт 4 пункта 2.1 статьи 342 Кодекса (до истечения 180 календарных месяцев, начинающихся с месяца, следующего за месяцем, на который приходится дата начала промышленной добычи углеводородного сырья на новом морском месторождении углеводородного сырья, но не позднее 31.03.2042)
7004-4,5% при добыче полезных ископаемых (за исключением газа природного горючего) на месторождениях, расположенных на 50 и более процентов своей площади в Карском море, северной части Баренцева моря (на 72 градусе северной широты или севернее этой широты), восточной Арктике (море Лаптевых, Восточно-Сибирском море, Чукотском море и Беринговом море), организациями, не имеющими право на экспорт сжиженного природного газа, произведенного из газа природного горючего, добытого на новых морских месторождениях углеводородного сырья, на мировые рынки	подпункт 4 пункта 6 статьи 338 и подпункт 4 пункта 2.1 статьи 342 Кодекса (до истечения 180 календарных месяцев, начинающихся с месяца, следующего за месяцем, на который приходится дата начала промышленной добычи углеводородного сырья на новом морском месторождении углеводородного сырья, но не позднее 31.03.2042)
7005-1,3% при добыче газа природного горючего на месторождениях, расположенных на 50 и более процентов своей площади в Черном море (глубина более 100 метров), северной части Охотского моря (на 55 градусе северной широты или севернее этой широты), южной части Баренцева моря (южнее 72 градуса северной широты)	подпункт 3 пункта 6 статьи 338 и подпункт 5 пункта 2.1 статьи 342 Кодекса (до истечения 120 календарных месяцев, начинающихся с месяца, следующего за месяцем, на который приходится дата начала промышленной добычи углеводородного сырья на новом морском месторождении углеводородного сырья, но не позднее 31.03.2037)
7006-1% при добыче газа природного горючего на месторождениях, расположенных на 50 и более процентов своей площади в Карском море, северной части Баренцева моря (на 72 градусе северной широты или севернее этой широты), восточной Арктике (море Лаптевых, Восточно-Сибирском море, Чукотском море и Беринговом море)	подпункт 4 пункта 6 статьи 338 и подпункт 6 пункта 2.1 статьи 342 Кодекса (до истечения 180 календарных месяцев, начинающихся с месяца, следующего за месяцем, на который приходится дата начала промышленной добычи углеводородного сырья на новом морском месторождении углеводородного сырья, но не позднее 31.03.2042)";
        #endregion



        /// <summary>
        /// Parameterless constructor; the form's setup happens in the overridden init and load
        /// hooks, not here.
        /// </summary>
        public NoNdpi504() {
            
        }


        /// <summary>
        /// Panels of type PanelMul write their own tags through procTags with this form and the
        /// shared log; any other element is written by the base class.
        /// </summary>
        public override void processTags(XmlTextWriter w, UIElement ui) {
            PanelMul p = ui as PanelMul;
            if (p != null) p.procTags(w, this, sbResLog, "");
            else base.processTags(w, ui);
        }


        /// <summary>
        /// Builds the KBK reference text for this form; the literal holds one "code-description"
        /// entry per line, with spaces inside the codes.
        /// </summary>
        protected override string getKbkListOneLine() {
            string ss = @"
000 0 00 00000 00 0000 000-Попутный газ
182 1 07 01011 01 1000 110-Нефть
182 1 07 01012 01 1000 110-Газ горючий природный из всех видов месторождений углеводородного сырья
182 1 07 01013 01 1000 110-Газовый конденсат из всех видов месторождений углеводородного сырья
182 1 07 01020 01 1000 110-Налог на добычу общераспространенных полезных ископаемых
182 1 07 01030 01 1000 110-Налог на добычу прочих полезных ископаемых
182 1 07 01040 01 1000 110-Налог на добычу полез.ископ.на континент.шельфе РФ,в исключ.эк.зоне,за предел.РФ
182 1 07 01050 01 1000 110-Налог на добычу полезных ископаемых в виде природных алмазов
182 1 07 01060 01 1000 110-Налог на добычу полезных ископаемых в виде угля
182 1 07 01070 01 1000 110-Налог на добычу полезных ископаемых, уплаченный участниками ОЭЗ в Магаданской обл.
182 1 07 02010 01 1000 110-Регуляр.плат.за доб.полез.иск.при вып.согл.о разделе углевод.сырья(газ гор.прир)
182 1 07 02020 01 1000 110-Регул.плат.за доб.полез.иск.при вып.согл.о разделе углев.сырья(искл.газ гор.пр.)
182 1 07 02030 01 1000 110-Регул.плат.за доб.п.ископ.на конт.шельфе,в иск.ЭЗ,за тер.РФ при сог.о разд.прод.
182 1 09 03021 03 1000 110-Платежи за добычу общераспространенных полезных ископаемых
182 1 09 03021 04 1000 110-Платежи за добычу общераспространенных полезных ископаемых, мобилизуемые на территориях городских ок
182 1 09 03021 05 1000 110-Платежи за добычу общераспространенных полезных ископаемых, мобилизуемые на территориях муниц.районо
182 1 09 03022 01 1000 110-Платежи за добычу углеводородного сырья
182 1 09 03023 01 1000 110-Платежи за добычу подземных вод
182 1 09 03024 01 1000 110-Платежи за добычу полезных ископаемых из уникальных месторождений и групп месторождений федер.назнач
182 1 09 03025 01 1000 110-Платежи за добычу других полезных ископаемых
";
            // Splitting on both '\r' and '\n' with RemoveEmptyEntries drops the leading and
            // trailing blank lines of the literal, so only the entries remain.
            string[] sarr = ss.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, string> map = PanelReference.getMapFromRefArray(sarr);
            List<string> lstPrepare = new List<string>();
            foreach (KeyValuePair<string, string> kvp in map) {
                // Spaces are removed from each key so codes match the compact form used in the
                // fields, e.g. "182 1 07 01011 01 1000 110" becomes "18210701011011000110".
                string kod = kvp.Key.Replace(" ", "");
                lstPrepare.Add(kod + "-" + kvp.Value);
            }
            sarr = lstPrepare.ToArray();
            // The entries are rejoined with CRLF, giving the same one-entry-per-line layout the
            // literal had, but with compact codes.
            return string.Join("\r\n", sarr);
        }



        /// <summary>
        /// Format version written by this form; checkImportingFormat accepts imports whose minor
        /// number is 4 or higher.
        /// </summary>
        protected override string getVersForm() {
            return "5.04";
        }

        protected override string getFilePrefix() {
            return "NO_NDPI";
        }

        protected override string getMainNodeName() {
            return "НДПИ";
        }

        /// <summary>
        /// After the base sets up a child panel, its reference is cleared and it is marked as
        /// included, so children start active with no fixed reference.
        /// </summary>
        protected override void setInitialDataToChild(PanelMul c, string nameRef) {
            base.setInitialDataToChild(c, nameRef);
            c.Ref = null;
            c.Excluded = false;
        }
        /// <summary>
        /// Returning false tells the base not to complain when a child panel is not found.
        /// </summary>
        protected override bool isCryWhenChildNotFound() {
            return false;
        }

        /// <summary>
        /// Called before a picker opens. For KBK and OKTMO fields of sections 2–5 and 7 it replaces
        /// the picker's reference with one built from section 1; a non-null return is the warning
        /// text, and null means the dynamic list is ready.
        /// </summary>
        public override string beforeRefPressed(TextBox1 tbTarget) {
            string warnTpl = "Не выбрано ни одного {0} в разделе 1, либо там выбраны только КБК, не допустимые для ДАННОГО раздела, либо все допустимые пары КБК+ОКТМО уже использованы (в этом случае добавьте новый блок в разделе 1)!";
            // The template is filled with "КБК" or "ОКТМО"; it appears when section 1 gives no
            // usable value for this section.
            if (kbkList.Contains(tbTarget.Id)) {
                string strKbkList = getKbkFromRazdel1(tbTarget);
                if (string.IsNullOrWhiteSpace(strKbkList)) return string.Format(warnTpl, "КБК");
                else {
                    // All KBK pickers share the single "kbk_dinamic" entry, which is rebuilt on
                    // each press, so the list always reflects the current section 1 and the
                    // target's section digit.
                    setOrUpdateByKey(strKbkList, "kbk_dinamic", tbTarget);
                    return null;
                }
            }
            else if (oktmoList.Contains(tbTarget.Id)) {
                string strOktmoList = getOktmoFromRazdel1(tbTarget);
                if (string.IsNullOrWhiteSpace(strOktmoList)) return string.Format(warnTpl, "ОКТМО");
                else {
                    setOrUpdateByKey(strOktmoList, "oktmo_dinamic", tbTarget);
                    return null;
                }
            }
            return base.beforeRefPressed(tbTarget);
        }

        /// <summary>
        /// Stores the built list under the given key in mapRefsLocal, replacing any earlier list,
        /// and points the target box's RefText at that key so the picker reads it.
        /// </summary>
        private void setOrUpdateByKey(string kbk_list, string kbk_key, TextBox1 tbTarget) {
            if (mapRefsLocal.ContainsKey(kbk_key)) {
                mapRefsLocal[kbk_key] = kbk_list;
            }
            else mapRefsLocal.Add(kbk_key, kbk_list);
            tbTarget.RefText = kbk_key;
        }

        /// <summary>
        /// Unfiltered form: every section 1 pair that has a KBK or an OKTMO, whatever its section.
        /// </summary>
        private List<generic_nbo_oktmo_kbk.StructKbkOktmo> getKbkOktmoPairs() {
            return getKbkOktmoPairs(null);
        }
        /// <summary>
        /// Collects section 1 pairs from the second tab's "parentOktmoMul" panels. A section digit
        /// that has an entry in mapFilter keeps only pairs whose KBK is allowed for that section;
        /// null or an unknown digit keeps all of them.
        /// </summary>
        private List<generic_nbo_oktmo_kbk.StructKbkOktmo> getKbkOktmoPairs(string razdNomer) {
            List<generic_nbo_oktmo_kbk.StructKbkOktmo> res = new List<generic_nbo_oktmo_kbk.StructKbkOktmo>();
            // tab1.Items[1] must be the section 1 tab; the cast gives null if that item is not a
            // TabItem.
            FrameworkElement p = getMainElementOfTabItem(tab1.Items[1] as TabItem);
            var panelsOfOktmoIds = findPanelMulById(p, "parentOktmoMul");
            foreach (PanelMul pMul in panelsOfOktmoIds) {
                var pair1 = getOnePair(pMul, razdNomer);
                if (pair1 != null) {
                    res.Add(pair1);
                }
            }   
            return res;
        }

        /// <summary>
        /// Reads one pair from a section 1 panel. It returns null when both KBK and OKTMO are
        /// blank, or when a filter applies and the KBK is not in the section's allowed list.
        /// </summary>
        private generic_nbo_oktmo_kbk.StructKbkOktmo getOnePair(PanelMul p, string razdNomer) {
            string kbk = findAtribValueById(p, "tbKbk");
            string oktmo = findAtribValueById(p, "tbOktmo1");
            if (string.IsNullOrWhiteSpace(kbk) && string.IsNullOrWhiteSpace(oktmo)) return null;
            else {
                var subList = getKbkSubListByRazdelNumber(razdNomer);
                // A panel with an OKTMO but a blank KBK passes only when there is no filter,
                // because an empty KBK does not match any filtered code.
                if (subList == null || subList.Contains(kbk)) {
                    TextBox1 tbNalPu = findTextBoxById(p, ID_NAL_PU);
                    return new generic_nbo_oktmo_kbk.StructKbkOktmo(kbk, oktmo, p, tbNalPu);
                }
                else return null;
            }
        }
        
        /// <summary>
        /// Maps a section digit to its allowed KBK codes through mapFilter; null means "no
        /// restriction" to callers such as getOnePair. Note that checkKbkMatchToRazdel indexes this
        /// result directly.
        /// </summary>
        private List<string> getKbkSubListByRazdelNumber(string razdNomer) {
            if (razdNomer != null && mapFilter.ContainsKey(razdNomer)) {
                var mapAllKbk = PanelReference.getMapFromRefName("kbkrefauto");
                return getKbkListFromMap(mapAllKbk, mapFilter[razdNomer]);
            }
            else return null;
        }
        
        /// <summary>
        /// Returns the keys found at the listed positions while walking the map. For example,
        /// positions {1, 6} pick the 2nd and 7th keys; a position past the end adds nothing.
        /// </summary>
        private List<string> getKbkListFromMap(Dictionary<string, string> mapAllKbk, List<int> listSubIndices) {
            List<string> listFilteredKbk = new List<string>();
            int i = 0;
            foreach (var item in mapAllKbk) {
                if (listSubIndices.Contains(i)) listFilteredKbk.Add(item.Key);
                ++i;
            }
            return listFilteredKbk;
        }


        /// <summary>
        /// OKTMO picker list for the target's section, with descriptions looked up in the
        /// "ОКТМОabn" reference.
        /// </summary>
        private string getOktmoFromRazdel1(TextBox1 tbTarget) {
            return getKbkOrOktmoCommon(tbTarget, "ОКТМОabn", (st) => { return st.oktmo; });
        }

        /// <summary>
        /// KBK picker list for the target's section, with descriptions looked up in "kbkrefauto".
        /// </summary>
        private string getKbkFromRazdel1(TextBox1 tbTarget) {
            return getKbkOrOktmoCommon(tbTarget, "kbkrefauto", (st) => { return st.kbk; });
        }

        /// <summary>
        /// Builds reference text of the form "value-description", one entry per line, from the
        /// section 1 pairs that are allowed for the target's section. getVal chooses whether the
        /// KBK or the OKTMO of each pair is used.
        /// </summary>
        private string getKbkOrOktmoCommon(TextBox1 tbTarget, string refNameForRightSide, Func<generic_nbo_oktmo_kbk.StructKbkOktmo, string> getVal) {
            WpfFormsLib.classes.IElement[] res = findElementsById(tbTarget.Id);
            // The section digit is the last character of the field id, e.g. "oktmo5" gives "5",
            // which then selects the filter in mapFilter.
            string strDigit = tbTarget.Id[tbTarget.Id.Length - 1].ToString();
            List<generic_nbo_oktmo_kbk.StructKbkOktmo> kbksOktmos = getKbkOktmoPairs(strDigit);
            var mapKbk = PanelReference.getMapFromRefName(refNameForRightSide);
            List<string> listRes = new List<string>();
            foreach (generic_nbo_oktmo_kbk.StructKbkOktmo sKbkOktmo in kbksOktmos) {
                string kbkVal = getVal(sKbkOktmo);
                if (!string.IsNullOrWhiteSpace(kbkVal)) {
                    string value = "<не найдено>";
                    // Values missing from the reference, or a missing reference, get "<не
                    // найдено>" as their description instead of failing.
                    if (mapKbk != null && mapKbk.ContainsKey(kbkVal)) value = mapKbk[kbkVal];
                    string resVal = kbkVal + "-" + value;
                    // Pairs that share a KBK (or an OKTMO) would give the same line, so repeats
                    // are skipped; two pairs with KBK X and different OKTMOs give one KBK line.
                    if (!listRes.Contains(resVal)) listRes.Add(resVal);
                }
            }
            // Null, not an empty string, signals beforeRefPressed to show its warning.
            if (listRes.Count == 0) return null;
            return string.Join("\r\n", listRes.ToArray());
        }

        
        /// <summary>
        /// Overrides the base req hook with no action for this form.
        /// </summary>
        protected override void req(string id) {

        }

        /// <summary>
        /// Restricts some pickers to a subset of the offered lines, chosen by field id or, for unit
        /// fields, by tag name "ОКЕИ"; other fields use the base filter.
        /// </summary>
        public override string[] filterRef(string[] sarr1, TextBox1 cbr) {
            if (cbr.Id == "КодДПИ31") {
                // Field "КодДПИ31" may only take the codes 03200 and 03300.
                return filterByRequisit(sarr1, new[] { "03200", "03300" });
            }
            else if (cbr.Id == "КодДПИ41") {
                // Field "КодДПИ41" is limited to four codes; 03100, 03200 and 03300 are also the
                // codes getSumFromOktmoPanel counts for section 4.
                return filterByRequisit(sarr1, "03100,03200,03300,03401".Split(','));
            }
            else if (cbr.Id == "kod_dpi_71") {
                return filterByRequisit(sarr1, "01100,01150,01300,01350".Split(','));
            }
            else if (cbr.TagName != null && cbr.TagName == "ОКЕИ") {
                // For "ОКЕИ" fields filterByRequisit1 is called with false and the three unit
                // codes; its exact matching is defined in the base.
                return filterByRequisit1(sarr1, false, "383,384,385".Split(','));
            }
            else
                return base.filterRef(sarr1, cbr);
        }
        /// <summary>
        /// Recalculation: the base runs first, then every section panel is visited, and section 5
        /// panels recompute their field "140".
        /// </summary>
        protected override void calc1() {
            base.calc1();
            processRazdels(p => {
                if (p.Id == "razdel5") calcRazdel5(p);
                if (p.Id == "razdel7") calcRazdel7(p);
            });
        }

        /// <summary>
        /// Sets field "140" of a section 5 copy. Codes in "КодОснов" starting with "1" are left
        /// out, the remaining "КолПИНал" amounts are summed and the sum is multiplied by the rate
        /// in field "070".
        /// </summary>
        private void calcRazdel5(PanelMul pRazdel5) {
            // Excluded copies are left untouched, including their "140" value.
            if (pRazdel5.Excluded) return;
            TextBox1 tbAllSummResult = pRazdel5.findTextBoxById("140");
            // The result is cleared first through setTextIfAC, so if the rate is not a number the
            // field stays empty instead of keeping an old total.
            tbAllSummResult.setTextIfAC("");
            TextBox1 tbNalogRate = pRazdel5.findTextBoxById("070");
            // Both the rate must parse as a number and the result box's AC flag must be set;
            // otherwise the cleared field is left as it is.
            if (tbNalogRate.IsDouble && tbAllSummResult.AC) {
                var lst = pRazdel5.findPanelsByTagName("КолПИНалОсн");
                double dblSummSub = 0;
                foreach (PanelMul panelNorma in lst) {
                    string kodOsnov = panelNorma.findTextBoxValueTrimmed("КодОснов");
                    // Blank codes are skipped, and so are codes starting with "1", e.g. 1010 or
                    // 1090; codes such as 2000, 4000 or 7001 count.
                    if (string.IsNullOrWhiteSpace(kodOsnov)) continue;
                    if (kodOsnov.StartsWith("1")) continue;
                    TextBox1 tbNormaTotal = panelNorma.findTextBoxById("КолПИНал");
                    // A count that does not parse as a number is skipped rather than treated as
                    // zero or reported.
                    if (!tbNormaTotal.IsDouble) continue;
                    dblSummSub += tbNormaTotal.getDouble();
                }
                double dblRate = tbNalogRate.getDouble();
                // Example: rows (2000, 10), (1010, 5) and (4000, 3) with a rate of 2 give (10 + 3)
                // × 2 = 26, written as "26".
                dblSummSub *= dblRate;
                string strSummSub = getStringFromDouble(dblSummSub);
                tbAllSummResult.setTextIfAC(strSummSub);
            }
        }
        /// <summary>
        /// Section 7 copies are visited by calc1 but this method changes nothing.
        /// </summary>
        private void calcRazdel7(PanelMul p) {
        }

        /// <summary>
        /// For each complete section 1 pair, adds up the amounts of every section copy whose KBK
        /// equals the pair's KBK and whose OKTMO panels match its OKTMO, and writes the total into
        /// the pair's NalPu box.
        /// </summary>
        private void calcRazdel1() {
            var mapPairs = getKbkOktmoPairs();
            // Pairs get running numbers from 100 in their order on the page; the total written
            // later replaces that number in the same box.
            int nstr = 100;
            foreach (var pair1 in mapPairs) {
                if (pair1.isNotFull) continue;
                pair1.NalPu.Text = nstr.ToString();
                ++nstr;
                double sum2 = getSumFromPair(pair1, "2");
                double sum3 = getSumFromPair(pair1, "3");
                double sum4 = getSumFromPair(pair1, "4");
                double sum5 = getSumFromPair(pair1, "5");
                double sum7 = getSumFromPair(pair1, "7");
                double sumAll = 0;
                sumAll += sum2;
                sumAll += sum3;
                sumAll += sum4;
                sumAll += sum5;
                sumAll += sum7;
                // The total is written with the invariant culture, e.g. 1500.5 gives "1500.5".
                pair1.NalPu.Text = getStringFromDouble(sumAll);
            }
        }

        /// <summary>
        /// Total for one pair within one section: all copies of that section with the pair's KBK,
        /// each summed over its OKTMO panels that carry the pair's OKTMO.
        /// </summary>
        private double getSumFromPair(generic_nbo_oktmo_kbk.StructKbkOktmo pair1, string razdNum) {
            var panels = getRazdelsByKbk(pair1.kbk, razdNum);
            double dblRes = 0;
            foreach (PanelMul p in panels) {
                double dblOktmo = getSumByOktmo(p, pair1.oktmo, razdNum);
                dblRes += dblOktmo;
            }
            return dblRes;
        }
        /// <summary>
        /// Parses with the current culture; a blank or unparsable text counts as 0, so a bad field
        /// makes a sum smaller without raising an error.
        /// </summary>
        private double getDoubleFromString(string s) {
            if (string.IsNullOrWhiteSpace(s)) return 0;
            double dblRes;
            if (double.TryParse(s, out dblRes)) return dblRes;
            else return 0;
        }

        /// <summary>
        /// Formats with the invariant culture, so the decimal separator is always a dot whatever
        /// the user's locale.
        /// </summary>
        private string getStringFromDouble(double d) {
            return d.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Returns the panels that hold the section's OKTMO field. Sections 4 and 7 keep it on the
        /// section panel itself; the other sections have nested "panelOktmo&lt;digit&gt;" panels.
        /// </summary>
        private PanelMul[] getPanelsWithOktmoFromPanelKbk(PanelMul panParentKbk, string razdNum) {
            string id = "panelOktmo" + razdNum;
            PanelMul[] arrPans;
            if (razdNum == "4" || razdNum == "7") {//тут панели типа razdel4, razdel7
                arrPans = new PanelMul[] { panParentKbk };
            }
            else arrPans = findPanelMulById(panParentKbk, id);
            return arrPans;
        }

        /// <summary>
        /// Sums getSumFromOktmoPanel over the OKTMO panels whose "oktmo&lt;digit&gt;" text equals
        /// the given OKTMO exactly; the comparison is case- and space-sensitive, and no match gives
        /// 0.
        /// </summary>
        private double getSumByOktmo(PanelMul panParentKbk, string oktmo, string razdNum) {
            PanelMul[] panels = getPanelsWithOktmoFromPanelKbk(panParentKbk, razdNum);
            List<double> allOktmos = new List<double>();
            string idTbOktmo = "oktmo" + razdNum;
            foreach (PanelMul p in panels) {
                TextBox1 tbOktmo = p.findTextBoxById(idTbOktmo);
                if (tbOktmo.Text == oktmo) {
                    double sum = getSumFromOktmoPanel(panParentKbk, p, razdNum);
                    allOktmos.Add(sum);
                }
            }
            double result = 0;
            foreach (double l in allOktmos) {
                result += l;
            }
            return result;
        }

        /// <summary>
        /// Picks the amount field for one OKTMO panel according to the section. Any digit other
        /// than 2, 3, 4, 5 or 7 throws ArgumentOutOfRangeException.
        /// </summary>
        private double getSumFromOktmoPanel(PanelMul panRazdel, PanelMul panOktmo, string razdNum) {
            if (razdNum == "2") {
                string s = panOktmo.findTextBoxValueTrimmed("НалУпл2");
                return getDoubleFromString(s);
            }
            else if (razdNum == "3") {
                // Section 3 reads "НалИсчисл3" from the section panel, not from the OKTMO panel,
                // so each matching OKTMO panel adds the same section value.
                string s = panRazdel.findTextBoxValueTrimmed("НалИсчисл3");
                return getDoubleFromString(s);
            }
            else if (razdNum == "4") {
                // Section 4 counts only when the section's "КодДПИ41" is 03100, 03200 or 03300;
                // any other code, including 03401, contributes 0.
                string s110 = get110valFromRazd4(panRazdel);
                List<string> want110 = new List<string>("03100,03200,03300".Split(','));
                if (want110.Contains(s110)) {
                    var sNumExist = panOktmo.findTextBoxValueTrimmed("НалИсчисл4");
                    var sDescExist = panOktmo.findTextBoxValueTrimmed("4.150");
                    // A non-blank "4.150" takes the place of "НалИсчисл4"; if it is blank the
                    // computed amount is used.
                    var sum1 = string.IsNullOrWhiteSpace(sDescExist) ? sNumExist : sDescExist;
                    return getDoubleFromString(sum1);
                }
                return 0;
            }
            else if (razdNum == "5") {
                string s110 = get110valFromRazd5(panRazdel);
                // Section 5 contributes 0 for codes 03400 and 03401 and for the seven codes in the
                // next list; every other code counts.
                if (s110 == "03400" || s110 == "03401") return 0;
                List<string> unWantedList = new List<string>("03100,03200,03300,01100,01150,01300,01350".Split(','));
                if (unWantedList.Contains(s110)) return 0;
                var sNumExist = panRazdel.findTextBoxValueTrimmed("НалИсчисл5");
                var sDescExist = panRazdel.findTextBoxValueTrimmed("5.160");
                // Same choice as section 4: a non-blank "5.160" replaces "НалИсчисл5".
                var sum1 = string.IsNullOrWhiteSpace(sDescExist) ? sNumExist : sDescExist;
                return getDoubleFromString(sum1);
            }
            else if (razdNum == "7") {
                var sPu = panOktmo.findTextBoxValueTrimmed("ИсчислУчУг7");
                var sDescExist = panOktmo.findTextBoxValueTrimmed("7.150");
                // Section 7 prefers a non-blank "7.150" over "ИсчислУчУг7".
                string resStr= string.IsNullOrWhiteSpace(sDescExist) ? sPu : sDescExist;
                return getDoubleFromString(resStr);
            }
            else
                throw new ArgumentOutOfRangeException("razdNum");
        }
        /// <summary>
        /// Reads the mineral code of a section 5 panel from field "5.110", trimmed.
        /// </summary>
        private string get110valFromRazd5(PanelMul p) {
            return p.findTextBoxValueTrimmed("5.110");
        }
        /// <summary>
        /// Reads the mineral code of a section 4 panel from field "КодДПИ41", trimmed.
        /// </summary>
        private string get110valFromRazd4(PanelMul p) {
            return p.findTextBoxValueTrimmed("КодДПИ41");
        }
        /// <summary>
        /// Section panel id for a digit, e.g. "5" gives "razdel5"; the KBK and OKTMO helpers below
        /// follow the same pattern.
        /// </summary>
        private string getNameRazdel(string num) {
            return "razdel" + num;
        }
        private string getNameKbk(string num) {
            return "kbk" + num;
        }
        private string getNameOktmo(string num) {
            return "oktmo" + num;
        }
        /// <summary>
        /// Collects every section panel with id "razdel&lt;digit&gt;" whose KBK attribute equals
        /// the given KBK exactly, in the order processRazdels visits them.
        /// </summary>
        private PanelMul[] getRazdelsByKbk(string kbk, string razdNum) {
            string razdId = getNameRazdel(razdNum);
            string kbkId = getNameKbk(razdNum);
            List<PanelMul> res = new List<PanelMul>();
            processRazdels((p) => {
                // Panels without an id are skipped before comparing ids.
                if (p.Id == null) return;
                if (p.Id == razdId) {
                    string s = findAtribValueById(p, kbkId);
                    if (s == kbk) {
                        res.Add(p);
                    }
                }
            });
            return res.ToArray();
        }
        /// <summary>
        /// After a KBK or OKTMO is picked in a section copy, compares the copy's KBK+OKTMO with
        /// every other copy of the same section and restores the old value if the combination is
        /// already used.
        /// </summary>
        protected override void afterRefPressed(TextBox1 cbr, System.Windows.Controls.Button btn,
            string val, string valOld, string[] sarr) {
            if (pairFieldIds.Contains(cbr.Id)) {
                // The section digit is the last character of the field id, e.g. "kbk5" gives "5".
                string numStr = cbr.Id.Substring(cbr.Id.Length - 1, 1);
                PanelMul pClone = getParentalRootPanelMul(cbr);
                if (pClone != null) {
                    string kbk = pClone.findTextBoxValueTrimmed("kbk" + numStr);
                    string oktmo = pClone.findTextBoxValueTrimmed("oktmo" + numStr);
                    // The check runs only when both fields of this copy are filled; a half-filled
                    // copy cannot clash yet.
                    if (!string.IsNullOrWhiteSpace(kbk) && !string.IsNullOrWhiteSpace(oktmo)) {
                        var panels = getRazdelsById("razdel" + numStr);
                        foreach (var p in panels) {
                            if (p == pClone) continue;
                            string kbk1 = p.findTextBoxValueTrimmed("kbk" + numStr);
                            string oktmo1 = p.findTextBoxValueTrimmed("oktmo" + numStr);
                            if (!string.IsNullOrWhiteSpace(kbk1) && !string.IsNullOrWhiteSpace(oktmo1)) {
                                // Values are compared as concatenated strings, e.g. KBK "A" +
                                // OKTMO "1" against "A" + "1". The old value is restored once per
                                // clashing copy and a message is shown each time.
                                if (kbk + oktmo == kbk1 + oktmo1) {
                                    cbr.Text = valOld;
                                    engineLib.tell("Такое сочетание КБК и ОКТМО уже есть на одном из клонированных разделов !");
                                }
                            }
                        }
                    }
                }
            }
            else
                base.afterRefPressed(cbr, btn, val, valOld, sarr);
        }

        /// <summary>
        /// Fills one section 7 tab from its XML node: first the root panel's values and states,
        /// then three single sub-blocks, each with its own repeating rows.
        /// </summary>
        private void runPage7(TabItem t, XmlNode n) {
            PanelMul panelMain = getMainElementOfTabItem(t) as PanelMul;
            var panelRoot = panelMain.findPanelById("idRoot");
            panelRoot.setValsWithStates(n, setValueAndStateToAtrib);

            runPage7Sub(panelMain, n, "ДанДПИУг", "ДанДПИУгУч");
            runPage7Sub(panelMain, n, "РасчНалУпл", "РасхОТПер");
            runPage7Sub(panelMain, n, "РасчНалВыч", "РасчНалВычПер");
        }

        /// <summary>
        /// Fills an optional single child node and clones its repeating child panel once per
        /// matching node. The i-th clone takes the i-th node, so xmlClonePanelsFromNodesList must
        /// return clones in node order.
        /// </summary>
        private void runPage7Sub(PanelMul pMain, XmlNode n, string strSubnodeOne, string strSubnodeMany) {
            var nodeOne = n.SelectSingleNode(strSubnodeOne);
            // A missing single node leaves the panel untouched, so its repeating rows are not
            // created either.
            if (nodeOne != null) {
                PanelMul panelOne = pMain.findPanelByTagName(strSubnodeOne);
                setValuesToPanelWithStates(panelOne, nodeOne);
                var nodesMany = nodeOne.SelectNodes(strSubnodeMany);
                var nextPanelOne = panelOne.findPanelByTagName(strSubnodeMany);
                var panels = xmlClonePanelsFromNodesList(nextPanelOne, nodesMany);
                for (int i5 = 0; i5 < panels.Count; i5++) {
                    setValuesToPanelWithStates(panels[i5], nodesMany[i5]);
                }
            }
        }
        
        /// <summary>
        /// Fills a section 6 tab. "СумРасхДПИОбщ" is loaded as is, and the optional "СумРасхДПИОтд"
        /// block sets its unit from the "ОКЕИ" attribute before cloning one "СумРасхДПИКод" panel
        /// per node.
        /// </summary>
        private void runPage6(TabItem t, XmlNode n) {
            PanelMul panelMain = getMainElementOfTabItem(t) as PanelMul;
            var nCommon = n.SelectSingleNode("СумРасхДПИОбщ");
            PanelMul panelOneCommon = panelMain.findPanelByTagName("СумРасхДПИОбщ");
            setValuesToPanelWithStates(panelOneCommon, nCommon);
            var nDpi = n.SelectSingleNode("СумРасхДПИОтд");
            if (nDpi != null) {
                PanelMul panelOne = panelMain.findPanelByTagName("СумРасхДПИОтд");
                var s = XmlUtils.ReadAttr(nDpi, "ОКЕИ");
                // A blank or missing "ОКЕИ" attribute leaves the panel's unit field as it was.
                if (!string.IsNullOrWhiteSpace(s)) panelOne.setValueToTextBoxByTagName("ОКЕИ", s);
                var nSumDpiCode = nDpi.SelectNodes("СумРасхДПИКод");
                PanelMul panelRoot6 = panelOne.findPanelByTagName("СумРасхДПИКод");
                var panels = xmlClonePanelsFromNodesList(panelRoot6, nSumDpiCode);
                for (int i5 = 0; i5 < panels.Count; i5++) {
                    setValuesToPanelWithStates(panels[i5], nSumDpiCode[i5]);
                }
            }
        }
        /// <summary>
        /// Fills a section 5 tab: root values, the single "РасчНалУпл" block, then one "КолПИУчНал"
        /// panel per node, each with its own nested "КолПИНалОсн" rows, so two levels of clones are
        /// made.
        /// </summary>
        private void runPage5(TabItem t, XmlNode n) {
            PanelMul panelMain = getMainElementOfTabItem(t) as PanelMul;
            var panelRoot = panelMain.findPanelById("idRoot");
            panelRoot.setValsWithStates(n, setValueAndStateToAtrib);

            var panelRazd5 = panelMain.findPanelByTagName("РасчНалУпл");
            var razd5 = n.SelectSingleNode("РасчНалУпл");
            setValuesToPanelWithStates(panelRazd5, razd5);
            var nCount5 = n.SelectNodes("КолПИУчНал");
            PanelMul panelRoot5 = panelMain.findPanelByTagName("КолПИУчНал");
            var panels = xmlClonePanelsFromNodesList(panelRoot5, nCount5);
            for (int i5 = 0; i5 < panels.Count; i5++) {
                setValuesToPanelWithStates(panels[i5], nCount5[i5]);
                var nCount5Osn = nCount5[i5].SelectNodes("КолПИНалОсн");
                PanelMul panelRoot5Osn = panels[i5].findPanelByTagName("КолПИНалОсн");
                var panels5Osn = xmlClonePanelsFromNodesList(panelRoot5Osn, nCount5Osn);
                for (int i5Osn = 0; i5Osn < panels5Osn.Count; i5Osn++) {
                    setValuesToPanelWithStates(panels5Osn[i5Osn], nCount5Osn[i5Osn]);
                }
            }
        }

        /// <summary>
        /// Clones the given tab once per child node with tag s and fills each clone with run1,
        /// matching tabs and nodes by index. If there are no such nodes the tab is left as it is.
        /// </summary>
        private void runByTag(XmlNode nNdpi, TabItem tab, string s, Action<TabItem, XmlNode> run1) {
            var nPis = nNdpi.SelectNodes(s);
            if (nPis.Count == 0) return;
            var clonedTabs = getClonedTabs(tab, nPis);
            for (int i = 0; i < clonedTabs.Count; i++) {
                run1(clonedTabs[i], nPis[i]);
                PanelMul panel = getMainElementOfTabItem(clonedTabs[i]) as PanelMul;
                // Clones that received data are marked as included, so calc1 and check treat them
                // as active sections.
                panel.Excluded = false;
            }
        }

        /// <summary>
        /// Fills a section 4 tab: the whole main panel from the node, then one "КолПИНалОсн" panel
        /// per node.
        /// </summary>
        private void runPage4(TabItem t, XmlNode n) {
            PanelMul panelMain = getMainElementOfTabItem(t) as PanelMul;
            setValuesToPanelWithStates(panelMain, n);

            var nodeIterator = n.SelectNodes("КолПИНалОсн");
            PanelMul panel = panelMain.findPanelByTagName("КолПИНалОсн");
            var panels = xmlClonePanelsFromNodesList(panel, nodeIterator);
            for (int i5 = 0; i5 < panels.Count; i5++) {
                setValuesToPanelWithStates(panels[i5], nodeIterator[i5]);
            }
        }

        /// <summary>
        /// Fills a section 3 tab with three nested levels: "ПокРасчНал", then "КолДПИЗал" inside
        /// each, then "КолДПИЗалОсн" inside those.
        /// </summary>
        private void runPage3(TabItem t, XmlNode n) {
            PanelMul panelMain = getMainElementOfTabItem(t) as PanelMul;
            var panelRoot = panelMain.findPanelById("idRoot");
            panelRoot.setValsWithStates(n, setValueAndStateToAtrib);

            var panel = panelMain.findPanelByTagName("ПокРасчНал");
            var panelsNabor = n.SelectNodes("ПокРасчНал");
            var panelList = xmlClonePanelsFromNodesList(panel, panelsNabor);
            // The loop runs over the XML node count, so it relies on the clone list having at
            // least as many entries as there are nodes.
            for (int i = 0; i < panelsNabor.Count; i++) {
                setValuesToPanelWithStates(panelList[i], panelsNabor[i]);
                PanelMul panel5 = panelList[i].findPanelByTagName("КолДПИЗал");
                var s1 = panelsNabor[i].SelectNodes("КолДПИЗал");
                var panelList1 = xmlClonePanelsFromNodesList(panel5, s1);
                for (int i1 = 0; i1 < s1.Count; i1++) {
                    setValuesToPanelWithStates(panelList1[i1], s1[i1]);
                    PanelMul panelOsn = panelList1[i1].findPanelByTagName("КолДПИЗалОсн");
                    var povtorsList = s1[i1].SelectNodes("КолДПИЗалОсн");
                    var panelList2 = xmlClonePanelsFromNodesList(panelOsn, povtorsList);
                    for (int i2 = 0; i2 < povtorsList.Count; i2++) {
                        setValuesToPanelWithStates(panelList2[i2], povtorsList[i2]);
                    }
                }
            }
        }

        /// <summary>
        /// Fills a section 2 tab. Each "ПокРасчНал" clone takes its own values through its inner
        /// "main1" panel, then the repeating "ДобНефтУчНедр" rows and the "ДобНефтЗалеж" rows with
        /// their nested "КолНефтОсн" rows.
        /// </summary>
        private void runPage2(TabItem t, XmlNode n) {
            PanelMul panelMain = getMainElementOfTabItem(t) as PanelMul;
            var panelRoot = panelMain.findPanelById("idRoot");
            panelRoot.setValsWithStates(n, setValueAndStateToAtrib);
            var sCMain = n.SelectNodes("ПокРасчНал");
            var panelRoot1 = panelMain.findPanelByTagName("ПокРасчНал");
            var panelList = xmlClonePanelsFromNodesList(panelRoot1, sCMain);
            for (int i = 0; i < sCMain.Count; i++) {
                PanelMul node = panelList[i].findPanelByTagName("main1");
                setValuesToPanelWithStates(node, sCMain[i]);
                XmlNodeList povtorsUchNedr = sCMain[i].SelectNodes("ДобНефтУчНедр");
                PanelMul node3 = panelList[i].findPanelByTagName("ДобНефтУчНедр");
                var panelList3 = xmlClonePanelsFromNodesList(node3, povtorsUchNedr);
                for (int i3 = 0; i3 < panelList3.Count; i3++) {
                    setValuesToPanelWithStates(panelList3[i3], povtorsUchNedr[i3]);
                }
                var povtorsZalezh = sCMain[i].SelectNodes("ДобНефтЗалеж");
                PanelMul node1 = panelList[i].findPanelByTagName("ДобНефтЗалеж");
                var panelList1 = xmlClonePanelsFromNodesList(node1, povtorsZalezh);
                for (int i1 = 0; i1 < povtorsZalezh.Count; i1++) {
                    setValuesToPanelWithStates(panelList1[i1], povtorsZalezh[i1]);
                    XmlNodeList povtorsNefOsn = povtorsZalezh[i1].SelectNodes("КолНефтОсн");
                    PanelMul nodeNef = panelList1[i1].findPanelByTagName("КолНефтОсн");
                    var panelListNef = xmlClonePanelsFromNodesList(nodeNef, povtorsNefOsn);
                    for (int iNef = 0; iNef < panelListNef.Count; iNef++) {
                        setValuesToPanelWithStates(panelListNef[iNef], povtorsNefOsn[iNef]);
                    }
                }
            }
        }

        /// <summary>
        /// Passes straight to the base init; this form adds nothing here.
        /// </summary>
        public override void init(XmlDocument doc) {
            base.init(doc);
        }

        /// <summary>
        /// Reads the minor number from a version attribute written as one digit, a dot and two
        /// digits. "5.04" gives 4 and "5.10" gives 10, while a missing attribute, "5.4" (length 3)
        /// or a non-numeric part gives -1.
        /// </summary>
        private int getLastDigit(XmlAttribute a) {
            if (a == null) return -1;
            if (a.Value.Length != 4) return -1; // "5.04"
            if (!a.Value.Contains(".")) return -1;
            string[] arr = a.Value.Split('.');
            int verDigit;
            if (!int.TryParse(arr[1], out verDigit)) return -1;
            return verDigit;
        }

        /// <summary>
        /// Adds a format complaint to the base result when the root's "ВерсФорм" minor number is
        /// missing, unreadable or below 4, e.g. "5.03".
        /// </summary>
        public override List<ImportCheckItem> checkImportingFormat(XmlDocument doc) {
            var baseres= base.checkImportingFormat(doc);
            var a = doc.DocumentElement.Attributes["ВерсФорм"];
            var verDigit = getLastDigit(a);
            if (verDigit == -1 || verDigit < 4) baseres.Add(new ImportCheckItem("версия формата", "5.04 или выше"));
            return baseres;
        }

        /// <summary>
        /// Imports a document. After the base load it fills the section 1 "СумПУ" clones from
        /// "СумНалПУ/СумПУ", then clones tabs 2–7 for the section nodes. Without a "Документ/НДПИ"
        /// node only the base load happens.
        /// </summary>
        public override void xmlLoadFromDoc(XmlDocument doc) {
            base.xmlLoadFromDoc(doc);
            var nodeNdpi = doc.DocumentElement.SelectSingleNode("Документ/НДПИ");
            if (nodeNdpi == null) return;
            // page1 comes from loadReferences, so that method must have run before an import.
            PanelMul panelParentPU = page1.findPanelByTagName("СумПУ");
            var panelsPU = nodeNdpi.SelectNodes("СумНалПУ/СумПУ");
            var arrPu = xmlClonePanelsFromNodesList( panelParentPU, panelsPU);
            xmlLoadDataToEachPanel( arrPu, panelsPU);

            // Tab positions 2 to 7 are fixed to the six section types below; the order of the tab1
            // items must stay in line with the tags passed to runByTag.
            TabItem tab2 = tab1.Items[2] as TabItem;
            TabItem tab3 = tab1.Items[3] as TabItem;
            TabItem tab4 = tab1.Items[4] as TabItem;
            TabItem tab5 = tab1.Items[5] as TabItem;
            TabItem tab6 = tab1.Items[6] as TabItem;
            TabItem tab7 = tab1.Items[7] as TabItem;
            runByTag(nodeNdpi, tab2, "ИсчНалНефт", runPage2);
            runByTag(nodeNdpi, tab3, "ИсчНалГаз", runPage3);
            runByTag(nodeNdpi, tab4, "ИсчУплНалНов", runPage4);
            runByTag(nodeNdpi, tab5, "ИсчУплНалИскл", runPage5);
            runByTag(nodeNdpi, tab6, "СтоимЕдДПИ", runPage6);
            runByTag(nodeNdpi, tab7, "ИсчУплНалУг", runPage7);
        }

        /// <summary>
        /// After the base loads references, page1 is taken as the main panel of the tab at index 1
        /// (section 1).
        /// </summary>
        protected override void loadReferences() {
            base.loadReferences();
            page1 = getMainElementOfTabItemByIndexAsPanelMul(1);
        }

        /// <summary>
        /// Adds the "КодДпи" and "КодОснов" references from the free-text lists, after the base has
        /// filled mapRefsLocal.
        /// </summary>
        public override void loadReferencesPure() {
            base.loadReferencesPure();
            string refContent = getRefStringFromFreeStrings(koddpi);
            mapRefsLocal.Add("КодДпи", refContent);
            refContent = getRefStringFromFreeStrings(kodOsnov);
            mapRefsLocal.Add("КодОснов", refContent);
        }

        /// <summary>
        /// Allowed KBK list per section digit. Every digit in razdNumbers has a mapFilter entry, so
        /// no value here is null.
        /// </summary>
        private Dictionary<string, List<string>> getKbkSubLists() {
            Dictionary<string, List<string>> res = new Dictionary<string, List<string>>();
            foreach (var razdNum in razdNumbers) {
                var lstKbkSub = getKbkSubListByRazdelNumber(razdNum);
                res.Add(razdNum, lstKbkSub);
            }
            return res;
        }

        /// <summary>
        /// Full KBK map of this form from the "kbkrefauto" reference, keyed by the reference's own
        /// code text.
        /// </summary>
        private Dictionary<string, string> getKbkListForThisForm() {
            return PanelReference.getMapFromRefName("kbkrefauto");
        }

        /// <summary>
        /// Validation. After the base checks and the empty-section check, it checks the section 1
        /// pairs (no repeats, known KBKs), then the KBK and field rules of each section copy, then
        /// that every section pair exists in section 1.
        /// </summary>
        public override List<ErrorItem> check() {
            List<ErrorItem> errs = base.check();
            checkEmptyRazdels(errs);
            string[] lines = PanelReference.getLinesByRefName("kbkrefauto");
            var mapAllKbk = PanelReference.getMapFromRefArray(lines);
            List<string> allLeftKbk = new List<string>();//для проверки соответствия кбк в разделах 2-5,7 допустимым кбк
            foreach (var kvp in mapAllKbk) {
                // Reference keys are stripped of spaces so they compare with the compact codes
                // stored in the section 1 fields.
                allLeftKbk.Add(kvp.Key.Replace(" ", ""));
            }
            List<generic_nbo_oktmo_kbk.StructKbkOktmo> pairs = getKbkOktmoPairs();
            var pairsJoinedList = pairs.Select(jo => jo.Joined).ToList();
            var distinctList = pairs.Select(jo => jo.Joined).Distinct().ToList();
            // Duplicates are found by comparing counts: if any two pairs have the same Joined
            // value the distinct count is smaller, and one error is raised on page1 whatever the
            // number of repeats.
            if (pairsJoinedList.Count != distinctList.Count) addError(errs, page1, "Не может быть повторяющихся пар КБК+ОКТМО");
            foreach (var pair1 in pairs) {
                // A blank KBK is not reported here; a pair with only an OKTMO passes this step.
                if (!string.IsNullOrWhiteSpace(pair1.kbk)) {
                    if (!allLeftKbk.Contains(pair1.kbk)) {
                        addError(errs, pair1.tbKbk, getNoKbkThisFormString(pair1.kbk));
                    }
                }
            }
            var mapAll = getKbkSubLists();
            var listAllKbk = getKbkListForThisForm();
            foreach (string r in razdNumbers) {
                string name = getNameRazdel(r);
                processRazdels((p) => {
                    if (p.Id != null && p.Id == name) {
                        // Every matching copy, excluded or not, gets the KBK check; the section 4
                        // and 5 checks return early for excluded copies.
                        checkKbkMatchToRazdel(p, listAllKbk, mapAll, r, errs);
                        if (name == "razdel2") checkRazd2(errs, p);
                        if (name == "razdel4") checkRazd4(errs, p);
                        if (name == "razdel5") checkRazd5(errs, p);
                    }
                });
            }
            checkRazdelsToHaveParents(errs);
            return errs;
        }
        /// <summary>
        /// In section 4, when "КодДПИ41" is 03401, the KBK may hold only zeros.
        /// </summary>
        private void checkRazd4(List<ErrorItem> errs, PanelMul p) {
            if (p.Excluded) return;
            checkZeroes1(errs, p, "КодДПИ41", "kbk4", "03401");
        }
        
        /// <summary>
        /// Reports the KBK when the DPI field equals kbkVal and the KBK contains any digit other
        /// than zero. For example "00000000000000000000" passes, while "18210701011011000110"
        /// raises the error. An empty KBK is never reported.
        /// </summary>
        private void checkZeroes1(List<ErrorItem> errs, PanelMul p, string dpiId, string kbkId, string kbkVal) {
            TextBox1 tbDpi = p.findTextBoxById(dpiId);
            TextBox1 tbKbk = p.findTextBoxById(kbkId);
            if (!tbKbk.IsEmpty) {
                var stKbk = tbKbk.getText();
                var stKbkWithoutZeroes = stKbk.Replace("0", "");
                var stKbkIsFilled = stKbkWithoutZeroes.Length > 0;
                if (tbDpi.getText() == kbkVal && stKbkIsFilled) addError(errs, tbKbk, "должно содержать только нули, если", tbDpi, ("равно " + kbkVal + EXPLAIN_KBK));
            }
        }

        /// <summary>
        /// Section 2 copies are passed here by check but no rule is applied.
        /// </summary>
        private void checkRazd2(List<ErrorItem> errs, PanelMul p) {
        }

        /// <summary>
        /// Section 5 rules: with code 03400 in "5.110" the KBK must be all zeros, and "ВырРеалДПИ"
        /// must be filled exactly when "КолРеалДПИ" is.
        /// </summary>
        private void checkRazd5(List<ErrorItem> errs, PanelMul p) {
            if (p.Excluded) return;
            PanelMul panParentCode = p.findPanelByTagName("idRoot5");
            checkZeroes1(errs, panParentCode, "5.110" , "kbk5", "03400");

            PanelMul panParentVal = p.findPanelByTagName("РасчНалУпл");
            TextBox1 tbvr03 = panParentVal.findTextBoxByTagName("ВырРеалДПИ");
            TextBox1 tbKolRealiz = panParentVal.findTextBoxByTagName("КолРеалДПИ");
            // A filled quantity with an empty revenue value is reported as a missing required
            // value.
            if (!tbKolRealiz.IsEmpty && tbvr03.IsEmpty)
                addError(errs, tbvr03, "обязателен при наличии", tbKolRealiz);
            // The reverse case, a revenue value without a quantity, is reported as not applicable.
            if (tbKolRealiz.IsEmpty && !tbvr03.IsEmpty)
                addError(errs, tbvr03, "не применяется при отсутствии", tbKolRealiz);
        }

        /// <summary>
        /// Checks the KBK of one section copy: it must be a key of the form's KBK map, and then
        /// also be in the section's allowed sub-list. An empty KBK is not checked.
        /// </summary>
        private void checkKbkMatchToRazdel(PanelMul p, Dictionary<string, string> listAllKbk,
            Dictionary<string, List<string>> mapAll, string r, List<ErrorItem> errs) {
            TextBox1 tbKbk1 = p.findTextBoxById(getNameKbk(r));
            if (tbKbk1.IsEmpty) return;
            var kbk1 = tbKbk1.getText();
            // The lookup uses the raw reference keys, so the field text must match them exactly as
            // written.
            if (!listAllKbk.ContainsKey(kbk1)) {
                addError(errs, tbKbk1, getNoKbkThisFormString(kbk1));
            }
            else {
                // Always found, because r comes from razdNumbers and getKbkSubLists makes an entry
                // for each of those digits.
                List<string> lstSub = mapAll[r];
                if (!lstSub.Contains(kbk1)) {
                    addError(errs, tbKbk1,
                        string.Format("такого КБК ({0}) не может быть для раздела {1}", kbk1, r)
                        );
                }
            }
        }

        /// <summary>
        /// Error text for a KBK that does not belong to this form; used by both the pair check and
        /// the section KBK check.
        /// </summary>
        private string getNoKbkThisFormString(string kbk) {
            return string.Format("такого КБК ({0}) не может быть для этой формы", kbk);
        }

        /// <summary>
        /// Reference list of reporting-period codes offered for reorganisation cases, converted
        /// through getRefStringFromFreeStrings.
        /// </summary>
        protected override string getRefContentPeriodsReorg() {
            string s = @"71 - за январь при реорганизации (ликвидации) организации
72 - за февраль при реорганизации (ликвидации) организации
73 - за март при реорганизации (ликвидации) организации
74 - за апрель при реорганизации (ликвидации) организации
75 - за май при реорганизации (ликвидации) организации
76 - за июнь при реорганизации (ликвидации) организации
77 - за июль при реорганизации (ликвидации) организации
78 - за август при реорганизации (ликвидации) ликвидации организации
79 - за сентябрь при реорганизации (ликвидации) организации
80 - за октябрь при реорганизации (ликвидации) организации
81 - за ноябрь при реорганизации (ликвидации) организации
82 - за декабрь при реорганизации (ликвидации) организации";
            return getRefStringFromFreeStrings(s);
        }
        /// <summary>
        /// Removes every space from a value picked from a reference, e.g. "182 1 07" becomes "18210
        /// 7".
        /// </summary>
        public override string processValueAfterRef(TextBox1 tb, string fin) {
            return fin.Replace(" ", "");
        }
        /// <summary>
        /// A section 1 pair panel may be cloned only when its own pair is complete. Otherwise the
        /// deny text is returned; null allows cloning, and every other panel is left to the base.
        /// </summary>
        protected override string isPanelCanBeCloned(PanelMul p) {
            if (p.Id == "parentOktmoMul") {
                var pair0 = getOnePair(p, null);
                // getOnePair is called without a section digit, so no KBK filtering applies and
                // only emptiness and completeness decide.
                if (pair0 == null || pair0.isNotFull) return getDenyReaseonText();
                else {
                    return null;
                }
            }
            return base.isPanelCanBeCloned(p);
        }

        /// <summary>
        /// For every included section copy with a KBK, each filled OKTMO field must form, together
        /// with the KBK, a pair that exists in section 1; each mismatch adds an error on the
        /// section panel.
        /// </summary>
        private void checkRazdelsToHaveParents(List<ErrorItem> errs) {
            List<generic_nbo_oktmo_kbk.StructKbkOktmo> pairs = getKbkOktmoPairs();
            var pairsJoinedList = pairs.Select(b => b.Joined).ToList();

            foreach (string r in razdNumbers) {
                string r1 = getNameRazdel(r);
                processRazdels((p) => {
                    if (p.Id == null) return;
                    if (p.Id != r1) return;
                    if (p.Excluded) return;
                    string idKbk = getNameKbk(r);
                    var strKbk = p.findTextBoxValueTrimmed(idKbk);
                    // A copy without a KBK is skipped entirely, so its OKTMO values are not
                    // checked either.
                    if (string.IsNullOrWhiteSpace(strKbk)) return;
                    PanelMul[] panelsOktmo = getPanelsWithOktmoFromPanelKbk(p, r);
                    string idOktmo = getNameOktmo(r);
                    foreach (PanelMul pOktmo in panelsOktmo) {
                        TextBox1 tbOktmo = pOktmo.findTextBoxById( idOktmo);
                        if (tbOktmo.IsEmpty) continue;
                        var strOktmo = tbOktmo.getText();
                        // The pair is built with the same StructKbkOktmo type so its Joined value
                        // can be compared with the section 1 values.
                        var par = new generic_nbo_oktmo_kbk.StructKbkOktmo(strKbk, strOktmo);
                        if (!pairsJoinedList.Contains(par.Joined))
                            addError(errs, p, string.Format("Пара значений КБК+ОКТМО ({0}/{1}) раздела не соответствует ни одной паре раздела 1", strKbk, strOktmo));
                    }
                });
            }
        }

        /// <summary>
        /// Reference list of "where filed" codes offered by this form, converted through
        /// getRefStringFromFreeStrings.
        /// </summary>
        protected override string getRefContentPoMestu() {
            string s = @"120 - по месту жительства индивидуального предпринимателя
213 - по месту учета в качестве крупнейшего налогоплательщика
214 - по месту нахождения российской организации, не являющейся крупнейшим налогоплательщиком
215 - по месту нахождения правопреемника, не являющимся крупнейшим налогоплательщиком
216 - по месту учета правопреемника, являющимся крупнейшим налогоплательщиком
331 - по месту осуществления деятельности иностранной организации через отделение иностранной организации";
            return getRefStringFromFreeStrings(s);
        }

        /// <summary>
        /// Only calls the base; this form adds no subscriber data.
        /// </summary>
        protected override void setAbonentInfo() {
            base.setAbonentInfo();
        }

        /// <summary>
        /// Section tabs, whose main panel id starts with "razdel", show a fixed hint about picking
        /// KBK and OKTMO from section 1 and keeping each copy's combination unique; other tabs use
        /// the base help.
        /// </summary>
        public override object getHelpForTab(int i, TabItem ti) {
            var panel = getMainElementOfTabItemAsPanel(ti);
            if (panel != null && panel.Id != null && panel.Id.StartsWith("razdel")) {
                return "Значения КБК и ОКТМО выбираются только из числа тех, что выбраны в разделе 1. Также, в каждом экземпляре данного раздела (если их несколько), может быть использована только уникальная комбинация значений КБК+ОКТМО";
            }
            return base.getHelpForTab(i, ti);
        }

        /// <summary>
        /// Confirmation text shown before a block is deleted, since section copies refer to section
        /// 1 pairs by KBK+OKTMO and check would then fail.
        /// </summary>
        protected override string getWaringOfChildRazdels() {
            return "Внимание! Удаление блока может нарушить связь с дочерними разделами по паре КБК+ОКТМО (Тогда документ не пройдет проверку). Продолжить?";
        }

        /// <summary>
        /// This form does not require the signer's full name.
        /// </summary>
        protected override bool isRequirePodpisantFio() {
            return false;
        }

        /// <summary>
        /// Returns false to the base, so the KBK is not edited through the base's own KBK editing.
        /// </summary>
        public override bool isCanEditKbk() {
            return false;
        }
    }
}
