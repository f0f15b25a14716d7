/*
 * A window that hosts a viewer element, shows OK/Cancel or Close buttons according to its edit
 * mode, and hands saving to handlers of its Save event. The static Show methods build windows
 * through InitializeWindow. For single-instance use they instead return a window already
 * registered under the same key. Setting Key registers the window in a static key-to-windows map,
 * and OnClosed removes it and disposes a disposable viewer. Saves run through DoSave, which turns
 * the result the handlers leave on the event args into either a message box or a true return that
 * lets OK close the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Priveria.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ContainerWindow.xaml
    /// </summary>
    public partial class ContainerWindow : Window
    {
        /// <summary>
        /// The default is ReadOnly. Button panels and window style follow only the EditMode CLR
        /// setter, so a value set straight through SetValue, for instance by a binding, changes
        /// none of them.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register("EditMode", typeof(ContainerWindowEditMode), typeof(ContainerWindow), new PropertyMetadata(ContainerWindowEditMode.ReadOnly));
        public event ContainerWindowSaveEventHandler Save;
        private string _key = null;
        private bool _isClosed = false;
        /// <summary>
        /// Each key maps to the windows registered under it, in registration order. Lists emptied
        /// by UnregisterInstance are dropped from the map.
        /// </summary>
        private static Dictionary<string, IList<ContainerWindow>> Instances = new Dictionary<string, IList<ContainerWindow>>();

        /// <summary>
        /// Every handler receives the same args object, so whatever is left on it after the last
        /// handler runs decides what DoSave sees.
        /// </summary>
        protected void OnSave(ContainerWindowSaveEventArgs e)
        {
            var handler = Save;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises Save with fresh args and ignores whatever the handlers put on them.
        /// </summary>
        protected virtual void OnSave()
        {
            OnSave(new ContainerWindowSaveEventArgs(this));
        }

        #region constructors
        public ContainerWindow()
        {
            InitializeComponent();
        }

        static ContainerWindow()
        {
        }
        #endregion //constructors

        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                // Uses an ordinal comparison, so keys that differ only in case count as different
                // and register separately.
                if (String.Equals(_key, value, StringComparison.Ordinal))
                {
                    return; //don't set twice
                }
                // Setting a null or empty key removes the window from the map and registers it
                // nowhere.
                if (!String.IsNullOrEmpty(_key))
                {
                    //remove us from any previously set key
                    UnregisterInstance(this);
                }
                // _key must be stored before RegisterInstance runs, because that method reads
                // window.Key to choose the list.
                _key = value;
                if (!String.IsNullOrEmpty(_key))
                {
                    //associate us with the new key
                    RegisterInstance(this);
                }
            }
        }

        public UIElement Viewer
        {
            get
            {
                // Returns null when the content is not a UIElement.
                return ctlContent.Content as UIElement;
            }
            set
            {
                ctlContent.Content = value;
            }
        }

        public ContainerWindowEditMode EditMode
        {
            get
            {
                return (ContainerWindowEditMode)GetValue(EditModeProperty);
            }
            set
            {
                SetValue(EditModeProperty, value);

                // Only ReadWrite offers OK and Cancel; ReadOnly and ReadWriteNoCancel close with Close.
                pnlOkCancel.Visibility = value == ContainerWindowEditMode.ReadWrite ? Visibility.Visible : Visibility.Collapsed;
                pnlClose.Visibility = value == ContainerWindowEditMode.ReadOnly || value == ContainerWindowEditMode.ReadWriteNoCancel ? Visibility.Visible : Visibility.Collapsed;

                // SplashWindow shows neither button panel, since both visibility tests above leave
                // it out.
                if (value == ContainerWindowEditMode.SplashWindow)
                {
                    //most attributes will already be set in XAML
                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    this.WindowStyle = System.Windows.WindowStyle.None;
                }
                else
                {
                    //default back to defaults
                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                    this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                }
            }
        }

        #region Event handling
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            if (!DoSave())
            {
                //failed to save - keep the window open
                return;
            }
            Close();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btClose_Click(object sender, RoutedEventArgs e)
        {
            Close();   
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e.Cancel)
            {
                return;
            }
            // DoSave's result is not checked here, so the window closes whether or not the save
            // succeeds. A failure only shows its message box.
            if (EditMode == ContainerWindowEditMode.ReadWriteNoCancel)
            {
                //changes are always saved on close in this mode
                DoSave();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Dropping the window from the map lets a later single-instance Show build a new
            // window for this key instead of returning this closed one.
            UnregisterInstance(this);
            if (Viewer != null)
            {
                var disposableViewer = Viewer as IDisposable;
                if (disposableViewer != null)
                {
                    disposableViewer.Dispose();
                }
            }
            _isClosed = true;
        }
        #endregion //Event handling

        #region Save handling
        /// <summary>
        /// Returns true only when a handler marked the args handled and left SaveResult at Success.
        /// Every other outcome shows a message box and returns false, which keeps the window open
        /// on OK.
        /// </summary>
        private bool DoSave()
        {
            var saveEventArgs = new ContainerWindowSaveEventArgs(this);
            OnSave(saveEventArgs);
            if (!saveEventArgs.IsHandled)
            {
                //no-one's wired up to do the save
                MessageBox.Show("The save operation is not implemented. Your changes may not have been saved.", "Internal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            else if (saveEventArgs.SaveResult == ContainerWindowSaveResult.Failure)
            {
                // A handler's own error message is shown when it supplies one.
                var message = String.IsNullOrEmpty(saveEventArgs.SaveErrorMessage) ? "The save operation failed for an unspecified reason. Your changes have not been saved" : saveEventArgs.SaveErrorMessage;
                MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            else if (saveEventArgs.SaveResult != ContainerWindowSaveResult.Success)
            {
                //this is an internal error, not an operational error
                MessageBox.Show("The save operation returned an unexpected result. Your changes may not have been saved.", "Internal Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }
        #endregion //Save handling

        #region Window finding and loading
        /// <summary>
        /// With several windows under one key, the first one registered is returned.
        /// </summary>
        public static bool TryGetInstance(string key, out ContainerWindow window)
        {
            IList<ContainerWindow> containerWindows;
            if (TryGetInstances(key, out containerWindows) && containerWindows != null && containerWindows.Count > 0)
            {
                //return the first one
                window = containerWindows[0];
                return true;
            }
            window = null;
            return false;
        }

        private static bool TryGetInstances(string key, out IList<ContainerWindow> instances)
        {
            // Null or empty keys are never registered, so they always report no instances.
            if (String.IsNullOrEmpty(key))
            {
                instances = null;
                return false;
            }
            return Instances.TryGetValue(key, out instances);
        }

        private static void RegisterInstance(ContainerWindow window)
        {
            var key = window.Key;
            if (String.IsNullOrEmpty(key))
            {
                return;
            }
            IList<ContainerWindow> instances;
            if (!TryGetInstances(key, out instances))
            {
                instances = new List<ContainerWindow>();
                Instances.Add(key, instances);
            }
            instances.Add(window);
        }

        private static void UnregisterInstance(ContainerWindow window)
        {
            if (window == null)
            {
                return;
            }
            // The key list is copied because Instances.Remove inside the loop would otherwise
            // break the enumeration of Instances.Keys.
            foreach (var key in new List<string>(Instances.Keys))
            {
                var instances = Instances[key];
                // i advances only when nothing is removed, so consecutive matches are all caught:
                // [w, w, x] becomes [w, x] and then [x], with i still 0.
                for (int i = 0; i < instances.Count; )
                {
                    if (instances[i] == window)
                    {
                        instances.RemoveAt(i);
                    }
                    else
                    {
                        i++; 
                    }
                }
                if (instances.Count == 0)
                {
                    //remove the empty
                    Instances.Remove(key);
                }
            }
        }

        /// <summary>
        /// The viewer factory is called with the key and context only when a new window is built.
        /// With singleInstanceOnly and an open window for the key, that window is focused and
        /// returned as it is, keeping its title, mode and handler.
        /// </summary>
        public static ContainerWindow Show(string key, string title, ContainerWindowEditMode editMode, Func<string, object, UIElement> viewerInitializer, object viewerContext, bool singleInstanceOnly = true, ContainerWindowSaveEventHandler saveHandler = null, double? width = null, double? height = null, bool showWindow = true)
        {
            //use the factory method to build the window each time to avoid issues with re-opening a closed window
            ContainerWindow window = null;
            if (singleInstanceOnly && TryGetInstance(key, out window))
            {
                //we've already got one open, focus it
                window.Focus();
                return window;
            }
            //build the new window
            UIElement viewer = viewerInitializer(key, viewerContext);
            // InitializeWindow registers the window under its key even when showWindow is false,
            // so later single-instance calls find and return it.
            window = InitializeWindow(key, title, editMode, viewer, saveHandler, width, height);
            if (showWindow)
            {
                //go
                window.Show();
            }
            //and done
            return window;
        }

        /// <summary>
        /// Uses the same lookup as the overload above, but the caller builds the viewer, so that
        /// viewer stays unused when an existing window is returned.
        /// </summary>
        public static ContainerWindow Show(string key, string title, ContainerWindowEditMode editMode, UIElement viewer, bool singleInstanceOnly = true, ContainerWindowSaveEventHandler saveHandler = null, double? width = null, double? height = null, bool showWindow = true, Window ownerWindow = null)
        {
            //use the factory method to build the window each time to avoid issues with re-opening a closed window
            ContainerWindow window = null;
            if (singleInstanceOnly && TryGetInstance(key, out window))
            {
                //we've already got one open, focus it
                window.Focus();
                return window;
            }
            //build the new window
            window = InitializeWindow(key, title, editMode, viewer, saveHandler, width, height);
            if (showWindow)
            {
                // The owner and centring are applied only when the window is shown here; with
                // showWindow false, the caller sets them.
                if (ownerWindow != null)
                {
                    window.Owner = ownerWindow;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;                    
                }
                //go
                window.Show();
            }
            //and done
            return window;
        }

        private static ContainerWindow InitializeWindow(string key, string title, ContainerWindowEditMode editMode, UIElement viewer, ContainerWindowSaveEventHandler saveHandler = null, double? width = null, double? height = null)
        {
            // Key is assigned first, so the window is in the map before Title, EditMode and Viewer
            // are set. EditMode goes through its CLR setter, so the button panels are updated.
            var window = new ContainerWindow() 
            { 
                Key = key,
                Title = title,
                EditMode = editMode,
                Viewer = viewer, //explicit wire-up just in case
            };

            // Only this one handler is attached here; callers can add more to Save afterwards.
            if (saveHandler != null)
            {
                window.Save += saveHandler;
            }

            if (width.HasValue)
            {
                //caller has overridden the default window width
                window.Width = width.Value;
            }
            if (height.HasValue)
            {
                //caller has overriden the default window height
                window.Height = height.Value;
            }
            return window;
        }
        #endregion
    }
}
