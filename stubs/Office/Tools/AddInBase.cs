// Stand-in for the VSTO runtime's add-in base (Microsoft.Office.Tools.AddInBase, Factory, IHostItemProvider, ICachedDataProvider).
// The VSTO runtime calls the protected lifecycle methods; here OutlookHost.AddInHost calls them through the internal Run* methods.
using System;
using System.ComponentModel;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public interface Factory
    {
        CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, IHostItemProvider hostItemProvider, string primaryCookie, string identifier, object containerComponent);
    }

    public interface IHostItemProvider
    {
        object GetHostObject(Type primaryType, string primaryCookie);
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

    public abstract class AddInBase : Component
    {
        private readonly IServiceProvider serviceProvider;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>Office add-ins keep no cached data: null, as the generated code allows.</summary>
        public ICachedDataProvider DataHost => serviceProvider?.GetService(typeof(ICachedDataProvider)) as ICachedDataProvider;

        public void BeginInit() { }
        public void EndInit() { }

        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            var provider = (IHostItemProvider)serviceProvider.GetService(typeof(IHostItemProvider));
            return (T)provider.GetHostObject(type, primaryCookie);
        }

        protected virtual void Initialize() { }
        protected virtual void FinishInitialization() { }
        protected virtual void InitializeDataBindings() { }
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;
        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);
        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        internal void RunInitialize() => Initialize();
        internal IRibbonExtensibility RunCreateRibbonExtensibilityObject() => CreateRibbonExtensibilityObject();
        internal void RunInitializeDataBindings() => InitializeDataBindings();
        internal void RunFinishInitialization() => FinishInitialization();
        internal void RunShutdown() => OnShutdown();
    }
}
