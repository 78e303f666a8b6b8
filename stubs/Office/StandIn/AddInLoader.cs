// Stand-in for the VSTO runtime and the Office ribbon (not the real ones): loads an add-in the way the
// runtime does and calls the ribbon callbacks its XML names, as Office does. Tests and the example share it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;

namespace OfficeStandIn
{
    /// <summary>
    /// The host's log: what an add-in callback throws is written here and the host goes on.
    /// </summary>
    public static class HostLog
    {
        public static readonly List<string> Lines = new List<string>();

        public static void Write(string message)
        {
            lock (Lines)
                Lines.Add(message);
            Console.Error.WriteLine("[host] " + message);
        }

        public static void Error(string what, Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            Write(what + " threw " + e.GetType().Name + ": " + e.Message);
        }
    }

    /// <summary>
    /// The host's UI thread: an STA thread running a WinForms message loop. Like Office's, it keeps
    /// one synchronization context current for everything it runs, so awaits in the add-ins come
    /// back to it, and what an async callback throws is logged here.
    /// </summary>
    public class UiThread : SynchronizationContext, IDisposable
    {
        private Form _main;
        private readonly Thread _thread;

        public UiThread()
        {
            var ready = new ManualResetEventSlim();
            _thread = new Thread(() =>
            {
                // Mono's controls would put their own context in place when created (an add-in's
                // task pane at startup), one whose posts go to the thread that first made a control.
                WindowsFormsSynchronizationContext.AutoInstall = false;
                SetSynchronizationContext(this);
                System.Windows.Forms.Application.ThreadException += (s, e) => HostLog.Error("a callback", e.Exception);
                // Made on this thread, so that Invoke always runs here.
                _main = new Form { ShowInTaskbar = false, Opacity = 0 };
                _main.Shown += (s, e) => ready.Set();
                // A host's UI thread always has messages coming; Mono's modal loops only look at
                // a DialogResult set from a socket thread when a message arrives.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) => { };
                timer.Start();
                System.Windows.Forms.Application.Run(_main);
            });
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.IsBackground = true;
            _thread.Start();
            ready.Wait();
        }

        public T Invoke<T>(Func<T> func)
        {
            return (T)_main.Invoke(new Func<T>(() =>
            {
                SetSynchronizationContext(this);
                return func();
            }));
        }

        public void Invoke(Action action)
        {
            Invoke<object>(() => { action(); return null; });
        }

        /// <summary>
        /// Runs the action later on the UI thread and returns at once, as a click does.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            _main.BeginInvoke(new Action(() =>
            {
                SetSynchronizationContext(this);
                try { d(state); }
                catch (Exception e) { HostLog.Error("a callback", e); }
            }));
        }

        public void Post(Action action)
        {
            Post(s => action(), null);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        public void Dispose()
        {
            try { _main.Invoke(new Action(() => _main.Close())); } catch (Exception) { }
        }
    }

    public class RibbonUI : IRibbonUI
    {
        public int Invalidations { get; private set; }
        public readonly List<string> InvalidatedControls = new List<string>();

        public void Invalidate() { Invalidations++; }

        public void InvalidateControl(string ControlID) { InvalidatedControls.Add(ControlID); }

        public void InvalidateControlMso(string ControlID) { InvalidatedControls.Add(ControlID); }
    }

    public class TaskPanes : List<object>, CustomTaskPaneCollection
    {
        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var pane = new TaskPane(control, title, window);
            Add(pane);
            return pane;
        }

        public void BeginInit() { }

        public void EndInit() { }

        public void Dispose() { Clear(); }
    }

    /// <summary>
    /// A pane of one window holding the add-in's control; it starts hidden, and a change of Visible
    /// raises VisibleChanged, as the user showing or closing the pane does.
    /// </summary>
    public class TaskPane : CustomTaskPane
    {
        private bool _visible;

        public TaskPane(UserControl control, string title, object window)
        {
            Control = control;
            Title = title;
            Window = window;
        }

        public UserControl Control { get; private set; }
        public string Title { get; private set; }
        public object Window { get; private set; }
        public int Width { get; set; }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler VisibleChanged;

        public void Dispose() { Control.Dispose(); }
    }

    /// <summary>
    /// A host that hands its windows to the ribbon callbacks as their Context (Outlook): the window
    /// a ribbon belongs to or, for a control of a context menu, what was right-clicked.
    /// </summary>
    public interface IRibbonContextHost
    {
        object RibbonContext(string ribbonId, string contextMenu);
    }

    public partial class VstoFactory : Factory, RibbonFactory
    {
        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
        {
            return new TaskPanes();
        }

        public RibbonFactory GetRibbonFactory()
        {
            return this;
        }
    }

    /// <summary>
    /// The services the host hands to the add-in: its application object.
    /// </summary>
    public class HostServices : IServiceProvider
    {
        private readonly object _application;

        public HostServices(object application)
        {
            _application = application;
        }

        public object GetService(Type serviceType)
        {
            return serviceType.IsInstanceOfType(_application) ? _application : null;
        }
    }

    /// <summary>
    /// One ribbon XML the add-in gave for a ribbon id, with the callbacks it names.
    /// </summary>
    public class Ribbon
    {
        private static readonly string[] ControlKinds = { "tab", "group", "button", "toggleButton", "menu", "splitButton", "taskFormGroup", "category", "task", "taskGroup", "labelControl", "dynamicMenu", "gallery" };
        private readonly object _callbacks;

        public Ribbon(string ribbonId, string xml, object callbacks)
        {
            RibbonId = ribbonId;
            Xml = XDocument.Parse(xml);
            _callbacks = callbacks;
            UI = new RibbonUI();
            var onLoad = (string)Xml.Root.Attribute("onLoad");
            if (onLoad != null)
                Call(onLoad, UI);
        }

        public string RibbonId { get; private set; }
        public XDocument Xml { get; private set; }
        public RibbonUI UI { get; private set; }

        /// <summary>
        /// Gives the context of a control when the caller gives none, as Office always hands one.
        /// </summary>
        public IRibbonContextHost Host { get; set; }

        public IEnumerable<XElement> Controls
        {
            get { return Xml.Descendants().Where(e => e.Attribute("id") != null || e.Attribute("idMso") != null); }
        }

        public XElement Find(string id)
        {
            return Controls.FirstOrDefault(e => (string)e.Attribute("id") == id || (string)e.Attribute("idMso") == id);
        }

        /// <summary>
        /// What Office shows for one property of a control: the callback named in the XML, else
        /// the static attribute (label, enabled, visible ...), else null.
        /// </summary>
        public object Get(string id, string property, object context = null)
        {
            var control = Find(id);
            if (control == null)
                return null;
            context = context ?? DefaultContext(control);
            var callback = (string)control.Attribute("get" + char.ToUpper(property[0]) + property.Substring(1));
            if (callback != null)
                return Call(callback, new RibbonControl(id, context));
            return (string)control.Attribute(property);
        }

        /// <summary>
        /// A click: onAction, with the new pressed state for a toggle button.
        /// </summary>
        public void Click(string id, object context = null)
        {
            var control = Find(id);
            var action = control == null ? null : (string)control.Attribute("onAction");
            if (action == null)
                throw new ArgumentException("no onAction for " + id);
            context = context ?? DefaultContext(control);
            var ribbonControl = new RibbonControl(id, context);
            if (control.Name.LocalName == "toggleButton" || control.Name.LocalName == "checkBox")
            {
                var pressed = Get(id, "pressed", context);
                Call(action, ribbonControl, !(pressed is bool && (bool)pressed));
            }
            else
                Call(action, ribbonControl);
        }

        private object DefaultContext(XElement control)
        {
            if (Host == null)
                return null;
            var menu = control.Ancestors().FirstOrDefault(e => e.Name.LocalName == "contextMenu");
            return Host.RibbonContext(RibbonId, menu == null ? null : (string)menu.Attribute("idMso"));
        }

        private object Call(string name, params object[] args)
        {
            var method = _callbacks.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                HostLog.Write("no callback " + name + " with " + args.Length + " arguments");
                return null;
            }
            try
            {
                return method.Invoke(_callbacks, args);
            }
            catch (Exception e)
            {
                HostLog.Error(name, e);
                return null;
            }
        }
    }

    /// <summary>
    /// Starts an add-in as the VSTO runtime does: ThisAddIn(factory, services), Initialize,
    /// InitializeDataBindings, FinishInitialization (Startup), then the ribbon; OnShutdown at the end.
    /// </summary>
    public class AddInLoader
    {
        private readonly Dictionary<string, Ribbon> _ribbons = new Dictionary<string, Ribbon>();
        private IRibbonExtensibility _extensibility;
        private readonly object _application;

        public AddInLoader(Type addInType, object application)
        {
            _application = application;
            var factory = new VstoFactory();
            var ctor = addInType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .First(c => c.GetParameters().Length == 2);
            AddIn = (AddInBase)ctor.Invoke(new object[] { factory, new HostServices(application) });
            Call("Initialize");
            Call("InitializeDataBindings");
            Call("FinishInitialization");
        }

        public AddInBase AddIn { get; private set; }

        /// <summary>
        /// The ribbon for one ribbon id, asked for once as Office does.
        /// </summary>
        public Ribbon GetRibbon(string ribbonId)
        {
            Ribbon ribbon;
            if (!_ribbons.TryGetValue(ribbonId, out ribbon))
            {
                if (_extensibility == null)
                    _extensibility = (IRibbonExtensibility)Call("CreateRibbonExtensibilityObject");
                ribbon = new Ribbon(ribbonId, _extensibility.GetCustomUI(ribbonId), _extensibility);
                ribbon.Host = _application as IRibbonContextHost;
                _ribbons[ribbonId] = ribbon;
            }
            return ribbon;
        }

        public void Shutdown()
        {
            Call("OnShutdown");
        }

        private object Call(string name)
        {
            var method = typeof(AddInBase).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            try
            {
                return method.Invoke(AddIn, null);
            }
            catch (TargetInvocationException e)
            {
                HostLog.Error(name, e);
                return null;
            }
        }
    }
}
