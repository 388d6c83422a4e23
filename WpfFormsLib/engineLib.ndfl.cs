using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WpfFormsLib
{
    public static partial class engineLib
    {
        static ResourceDictionary resources;

        /// <summary>
        /// The engine's resources, XAML: the pictures of the navigation buttons (geometries, each
        /// handed out as a new Path), the templates of the tab-like radio buttons (radio_tab across,
        /// radio_tab_v down) and of a tab control whose headers scroll between two buttons.
        /// </summary>
        const string RESOURCES = @"<ResourceDictionary xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>
  <Geometry x:Key='ArrowHomePath'>M0,0 H2 V10 H0 Z M10,0 L3,5 L10,10 Z</Geometry>
  <Geometry x:Key='ArrowLeftPath'>M10,0 L0,5 L10,10 Z</Geometry>
  <Geometry x:Key='ArrowRightPath'>M0,0 L10,5 L0,10 Z</Geometry>
  <Geometry x:Key='ArrowEndPath'>M0,0 L7,5 L0,10 Z M8,0 H10 V10 H8 Z</Geometry>
  <Geometry x:Key='menuLines'>M0,0 H10 V2 H0 Z M0,4 H10 V6 H0 Z M0,8 H10 V10 H0 Z</Geometry>
  <ControlTemplate x:Key='radio_tab' TargetType='RadioButton'>
    <Border x:Name='b' Padding='8,4' Margin='1,2,1,0' BorderBrush='Gray' BorderThickness='1,1,1,0' Background='LightGray'><ContentPresenter/></Border>
    <ControlTemplate.Triggers><Trigger Property='IsChecked' Value='True'><Setter TargetName='b' Property='Background' Value='White'/></Trigger></ControlTemplate.Triggers>
  </ControlTemplate>
  <ControlTemplate x:Key='radio_tab_v' TargetType='RadioButton'>
    <Border x:Name='b' Padding='6,4' BorderBrush='Gray' BorderThickness='0,0,0,1'><ContentPresenter/></Border>
    <ControlTemplate.Triggers><Trigger Property='IsChecked' Value='True'><Setter TargetName='b' Property='Background' Value='White'/></Trigger></ControlTemplate.Triggers>
  </ControlTemplate>
  <ControlTemplate x:Key='tabControlNdfl2Template' TargetType='TabControl'>
    <DockPanel>
      <DockPanel DockPanel.Dock='Top'>
        <RepeatButton x:Name='btnPrev' DockPanel.Dock='Left' Content='&lt;'/>
        <RepeatButton x:Name='btnNext' DockPanel.Dock='Right' Content='&gt;'/>
        <ScrollViewer x:Name='svTP' HorizontalScrollBarVisibility='Hidden' VerticalScrollBarVisibility='Disabled'><TabPanel IsItemsHost='True'/></ScrollViewer>
      </DockPanel>
      <ContentPresenter ContentSource='SelectedContent'/>
    </DockPanel>
  </ControlTemplate>
</ResourceDictionary>";

        /// <summary>The engine's resource of the name (RESOURCES): a picture as a new Path, a template; null when there is none.</summary>
        public static object getResource(string name)
        {
            if (resources == null) resources = (ResourceDictionary)XamlReader.Parse(RESOURCES);
            object o = resources.Contains(name) ? resources[name] : null;
            Geometry g = o as Geometry;
            return g == null ? o : new Path { Data = g, Fill = Brushes.Black, Stretch = Stretch.Uniform };
        }

        /// <summary>A dialog of the program: its icon (the main window's) and background.</summary>
        public static void setIconAndBackground(Window w)
        {
            Window main = Application.Current == null ? null : Application.Current.MainWindow;
            if (main != null && main != w) w.Icon = main.Icon;
            w.Background = SystemColors.ControlBrush;
        }

        /// <summary>The program's folder.</summary>
        public static string getFull_CU_pathOnly()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>The background of the field an error leads to.</summary>
        public static Brush brushPink
        {
            get { return Brushes.Pink; }
        }
    }
}
