// Stand-in for the context the Properties window gives a property editor
// (System.ComponentModel.ITypeDescriptorContext): the component whose property is edited, the
// property, and the services of the designer host it is sited in; the editor service comes from
// this context too. Changes are announced through the host's IComponentChangeService.
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;

namespace VisualStudio.Stubs
{
    public class TypeDescriptorContext : ITypeDescriptorContext
    {
        private readonly IServiceProvider services;

        public TypeDescriptorContext(IServiceProvider services, object instance, PropertyDescriptor property, IWindowsFormsEditorService editorService)
        {
            this.services = services;
            Instance = instance;
            PropertyDescriptor = property;
            EditorService = editorService;
        }

        public object Instance { get; }
        public PropertyDescriptor PropertyDescriptor { get; }
        public IWindowsFormsEditorService EditorService { get; }
        public IContainer Container => (Instance as IComponent)?.Site?.Container;

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IWindowsFormsEditorService))
                return EditorService;
            if (serviceType == typeof(ITypeDescriptorContext))
                return this;
            return services?.GetService(serviceType);
        }

        public bool OnComponentChanging()
        {
            var changes = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            try
            {
                changes?.OnComponentChanging(Instance, PropertyDescriptor);
                return true;
            }
            catch (CheckoutException)
            {
                return false;
            }
        }

        public void OnComponentChanged()
        {
            var changes = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            changes?.OnComponentChanged(Instance, PropertyDescriptor, null, null);
        }
    }
}
