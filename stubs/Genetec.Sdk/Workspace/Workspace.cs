// Stand-in for the host workspace's SDK (client side): the workspace with its engine, services and
// components, the module base, and the bases of the pages, config pages and report filters that
// the client plug-in derives from. The workspace itself (windows, report grid) is not rebuilt:
// these types only hold what the plug-in hands them. Not the host's code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Genetec.Sdk.Workspace.Services;

namespace Genetec.Sdk.Workspace
{
    public class Workspace
    {
        public Workspace(Engine sdk)
        {
            Sdk = sdk;
            Services = new ServiceCollection(this);
            Components = new ComponentCollection(this);
        }

        public Engine Sdk { get; }

        public ServiceCollection Services { get; }

        public ComponentCollection Components { get; }
    }

    public class ServiceCollection
    {
        private readonly Workspace workspace;
        private readonly List<IService> services = new List<IService>();

        internal ServiceCollection(Workspace workspace)
        {
            this.workspace = workspace;
        }

        public void Register(IService service)
        {
            service.Initialize(workspace);
            services.Add(service);
        }

        public void Unregister(IService service) => services.Remove(service);

        public T Get<T>() where T : class => services.OfType<T>().FirstOrDefault();
    }

    /// <summary>Pages, config pages, page descriptors and report filters the modules register.</summary>
    public class ComponentCollection
    {
        private readonly Workspace workspace;
        private readonly List<Component> components = new List<Component>();

        internal ComponentCollection(Workspace workspace)
        {
            this.workspace = workspace;
        }

        public void Register(Component component)
        {
            component.Initialize(workspace);
            components.Add(component);
        }

        public void Unregister(Component component) => components.Remove(component);
    }

    public abstract class Component
    {
        public Workspace Workspace { get; private set; }

        protected internal virtual void Initialize(Workspace workspace)
        {
            Workspace = workspace;
        }
    }
}

namespace Genetec.Sdk.Workspace.Modules
{
    /// <summary>The workspace creates each module of a plug-in assembly, hands it the workspace and loads it.</summary>
    public abstract class Module
    {
        public Workspace Workspace { get; private set; }

        public void Initialize(Workspace workspace)
        {
            Workspace = workspace;
        }

        public abstract void Load();

        public abstract void Unload();
    }
}

namespace Genetec.Sdk.Workspace.Services
{
    public interface IService
    {
        void Initialize(Workspace workspace);
    }
}

namespace Genetec.Sdk.Workspace.Pages
{
    public abstract class ConfigPage : Component, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public UIElement View { get; protected set; }

        public bool IsVisible { get; protected set; }

        public bool IsDirty { get; protected set; }

        protected abstract EntityType EntityType { get; }

        protected abstract string Name { get; }

        protected abstract ImageSource Image { get; }

        protected abstract Guid Entity { set; }

        protected abstract void Refresh();

        protected abstract void Save();

        protected virtual void Activate()
        {
        }

        protected virtual void Deactivate()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public abstract class PageDescriptor : Component
    {
        protected Engine m_sdk;

        public abstract ImageSource Icon { get; }

        public abstract ImageSource Thumbnail { get; }

        public abstract string Name { get; }

        public abstract Guid Type { get; }

        public virtual Guid CategoryId => Guid.Empty;

        public virtual bool HasPrivilege() => true;

        protected internal override void Initialize(Workspace workspace)
        {
            base.Initialize(workspace);
            m_sdk = workspace.Sdk;
        }
    }

    /// <summary>Names the descriptor that the workspace shows the page under.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PageAttribute : Attribute
    {
        public PageAttribute(Type descriptorType)
        {
            DescriptorType = descriptorType;
        }

        public Type DescriptorType { get; }
    }

    public abstract class Page : Component
    {
    }

    public abstract class ReportPage : Page
    {
        public abstract List<ReportField> Fields { get; }

        protected abstract bool DisplayEntityFilter { get; }

        protected abstract bool DisplayTimeRangeFilter { get; }

        protected abstract List<EntityType> EntityTypes { get; }

        protected abstract SortDescriptionCollection CustomSortDescriptionCollection { get; }

        protected abstract ReportFilter CustomFilter { get; }

        protected abstract void Deserialize(byte[] data);

        protected abstract byte[] Serialize();
    }

    public enum ReportFieldType { Text, Time, Entity, Image }

    public class ReportField
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public ReportFieldType Type { get; set; }

        public bool IsSource { get; set; }

        public int InitialWidth { get; set; }

        public int ImageMaxWidth { get; set; }

        public int ImageMaxHeight { get; set; }
    }

    /// <summary>A filter panel of a report; its FilterData is what the report's query carries.</summary>
    public abstract class ReportFilter : Component
    {
        public event EventHandler Modified;

        public UIElement Content { get; protected set; }

        protected abstract string FilterName { get; }

        protected abstract bool IsStateValid { get; }

        protected abstract string FilterData { get; set; }

        protected virtual void Initialize()
        {
        }

        protected void OnModified() => Modified?.Invoke(this, EventArgs.Empty);
    }
}

namespace Genetec.Sdk.Entities
{
    public static class EntityIcons
    {
        /// <summary>The workspace draws entity icons; the stand-in gives a blank 16 x 16 one.</summary>
        public static ImageSource GetIcon(this Entity entity, bool small)
        {
            return BitmapSource.Create(16, 16, 96, 96, PixelFormats.Bgra32, null, new byte[16 * 16 * 4], 16 * 4);
        }
    }
}
