/*
 * Adds form-specific checks to the base manual control of a hierarchical form. The three document
 * sections (ДокТКС, ДокУстПО, ДокСКПЭП) may be included only when the parent's ПризнДок matches
 * their codes 01, 02 and 03. controlManual first runs the base checks and then checkUseWhen for
 * each section. Next, useWhen2 checks the СвТариф, СвУсл and СвСертиф panels inside every
 * section's ИнфДок. Last, useWhen3 checks the basis-document number and date against the section's
 * document kind. All errors are appended to the shared res list.
 */
using System;
using System.Collections.Generic;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.forms;
using System.Windows;

namespace WpfFormsRes.forms.fns {
    public class OnOttreboed501 : proc2018_hierar {

        /// <summary>
        /// The order of these tags matters: useWhen3 reads docTags[0] as the ТКС section and docTags[1]
        /// as the ПО section, and it never checks docTags[2].
        /// </summary>
        private List<string> docTags = new List<string>("ДокТКС,ДокУстПО,ДокСКПЭП".Split(','));

        /// <summary>
        /// Label joined into checkUseWhen's error text so the message names the field being
        /// compared.
        /// </summary>
        const string PriznName = "Признак истребуемого документа";

        protected override void controlManual(List<PanelError> res) {
            base.controlManual(res);

            checkUseWhen(res, "ДокТКС", "01");
            checkUseWhen(res, "ДокУстПО", "02");
            checkUseWhen(res, "ДокСКПЭП", "03");

            // The three section lists are merged into prs1 so that one loop applies all three
            // child-panel checks to every section.
            List<PanelLight> prs1 = getRazdelsByAbsoluteTag(docTags[0]);
            List<PanelLight> prs2 = getRazdelsByAbsoluteTag(docTags[1]);
            List<PanelLight> prs3 = getRazdelsByAbsoluteTag(docTags[2]);

            prs1.AddRange(prs2);
            prs1.AddRange(prs3);

            // Each section is checked against all three codes. For example, a section whose parent
            // has ПризнДок 02 can get errors only from the СвТариф and СвСертиф calls, because
            // useWhen2 returns early when the code matches.
            prs1.ForEach(r => {
                useWhen2(res, r, "СвТариф", "01");
                useWhen2(res, r, "СвУсл", "02");
                useWhen2(res, r, "СвСертиф", "03");
            });

            useWhen3(res);
        }

        /// <summary>
        /// For the ТКС section, the basis-document number and date may be filled only when
        /// ВидДокТКС is 02 or 04. For the ПО section, they may be filled only when ВидДокПО is 02
        /// or 03. Excluded sections, and sections whose ИнфДок panel is excluded, are skipped.
        /// </summary>
        private void useWhen3(List<PanelError> res) {
            List<PanelLight> prs1 = getRazdelsByAbsoluteTag(docTags[0]);
            List<PanelLight> prs2 = getRazdelsByAbsoluteTag(docTags[1]);
            prs1.AddRange(prs2);

            prs1.ForEach(r => {
                if(r.Excluded)
                    return;

                PanelLight pan = r.getPanelOwnByTagName("ИнфДок");
                if(pan.Excluded)
                    return;

                PanelAtrib p1 = pan.getAtribByTagname("НомДокОсн");
                PanelAtrib p2 = pan.getAtribByTagname("ДатаДокОсн");

                string val = null;
                // Anything that is not the ТКС section comes from docTags[1], so the else branch
                // reads ВидДокПО.
                if(r.TagName==docTags[0]){
                    val=r.getAtribValueByTagname("ВидДокТКС");
                    // An empty or null kind also passes this test, so any filled number or date
                    // then raises an error.
                    if(val!="02" && val!="04"){
                        if(p1.IsNotEmpty) {
                            addErrorHierarObjects(res, r, p1, "заполняется только если Вид документа= 02 или 04");
                        }
                        if(p2.IsNotEmpty) {
                            addErrorHierarObjects(res, r, p2, "заполняется только если Вид документа= 02 или 04");
                        }
                    }
                }else{
                    val = r.getAtribValueByTagname("ВидДокПО");
                    if(val!="02" && val!="03"){
                        if(p1.IsNotEmpty) {
                            addErrorHierarObjects(res, r, p1, "заполняется только если Вид документа= 02 или 03");
                        }
                        if(p2.IsNotEmpty) {
                            addErrorHierarObjects(res, r, p2, "заполняется только если Вид документа= 02 или 03");
                        }
                    }
                }

                
            });
        }

        /// <summary>
        /// Reports each non-empty panel named tag inside the section's ИнфДок unless the parent's
        /// ПризнДок equals prizn. An empty ПризнДок, an excluded section or an excluded ИнфДок
        /// means no check.
        /// </summary>
        private void useWhen2(List<PanelError> res, PanelLight r, string tag, string prizn) {
            if(r.Excluded)
                return;
            // ПризнДок is read from the light panel of the section's hierarchy parent, not from
            // the section itself.
            PanelAtrib a1 = r.ParentHierar.Parent.Light.getAtribByTagname("ПризнДок");
            if(a1.IsEmpty)
                return;
            if(prizn == a1.Value)
                return;

            PanelLight pan = r.getPanelOwnByTagName("ИнфДок");
            if(pan.Excluded)
                return;

            List<PanelLight> list = pan.getPanelsOwnByTagName(tag);
            // Several panels can share the tag, and each non-empty one gets its own error.
            list.ForEach(p => {
                if(!p.IsEmptyText) {
                    addErrorHierarObjects(res, r, p, "используется, только если Признак истребуемого документа равен "+prizn);
                }
            });
        }

        //Проверка только на появление раздела, но не на наличие текстбоксов внутри этого раздела
        private void checkUseWhen(List<PanelError> res, string tag, string prizn) {
            // Flags each included section under tag whose parent ПризнДок is set but differs from
            // prizn. A blank ПризнДок is never reported here.
            List<PanelLight> prs = getRazdelsByAbsoluteTag(tag);
            prs.ForEach(r => {
                if(r.Excluded)
                    return;

                PanelLight p1 = r.ParentHierar.Parent.Light;
                string prvalue = p1.getAtribValueByTagname("ПризнДок");
                if(string.IsNullOrWhiteSpace(prvalue))
                    return;

                if(!r.Excluded && prizn != prvalue) {
                    addErrorHierar(res, "Раздел может быть включен, только если "+PriznName+"="+prizn, r);
                }
            } );
        }
    }
}
