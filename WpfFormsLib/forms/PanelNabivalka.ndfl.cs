using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WpfFormsLib.classes.nabivalka;
using WpfFormsLib.classes.nabivalka.panelext;

namespace WpfFormsLib.forms
{
    /// <summary>The left toolbar of a form with razdels (IProc2018) and the commands the host routes to such a form.</summary>
    public partial class PanelNabivalka
    {
        ToolBar toolbarLeft;
        TextBlock blockName;
        Button btnRazdelCopy, btnRazdelDelete, btnRazdelOff, btnRazdelOn;

        /// <summary>The form has changes not yet saved.</summary>
        public bool IsMody { get; private set; }

        public void setMody()
        {
            setMody(true);
        }

        /// <summary>
        /// The toolbar of the razdels on the left: the name of the block of razdels, then Добавить,
        /// Копировать, Удалить, a separator, Отключить, Включить and a separator; a form puts its own
        /// buttons after them (from item 8).
        /// </summary>
        void addToolbarLeft(IProc2018 p2018)
        {
            toolbarLeft = new ToolBar();
            blockName = new TextBlock { Text = "Разделы", FontWeight = FontWeights.Bold, Margin = new Thickness(2) };
            toolbarLeft.Items.Add(blockName);
            addButton(toolbarLeft, "Добавить раздел", p2018.razdelAdd);
            btnRazdelCopy = addButton(toolbarLeft, "Копировать раздел", p2018.razdelCopy);
            btnRazdelDelete = addButton(toolbarLeft, "Удалить раздел", p2018.razdelDelete);
            toolbarLeft.Items.Add(new Separator());
            btnRazdelOff = addButton(toolbarLeft, "Отключить раздел", () => p2018.razdelExclude(true));
            btnRazdelOn = addButton(toolbarLeft, "Включить раздел", () => p2018.razdelExclude(false));
            toolbarLeft.Items.Add(new Separator());
            ToolBarTray tray = new ToolBarTray { Orientation = Orientation.Vertical };
            tray.ToolBars.Add(toolbarLeft);
            SetDock(tray, Dock.Left);
            Children.Add(tray);
        }

        /// <summary>The toolbar of the razdels; null for a form without razdels.</summary>
        public ToolBar getToolbarLeft()
        {
            return toolbarLeft;
        }

        /// <summary>The name of the block of razdels at the top of the toolbar ("Сотрудники").</summary>
        public void setBlockRazdelName(string name)
        {
            blockName.Text = name;
        }

        /// <summary>Disables the commands on the chosen razdel (copy, delete, switch off and on); Добавить stays.</summary>
        public void disableBlockButtons()
        {
            btnRazdelCopy.IsEnabled = btnRazdelDelete.IsEnabled = btnRazdelOff.IsEnabled = btnRazdelOn.IsEnabled = false;
        }

        public void setEnableRazdelCopy(bool enabled)
        {
            btnRazdelCopy.IsEnabled = enabled;
        }

        public void setEnableRazdelDelete()
        {
            btnRazdelDelete.IsEnabled = true;
        }

        /// <summary>Shows or hides the switching off and on of razdels.</summary>
        public void setVisibilityBlockExclude(bool visible)
        {
            btnRazdelOff.Visibility = btnRazdelOn.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>A panel the form shows itself can be picked by a click (the host's click picks the nearest such panel).</summary>
        public void setClickHandler(PanelMul p)
        {
            p.IsSelectable = true;
        }

        /// <summary>Рассчитать: a form with razdels calculates (calc) and shows what could not be calculated in the list of errors.</summary>
        void calcForm()
        {
            if (proc is IProc2018 p2018) showErrors(PanelError.toErrorItems(p2018.calc()));
            else proc.calc(true);
        }

        void showErrors(List<ErrorItem> res)
        {
            listErrors.ItemsSource = res;
            listErrors.Visibility = res.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>The export of a form that writes several files itself, into the folder chosen (the form's direction's).</summary>
        void uploadSeveral()
        {
            List<string> files = proc.uploadSeveralFiles(false);
            if (files == null || files.Count == 0) return;
            foreach (string f in files) proc.afterUpload(f);
            engineLib.tell("Выгружены файлы:\n" + string.Join("\n", files));
        }
    }
}
