// Stand-in for the VSTO runtime (not the real one): the add-in base class and the members the generated code calls.
using System;
using System.ComponentModel;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public interface Factory
    {
        CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent);
        Ribbon.RibbonFactory GetRibbonFactory();
    }

    public interface CustomTaskPaneCollection : IDisposable, ISupportInitialize
    {
        /// <summary>
        /// A pane for one window of the host (for Outlook an Explorer or Inspector).
        /// </summary>
        CustomTaskPane Add(System.Windows.Forms.UserControl control, string title, object window);
    }

    public interface CustomTaskPane : IDisposable
    {
        System.Windows.Forms.UserControl Control { get; }
        bool Visible { get; set; }
        int Width { get; set; }
        event EventHandler VisibleChanged;
    }

    public interface ICachedDataProvider
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }

    public class AddInBase : ISupportInitialize
    {
        private readonly IServiceProvider _serviceProvider;

        public AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            _serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>
        /// No document cache here: the generated code then skips its cached-data steps.
        /// </summary>
        protected ICachedDataProvider DataHost { get { return null; } }

        protected virtual void Initialize() { }

        protected virtual void InitializeDataBindings() { }

        protected virtual void FinishInitialization() { }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() { return null; }

        protected virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The host item is the service the host hands in for its type (the host application).
        /// </summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            return (T)_serviceProvider.GetService(type);
        }

        public void BeginInit() { }

        public void EndInit() { }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public interface RibbonFactory
    {
    }

    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory)
        {
        }

        protected T GetRibbonContextCollection<T>(object context) where T : RibbonCollectionBase
        {
            return (T)this;
        }
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index)
        {
        }
    }
}
