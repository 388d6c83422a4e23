/*
 * Exercises the start-up path. Settings XML yields the abonent and a FormInfo. getFormTypes lists
 * the forms the resources assembly offers for that abonent. createForm builds a processor, and
 * loadLayout reads the processor's layout, which fake controls parse so that tabs, fields and
 * sections can be checked without a screen. The shipped settings file beside the test binaries is
 * the shared input, so its values recur across the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using WpfForms;
using WpfFormsLib.classes;
using WpfFormsLib.classes.fake;
using WpfFormsLib.forms;
using Xunit;

// The forms share static state (the global references' context, the engine's lists): the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WpfForms.Tests
{
    /// <summary>The start: settings, the list of forms, the layout of each, the exported file's name.</summary>
    public class FormStartTests
    {
        /// <summary>
        /// Both the shipped settings and the layouts are resolved against the directory the tests
        /// run from.
        /// </summary>
        static readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory;

        static void readShippedSettings(out Abonent abn, out FormInfo info)
        {
            // Tests that need the abonent and period read them from this one file, so editing it
            // changes those tests' expectations.
            FormStart.readSettings(Path.Combine(baseDir, FormStart.SETTINGS_FILE), out abn, out info);
        }

        static List<Type> getForms(Abonent abn)
        {
            return FormStart.getFormTypes(typeof(WpfFormsRes.forms.rs.un_p2_1).Assembly, abn);
        }

        [Fact]
        public void ShippedSettingsGiveAbonentAndPeriod()
        {
            readShippedSettings(out Abonent abn, out FormInfo info);
            Assert.Equal("12345678", abn.Okpo);
            Assert.True(abn.isUl());
            Assert.Equal("kvartal_1-2026", info.PeriodOnForm.getFull());
            // With no correction given in the shipped file, Corr is 0.
            Assert.Equal(0, info.Corr);
        }

        [Fact]
        public void SettingsWithBadPeriodAreRefused()
        {
            string path = Path.GetTempFileName();
            // Quarter 5 does not exist, so parsing the period fails and readSettings raises
            // XmlException instead of returning a FormInfo.
            File.WriteAllText(path, "<settings><abonent Inn='7701234567'/><period>kvartal_5-2026</period></settings>");
            Assert.Throws<XmlException>(() => FormStart.readSettings(path, out Abonent a, out FormInfo i));
        }

        [Fact]
        public void SettingsWithDbGiveAbonentIdSqlAndStoreBesideThem()
        {
            // A fresh directory per run lets the relative store path be compared exactly against
            // where the settings file lives.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "s.xml");
            File.WriteAllText(path, "<settings><abonent Id='3' Inn='7701234567'/><period>year_1-2025</period>"
                + "<db connection='Server=localhost' store='saved'/></settings>");
            FormStart.readSettings(path, out Abonent abn, out FormInfo info);
            // The Id attribute is parsed into the abonent's integer Id.
            Assert.Equal(3, abn.Id);
            // A db element with a connection string gives the FormInfo an Sql provider.
            Assert.NotNull(info.Sql);
            // A relative store is combined with the settings file's directory, not with the
            // working directory: "saved" becomes dir\saved.
            Assert.Equal(Path.Combine(dir, "saved"), info.FilePath);
        }

        [Fact]
        public void AllRosstatFormsAreOfferedAndHaveALayout()
        {
            readShippedSettings(out Abonent abn, out FormInfo info);
            List<Type> types = getForms(abn);
            List<Type> rosstat = types.Where(t => t.Namespace == "WpfFormsRes.forms.rs").ToList();
            // Exactly 13 forms in this namespace are offered for the shipped abonent. Adding a
            // form or hiding one from that abonent changes this count.
            Assert.Equal(13, rosstat.Count);
            foreach (Type t in rosstat)
            {
                FormProcGeneric proc = FormStart.createForm(t, abn, info);
                XmlDocument layout = FormStart.loadLayout(proc, baseDir);
                TabControlFake tabs = new TabControlFake();
                tabs.initFromXml(layout.DocumentElement.SelectSingleNode("tabs"));
                // Every layout needs a title page plus at least one content page; the type name is
                // the failure message.
                Assert.True(tabs.Pages.Count >= 2, t.Name);
                GridSplittered2 title = tabs.getPanelFirst();
                Assert.Equal("title", title.TagName);
                List<AttribFakeGeneric> titleFields = title.Rows.SelectMany(r => r).OfType<AttribFakeGeneric>().ToList();
                // Single throws unless exactly one okpo field is on the title, and that field must
                // be required.
                Assert.True(titleFields.Single(a => a.TagName == "okpo").Required, t.Name);
                Assert.Contains(titleFields, a => a.Kind == AttribFakeGeneric.KIND_DATE);
                // The second page's first cell must be the section grid; the casts throw if the
                // layout puts something else there.
                GridSplittered2 section = (GridSplittered2)((GridSplittered2)tabs.Pages[1]).Rows[0][0];
                Assert.Equal("section", section.TagName);
                Assert.Equal("1", section.Atribs["code"]);
                List<GridSplittered2> lines = section.Rows.SelectMany(r => r).OfType<GridSplittered2>().ToList();
                Assert.NotEmpty(lines);
                // Every line grid's first row must hold a col field with a non-empty description.
                Assert.All(lines, l => Assert.Contains(l.Rows[0].OfType<AttribFakeGeneric>(),
                    a => a.TagName == "col" && !string.IsNullOrEmpty(a.Descr)));
            }
        }

        [Fact]
        public void ExportedFileIsNamedByLayoutNameOkpoAndPeriod()
        {
            readShippedSettings(out Abonent abn, out FormInfo info);
            // Single throws if the shipped abonent is offered no type of this name, or several.
            Type t = getForms(abn).Single(x => x.Name == "a1t_pr_1");
            FormProcGeneric proc = FormStart.createForm(t, abn, info);
            // The name joins the layout name, the abonent's OKPO and the full period; the class
            // a1t_pr_1 yields 1t_pr_1, so the prefix differs from the type name.
            Assert.Equal("1t_pr_1_12345678_kvartal_1-2026.xml", proc.getFilename());
        }
    }
}
