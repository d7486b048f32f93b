/*
 * Shows one installed phone app as a WPF control and reports every user action on it through one
 * bubbling routed event. The name and GUID properties fill the text blocks and also the core
 * button's content and tag. IsAppCore switches between the single core button and the regular
 * action panel. A change to the name, GUID or alias reruns ShowRenameBnt, which decides whether
 * the rename button shows. Each click handler builds an AppPhoneEvent from an action plus the
 * current name and GUID, then raises it for ancestor elements to handle.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Microsoft.SmartDevice.Connectivity;
using WindowsPhoneToolbox.Util;

namespace WindowsPhoneToolbox.Controls
{
    public partial class AppPhoneControl
    {
        /// <summary>
        /// Bubbles up the element tree, so one parent can handle the actions of every row. The args
        /// raised are AppPhoneEvent instances typed as RoutedEventArgs, so a handler casts them to
        /// read the action.
        /// </summary>
        public static readonly RoutedEvent ActionEvent =
            EventManager.RegisterRoutedEvent("ActionCommand", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                                             typeof(AppPhoneControl));

        /// <summary>
        /// The change callback copies the new name into both the text block and the core button,
        /// then re-evaluates the rename state.
        /// </summary>
        public static readonly DependencyProperty AppNameProperty = DependencyProperty.Register("AppName",
                                                                                                typeof(string),
                                                                                                typeof(AppPhoneControl),
                                                                                                new PropertyMetadata(null,
                                                                                                                     AppNamePropertyChangedCallback));

        /// <summary>
        /// Has no visual of its own; its callback only reruns ShowRenameBnt, which may show the
        /// alias in place of the name.
        /// </summary>
        public static readonly DependencyProperty AliasNameProperty = DependencyProperty.Register("AliasName",
                                                                                                typeof(string),
                                                                                                typeof(AppPhoneControl),
                                                                                                new PropertyMetadata(null,
                                                                                                                     AliasNamePropertyChangedCallback));

        /// <summary>
        /// The GUID also becomes the core button's Tag, which BntCoreLaunchClick reads back when it
        /// raises a launch.
        /// </summary>
        public static readonly DependencyProperty AppGuidProperty = DependencyProperty.Register("AppGuid",
                                                                                                typeof(string),
                                                                                                typeof(AppPhoneControl),
                                                                                                new PropertyMetadata(null,
                                                                                                                     AppGuidPropertyChangedCallback));
        /// <summary>
        /// Defaults to false, and change callbacks fire only on a real change, so the callback does
        /// not run at construction. That is why the constructor collapses BntApp itself.
        /// </summary>
        public static readonly DependencyProperty IsAppCoreProperty = DependencyProperty.Register("IsAppCore",
                                                                                       typeof(bool),
                                                                                       typeof(AppPhoneControl),
                                                                                       new PropertyMetadata(false,
                                                                                                            IsAppCorePropertyChangedCallback
                                                     ));
        /// <summary>
        /// Reads the default value of IsInDesignMode as registered for FrameworkElement. A visual
        /// designer overrides that default, while a normal run keeps it false, so this check needs
        /// no element instance.
        /// </summary>
        private static bool IsInDesignModeStatic
        {
            get
            {
                var dpd = DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement));

                return (bool)dpd.Metadata.DefaultValue;
            }
        }

        public event RoutedEventHandler ActionCommand
        {
            add { AddHandler(ActionEvent, value); }
            remove { RemoveHandler(ActionEvent, value); }
        }

        public AppPhoneControl()
        {
            InitializeComponent();

            // Placeholder text gives the designer something to draw. At runtime the core button
            // starts hidden, which matches the IsAppCore default of false.
            if (IsInDesignModeStatic)
            {
                TxtAppName.Text = "Test App";
                TxtAppGuid.Text = "Guid";
                BntApp.Content = "Name App";
            }
            else
            {
                BntApp.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The text is set before ShowRenameBnt runs, so when the name equals the GUID and an alias
        /// exists, the alias overwrites the name and not the other way round.
        /// </summary>
        private static void AppNamePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((AppPhoneControl)dependencyObject).TxtAppName.Text = (string)dependencyPropertyChangedEventArgs.NewValue;
            ((AppPhoneControl)dependencyObject).BntApp.Content = dependencyPropertyChangedEventArgs.NewValue;
            ((AppPhoneControl)dependencyObject).ShowRenameBnt();
        }

        public string AppName
        {
            get { return (string)GetValue(AppNameProperty); }
            // SetValue already fires the callback, which calls ShowRenameBnt. This extra call runs
            // only when code goes through this wrapper; bindings and XAML set the property
            // directly.
            set { SetValue(AppNameProperty, value); ShowRenameBnt(); }
        }

        private static void AliasNamePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((AppPhoneControl)dependencyObject).ShowRenameBnt();
        }
        
        public string AliasName
        {
            get { return (string)GetValue(AliasNameProperty); }
            set { SetValue(AliasNameProperty, value); ShowRenameBnt(); }
        }

        /// <summary>
        /// Shows the rename button only when the name equals a non-empty GUID. Example: AppName and
        /// AppGuid both "1a2b" with AliasName "Chess" give a visible button and the text "Chess".
        /// An empty alias leaves "1a2b" showing. In the other branch the button collapses, and
        /// TxtAppName keeps whatever was last written to it.
        /// </summary>
        private void ShowRenameBnt()
        {
            if (AppName == AppGuid && !string.IsNullOrEmpty(AppGuid))
            {
                BntRename.Visibility = Visibility.Visible;

                if (!string.IsNullOrEmpty(AliasName))
                {
                    TxtAppName.Text = AliasName;
                }
            }
            else
            {
                BntRename.Visibility = Visibility.Collapsed;
            }
        }

        private static void AppGuidPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((AppPhoneControl)dependencyObject).TxtAppGuid.Text = (string)dependencyPropertyChangedEventArgs.NewValue;
            ((AppPhoneControl)dependencyObject).BntApp.Tag = dependencyPropertyChangedEventArgs.NewValue;
            ((AppPhoneControl)dependencyObject).ShowRenameBnt();
        }

        public string AppGuid
        {
            get { return (string)GetValue(AppGuidProperty); }
            set { SetValue(AppGuidProperty, value); ShowRenameBnt(); }
        }

        /// <summary>
        /// Core apps get only the single launch button, and other apps get the StackAppinst action
        /// panel instead. This callback never shows both at once.
        /// </summary>
        private static void IsAppCorePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var value = (bool)dependencyPropertyChangedEventArgs.NewValue;

            if (value)
            {
                ((AppPhoneControl)dependencyObject).BntApp.Visibility = Visibility.Visible;
                ((AppPhoneControl)dependencyObject).StackAppinst.Visibility = Visibility.Collapsed;
            }
            else
            {
                ((AppPhoneControl)dependencyObject).BntApp.Visibility = Visibility.Collapsed;
                ((AppPhoneControl)dependencyObject).StackAppinst.Visibility = Visibility.Visible;
            }
        }

        public bool IsAppCore
        {
            get { return (bool)GetValue(IsAppCoreProperty); }
            set { SetValue(IsAppCoreProperty, value); }
        }

        /// <summary>
        /// Takes the name and GUID from the core button's Content and Tag, which the AppName and
        /// AppGuid callbacks keep in step, rather than from the text blocks.
        /// </summary>
        private void BntCoreLaunchClick(object sender, RoutedEventArgs e)
        {
            var actionEvent = ActionEvent;

            if (actionEvent != null)
            {
                var routedEventArgs = new AppPhoneEvent(AppPhoneAction.Launch, BntApp.Content.ToString(),
                                                        BntApp.Tag.ToString(), string.Empty)
                {
                    RoutedEvent = actionEvent
                };
                RaiseEvent(routedEventArgs);
            }
        }

        /// <summary>
        /// Uses the displayed text, so the name sent may be the alias that ShowRenameBnt wrote.
        /// </summary>
        private void BntLaunchClick(object sender, RoutedEventArgs e)
        {
            var actionEvent = ActionEvent;

            if (actionEvent != null)
            {
                var routedEventArgs = new AppPhoneEvent(AppPhoneAction.Launch, TxtAppName.Text, TxtAppGuid.Text, string.Empty)
                {
                    RoutedEvent = actionEvent
                };
                RaiseEvent(routedEventArgs);
            }
        }

        private void BntRemoveClick(object sender, RoutedEventArgs e)
        {
            var actionEvent = ActionEvent;

            if (actionEvent != null)
            {
                var routedEventArgs = new AppPhoneEvent(AppPhoneAction.Uninstall, TxtAppName.Text, TxtAppGuid.Text, string.Empty)
                {
                    RoutedEvent = actionEvent
                };
                RaiseEvent(routedEventArgs);
            }
        }

        private void BntExplorerClick(object sender, RoutedEventArgs e)
        {
            var actionEvent = ActionEvent;

            if (actionEvent != null)
            {
                var routedEventArgs = new AppPhoneEvent(AppPhoneAction.Explorer, TxtAppName.Text, TxtAppGuid.Text, string.Empty)
                {
                    RoutedEvent = actionEvent
                };
                RaiseEvent(routedEventArgs);
            }
        }

        /// <summary>
        /// The rename button only shows when the name equals a non-empty GUID. So the GUID field
        /// here holds that GUID, and the name sent is either the same GUID or the alias shown in
        /// its place.
        /// </summary>
        private void BntRenameClick(object sender, RoutedEventArgs e)
        {
            var actionEvent = ActionEvent;

            if (actionEvent != null)
            {
                var routedEventArgs = new AppPhoneEvent(AppPhoneAction.RenameCache, TxtAppName.Text, TxtAppGuid.Text, string.Empty)
                {
                    RoutedEvent = actionEvent
                };
                RaiseEvent(routedEventArgs);
            }
        }
    }
}
