/*
 * Shows a list of installed phone applications inside an expander, with a title and an optional
 * note, and passes each row's actions on to whatever contains this control. Each public property
 * is a dependency property whose change callback pushes the new value into a named XAML element,
 * so values set through bindings, which bypass the CLR wrappers, still reach the UI. The
 * RemoteApplications collection becomes the list's ItemsSource, and a designer shows two sample
 * entries instead. Actions raised by rows bubble up to the list, are copied into a new
 * AppPhoneEvent and raised again as this control's ActionCommand event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WindowsPhoneToolbox.Util;

namespace WindowsPhoneToolbox.Controls
{

    /// <summary>
    /// Componente de aplicaciones instaladas.
    /// </summary>
    public partial class AppEmulatorControl
    {


        /// <summary>
        /// Bubbling event raised by AppPhoneControlActionCommand; handlers receive an AppPhoneEvent
        /// carrying the action, name, guid and alias of the row that started it.
        /// </summary>
        public static readonly RoutedEvent ActionEvent = EventManager.RegisterRoutedEvent(
           "ActionCommand",
           RoutingStrategy.Bubble,
           typeof(RoutedEventHandler),
           typeof(AppEmulatorControl));
        public event RoutedEventHandler ActionCommand
        {
            add { AddHandler(ActionEvent, value); }
            remove { RemoveHandler(ActionEvent, value); }
        }

        /// <summary>
        /// Propiedad de dependencia que determina el título del panel expander.
        /// </summary>
        public static readonly DependencyProperty TitleExpandProperty = DependencyProperty.Register(
           "TitleExpand",
           typeof(string),
           typeof(AppEmulatorControl),
           new PropertyMetadata(null, TitleExpandPropertyChangedCallback));

        public string TitleExpand
        {
            get { return (string)GetValue(TitleExpandProperty); }
            set { SetValue(TitleExpandProperty, value); }
        }

        /// <summary>
        /// Runs on every change, including changes from bindings, and copies the new title into the
        /// TitleExp text block; a null title leaves the block empty.
        /// </summary>
        private static void TitleExpandPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = (AppEmulatorControl)dependencyObject;
            control.TitleExp.Text = ((string)dependencyPropertyChangedEventArgs.NewValue);
        }



        /// <summary>
        /// Propiedad de dependencia que determina el estado del paner expander.
        /// </summary>
        public static readonly DependencyProperty ExpandedProperty = DependencyProperty.Register(
           "Expanded",
           typeof(bool),
           typeof(AppEmulatorControl),
           new PropertyMetadata(false, ExpandedPropertyChangedCallback));

        /// <summary>
        /// The setter also opens or closes the expander directly, but binding updates skip this
        /// setter and rely on ExpandedPropertyChangedCallback for the same effect.
        /// </summary>
        public bool Expanded
        {
            get { return (bool)GetValue(ExpandedProperty); }
            set
            {
                SetValue(ExpandedProperty, value);
                expAppIns.IsExpanded = value;
            }
        }

        private static void ExpandedPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = (AppEmulatorControl)dependencyObject;
            var valor = ((bool)dependencyPropertyChangedEventArgs.NewValue);
            control.expAppIns.IsExpanded = valor;
        }

        /// <summary>
        /// Propiedad de dependencia que define nota en el control.
        /// </summary>
        public static readonly DependencyProperty NoteProperty = DependencyProperty.Register(
           "Note",
           typeof(string),
           typeof(AppEmulatorControl),
           new PropertyMetadata(null, NotePropertyChangedCallback));

        /// <summary>
        /// A null or empty note collapses NoteList so it takes no space, and any other text makes
        /// it visible; only NotePropertyChangedCallback writes the text itself.
        /// </summary>
        public string Note
        {
            get { return (string)GetValue(NoteProperty); }
            set
            {
                SetValue(NoteProperty, value);
                NoteList.Visibility = string.IsNullOrEmpty(value)
                                         ? Visibility.Collapsed
                                         : Visibility.Visible;
            }
        }




        private static void NotePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = (AppEmulatorControl)dependencyObject;
            var valor = (string)dependencyPropertyChangedEventArgs.NewValue;

            control.NoteList.Visibility = string.IsNullOrEmpty(valor)
                                         ? Visibility.Collapsed
                                         : Visibility.Visible;

            control.NoteList.Text = valor;
        }

        /// <summary>
        /// Propiedad de dependencia que enlaza aplicaciones instaladas en windows phone.
        /// </summary>
        public static readonly DependencyProperty RemoteApplicationsProperty = DependencyProperty.Register(
           "RemoteApplications",
           typeof(System.Collections.ObjectModel.Collection<AppPhoneRemoteApplication>),
           typeof(AppEmulatorControl),
           new PropertyMetadata(null, RemoteApplicationsPropertyChangedCallback));

        public System.Collections.ObjectModel.Collection<AppPhoneRemoteApplication> RemoteApplications
        {
            get { return (System.Collections.ObjectModel.Collection<AppPhoneRemoteApplication>)GetValue(RemoteApplicationsProperty); }
            set
            {
                SetValue(RemoteApplicationsProperty, value);
                LoadAppInst(value);
            }
        }


        /// <summary>
        /// Sends binding changes through the CLR setter so LoadAppInst runs; the setter's SetValue
        /// stores the value already held, so WPF raises no second change callback and the nesting
        /// stops there.
        /// </summary>
        private static void RemoteApplicationsPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = (AppEmulatorControl)dependencyObject;
            control.RemoteApplications = (System.Collections.ObjectModel.Collection<AppPhoneRemoteApplication>)(dependencyPropertyChangedEventArgs.NewValue);
        }




        /// <summary>
        /// True when a designer hosts the control, because the designer overrides the default
        /// metadata of IsInDesignModeProperty; at run time that default is false.
        /// </summary>
        private static bool IsInDesignModeStatic
        {
            get
            {
                var dpd = DependencyPropertyDescriptor.FromProperty(
                    DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement));
                return (bool)dpd.Metadata.DefaultValue;
            }
        }


        public AppEmulatorControl()
        {
            InitializeComponent();
            // Each row of the list is an AppPhoneControl; its actions bubble up to the list.
            LstAppInst.AddHandler(AppPhoneControl.ActionEvent, new RoutedEventHandler(AppPhoneControlActionCommand));
            // Lets the XAML bind to this control's own properties without naming a source.
            DataContext = this;
            // A designer gets a sample note and two sample rows; at run time the list has no
            // ItemsSource until RemoteApplications is set.
            if (IsInDesignModeStatic)
            {

                NoteList.Text = WindowsPhoneToolbox.Resources.NoteAppInst;
                LoadAppInstDesign();
            }
            else
            {
                LoadAppInst(null);
            }

        }





        /// <summary>
        /// Forces the expander open and fills the list with two entries that each get a fresh
        /// random product id, so the layout can be previewed.
        /// </summary>
        private void LoadAppInstDesign()
        {
            expAppIns.IsExpanded = true;// para diseño
            var app = new List<AppPhoneRemoteApplication>()
                          {
                              new AppPhoneRemoteApplication() { ProductId = System.Guid.NewGuid().ToString(), ProductName = "Sample App1" },
                               new AppPhoneRemoteApplication() { ProductId = System.Guid.NewGuid().ToString(), ProductName = "Sample App2" }
                          };

            LstAppInst.ItemsSource = app;


        }
        /// <summary>
        /// Null clears the list; any other sequence is shown as given, with no copy or filtering.
        /// </summary>
        private void LoadAppInst(IEnumerable<AppPhoneRemoteApplication> data)
        {
            LstAppInst.ItemsSource = data;
        }


        /// <summary>
        /// Copies the row's AppPhoneEvent into a new one routed as ActionEvent from this control,
        /// so outside listeners see this control as the source. The incoming args must be an
        /// AppPhoneEvent or the cast throws. The original event is not marked handled, so it keeps
        /// bubbling as well.
        /// </summary>
        private void AppPhoneControlActionCommand(object sender, RoutedEventArgs e)
        {

            var handler = ActionEvent;
            if (handler == null)
                return;
            var eventArgs = (AppPhoneEvent)e;
            var args = new AppPhoneEvent(eventArgs.Action, eventArgs.Name, eventArgs.Guid, eventArgs.Alias) { RoutedEvent = handler };
            RaiseEvent(args);
        }
    }
}
