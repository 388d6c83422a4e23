/*
 * Supplies a fixed reference table of tax period codes with their wording and, for single
 * quarters, the quarter number.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WpfFormsLib;
using WpfFormsLib.forms;
using WpfFormsLib.classes;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;
using WpfFormsLib.classes.fake.boxes;
using Microsoft.Win32;
using WpfFormsLib.classes.refplugins;
using WpfFormsLib.classes.nabivalka.abn;
using System.Windows.Documents;

namespace WpfFormsRes.forms.fns
{
    public class PluginEdupr402h2 : RefPluginGeneric
    {
        public override string[] getHeaders()
        {
            // Headers are in the same order as the cells of each row.
            return new string[3] {"Налоговый период","Значение", "Номер квартала"};
        }
        public override List<string[]> getList(FormProcGeneric proc)
        {
            List<string[]> res = new List<string[]>();
            // Each row splits on commas into three cells; the cumulative rows end in a comma, so
            // "20,за квартал (нарастающим итогом)," yields an empty third cell rather than only
            // two cells.
            res.Add("21,за I квартал,01".Split(','));
            res.Add("22,за II квартал,02".Split(','));
            res.Add("23,за III квартал,03".Split(','));
            res.Add("24,за IV квартал,04".Split(','));
            res.Add("20,за квартал (нарастающим итогом),".Split(','));
            res.Add("31,за полугодие (нарастающим итогом),".Split(','));
            res.Add("33,за 9 месяцев (нарастающим итогом),".Split(','));
            res.Add("34,за год (нарастающим итогом),".Split(','));
            return res;
        }
    }

}
