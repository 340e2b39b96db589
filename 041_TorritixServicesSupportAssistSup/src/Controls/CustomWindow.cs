/*
 * A WPF window base class that draws its own frame from the default style for its type.
 * OnInitialized binds four routed commands (close, minimize, maximize, restore) to static
 * handlers. OnApplyTemplate finds the template's header part, makes double-clicking it toggle
 * between maximized and normal, and binds the WindowChrome caption height to the header's height
 * so the header acts as the title bar. The status bar is hidden while the window is maximized. It
 * is recomputed on Loaded and on every state change.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;

namespace Torritix.Services.SupportAssist.SupportAssistUI.Controls
{
    public class CustomWindow : Window
    {
        //Private Variables
        private Border headerContainer;

        /// <summary>
        /// Owned by CustomWindow so template buttons can reference them; they do nothing until
        /// OnInitialized adds the matching CommandBindings.
        /// </summary>
        public static readonly RoutedUICommand CloseCommand = new RoutedUICommand("Close", "Close", typeof(CustomWindow));
        public static readonly RoutedUICommand MaxCommand = new RoutedUICommand("Maximize", "Maximize", typeof(CustomWindow));
        public static readonly RoutedUICommand MinCommand = new RoutedUICommand("Minimize", "Minimize", typeof(CustomWindow));
        public static readonly RoutedUICommand RestoreCommand = new RoutedUICommand("Restore", "Restore", typeof(CustomWindow));
        public static readonly DependencyProperty StatusBarTextProperty = DependencyProperty.Register("StatusBarText", typeof(string), typeof(CustomWindow), new PropertyMetadata(string.Empty));
        /// <summary>
        /// The registered default is Visible, but the constructor replaces it with Collapsed.
        /// </summary>
        public static readonly DependencyProperty StatusBarVisibilityProperty = DependencyProperty.Register("StatusBarVisibility", typeof(Visibility), typeof(CustomWindow), new PropertyMetadata(Visibility.Visible));

        static CustomWindow()
        {
            // Makes WPF use the style keyed by CustomWindow; without it the plain Window template
            // is used and PART_Header would not exist.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomWindow), new FrameworkPropertyMetadata(typeof(CustomWindow)));
        }

        public string StatusBarText
        {
            get { return (string)GetValue(StatusBarTextProperty); }
            set { SetValue(StatusBarTextProperty, value); }
        }
        public Visibility StatusBarVisibility
        {
            get { return (Visibility)GetValue(StatusBarVisibilityProperty); }
            set { SetValue(StatusBarVisibilityProperty, value); }
        }

        public CustomWindow()
        {
            // Stays collapsed until Loaded, when the real window state is known.
            StatusBarVisibility = Visibility.Collapsed;
            Loaded += new RoutedEventHandler(OnLoaded);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateStatusBarVisibility();
        }

        private void UpdateStatusBarVisibility()
        {
            // Example: Maximized gives Collapsed; Normal or Minimized gives Visible.
            StatusBarVisibility = WindowState == WindowState.Maximized ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            
            base.OnApplyTemplate();
            // The template must supply a Border named PART_Header: another element type fails this
            // cast, and a missing part leaves null, which fails on the next line.
            headerContainer = (Border)GetTemplateChild("PART_Header");
            headerContainer.MouseLeftButtonDown += new MouseButtonEventHandler(OnHeaderMouseLeftButtonDown);
            // Relies on the style attaching a WindowChrome to this window; the binding below
            // targets it.
            WindowChrome wc = WindowChrome.GetWindowChrome(this);
            Binding b = new Binding("ActualHeight");
            b.Source = headerContainer;
            b.Mode = BindingMode.OneWay;
            // One-way from the header, so the system caption area grows and shrinks with the
            // header's rendered height and the whole header can drag the window.
            BindingOperations.SetBinding(wc, WindowChrome.CaptionHeightProperty, b);
        }

        private void OnHeaderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only double clicks act: Normal becomes Maximized, and any other state, including
            // Maximized, becomes Normal.
            if (e.ClickCount == 2) WindowState = (WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal);
        }

        /// <summary>
        /// Raises the StateChanged event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // Runs after the base call so the status bar follows the state the window has just
            // entered.
            UpdateStatusBarVisibility();
        }

        /// <summary>
        /// Raises the Initialized event. This method is invoked whenever IsInitialized is set to true internally.
        /// </summary>
        /// <param name="e">The RoutedEventArgs that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            // The handlers are static; each receives the window holding the binding as sender and
            // casts it to Window.
            CommandBinding CmdBndClose = new CommandBinding(CustomWindow.CloseCommand, CustomWindow.Close);
            CommandBinding CmdBndMinimize = new CommandBinding(CustomWindow.MinCommand, CustomWindow.Minimize);
            CommandBinding CmdBndMaximize = new CommandBinding(CustomWindow.MaxCommand, CustomWindow.Maximize);
            CommandBinding CmdBndRestore = new CommandBinding(CustomWindow.RestoreCommand, CustomWindow.Restore);

            this.CommandBindings.Add(CmdBndClose);
            this.CommandBindings.Add(CmdBndMinimize);
            this.CommandBindings.Add(CmdBndMaximize);
            this.CommandBindings.Add(CmdBndRestore);

            // Called after the bindings are added, so they already exist when Initialized handlers
            // run.
            base.OnInitialized(e);
        }

        private static void Close(object sender, ExecutedRoutedEventArgs args)
        {

            ((Window)sender).Close();
        }

        private static void Maximize(object sender, ExecutedRoutedEventArgs args)
        {
            ((Window)sender).WindowState = WindowState.Maximized;
        }

        private static void Minimize(object sender, ExecutedRoutedEventArgs args)
        {
            ((Window)sender).WindowState = WindowState.Minimized;
        }

        private static void Restore(object sender, ExecutedRoutedEventArgs args)
        {
            ((Window)sender).WindowState = WindowState.Normal;
        }
    }
}
