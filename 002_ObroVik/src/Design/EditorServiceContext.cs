using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ObroVik.Design
{
    /// <summary>
    /// provide ITypeDescriptorContext and IWindowsFormsEditorService, needed to call EditValue on a type editor (like CollectionEditor) at design-time, 
    /// outside the context of the property grid.
    /// </summary>
    internal class EditorServiceContext : IWindowsFormsEditorService, ITypeDescriptorContext
	{
        internal EditorServiceContext(ComponentDesigner designer)
        {
            _designer = designer;
        }

        internal EditorServiceContext(ComponentDesigner designer, PropertyDescriptor prop)
        {
            _designer = designer;
            _targetProperty = prop;

            if (prop == null)
            {
                // If we weren't given a prop to start with, check if there is a default prop
                // and it is an ICollection, if so, we'll fall thru to try and get a CollectionEditor.
                // If not, we leave it null and just apply our context against the IWindowsFormsEditorService interface
                PropertyDescriptor pd = TypeDescriptor.GetDefaultProperty(designer.Component);
                // Only a default property whose type implements ICollection is taken; any other
                // default property leaves _targetProperty null, so
                // ITypeDescriptorContext.PropertyDescriptor returns null and change notifications
                // carry no member.
                if (pd != null && typeof(ICollection).IsAssignableFrom(pd.PropertyType))
                {
                    _targetProperty = pd;
                }
            }
        }

        /// <summary>
        /// Each call adds another verb to the designer's Verbs collection, so building this twice
        /// for one designer shows the verb twice. OnEditItems reads _targetProperty, which is null
        /// unless a property was passed or a collection default property was found.
        /// </summary>
        internal EditorServiceContext(ComponentDesigner designer, PropertyDescriptor prop, string newVerbText)
            : this(designer, prop)
        {
            // if a new verb text was passed in, we need to add an associated verb to the designer
            // to invoke the collection editor
            _designer.Verbs.Add(new DesignerVerb(newVerbText, new EventHandler(OnEditItems)));
        }
        
        /// <summary>
        /// Opens the property's UITypeEditor modally and writes the result back only when a
        /// different object comes back. propName must name a property of objectToChange, and that
        /// property must have a UITypeEditor, or prop or editor is null here.
        /// </summary>
        public static object EditValue(ComponentDesigner designer, object objectToChange, string propName)
        {
            //get property of the actual collection(list) object
            PropertyDescriptor prop = TypeDescriptor.GetProperties(objectToChange)[propName];
            
            EditorServiceContext context = new EditorServiceContext(designer, prop);

            UITypeEditor editor = prop.GetEditor(typeof(UITypeEditor)) as UITypeEditor;
            object value = prop.GetValue(objectToChange);

            // invoke the collection editor modally 
            object newValue = editor.EditValue(context, context, value);

            // Reference comparison: a collection editor that edits the list in place and returns
            // the same instance skips SetValue, so the change is not written back through the
            // descriptor.
            if (newValue != value)
            {
                // if user hit ok to update the data, replace the property value with the updated value
                try
                {
                    prop.SetValue(objectToChange, newValue);
                }
                catch (CheckoutException)
                {
                    // user cancelled the checkout operation, (so don't need to do the edit below)
                }
            }
            // The edited value is returned even when SetValue was skipped after a cancelled
            // checkout, so callers cannot tell from this whether the property changed.
            return newValue;
        }

        // if an item editor verb was passed in, invoke the collection editor associated with the property
        private void OnEditItems(object sender, EventArgs e)
        {
            object value = _targetProperty.GetValue(_designer.Component);

            if (value != null)
            {
                // The editor is looked up from the value's type, not from _targetProperty, and
                // only a CollectionEditor is used; any other editor type leaves the verb doing
                // nothing.
                CollectionEditor ce = TypeDescriptor.GetEditor(value, typeof(UITypeEditor)) as CollectionEditor;
                
                if (ce != null )
                {
                    ce.EditValue(
                            this, // ITypeDescriptorContext interface 
                            this, // IServiceProvider interface
                            value);
                }
            }
        }

      #region ITypeDescriptorContext Members

        /// <summary>
        /// OnComponentChanged is raised with null old and new values; listeners only learn that
        /// _targetProperty of the component changed.
        /// </summary>
        void ITypeDescriptorContext.OnComponentChanged()
        {
            // called by the changeService to end the editvalue transaction
            ChangeService.OnComponentChanged(_designer.Component, _targetProperty, null, null);
        }

        bool ITypeDescriptorContext.OnComponentChanging()
        {
            // called by the changeService when change begins
            try
            {
                ChangeService.OnComponentChanging(_designer.Component, _targetProperty);
            }
            catch (CheckoutException ce)
            {
                // Only the shared Canceled instance means the user declined the checkout; any
                // other CheckoutException is rethrown to the editor.
                if (ce == CheckoutException.Canceled)
                {
                    // cancel any changes
                    return false; 
                }
                else
                {
                    throw;
                }
            }
            // proceed with changes
            return true;
        }

        IContainer ITypeDescriptorContext.Container
        {
            get 
            {
                // A component that is not sited has no container, and GetService then returns null
                // for every service except the two this class implements.
                if (_designer.Component.Site != null)
                {
                    return _designer.Component.Site.Container;
                }
                return null;
            }
        }

        object ITypeDescriptorContext.Instance
        {
            get { return _designer.Component; }
        }

        PropertyDescriptor ITypeDescriptorContext.PropertyDescriptor
        {
            get { return _targetProperty; }
        }

        #endregion

        #region IServiceProvider Members

        object IServiceProvider.GetService(Type serviceType)
        {
            // respond to requests for IWindowsFormsEditorService or ITypeDescriptorContext
            if (serviceType == typeof(ITypeDescriptorContext) ||
                serviceType == typeof(IWindowsFormsEditorService))
            {
                // Answering these two services here is what lets a type editor run outside the
                // property grid, because the site would not supply them.
                return this;
            }
               
            // otherwise get the service from the site
            if ((_designer.Component != null) && (_designer.Component.Site != null)) 
            {
                return _designer.Component.Site.GetService(serviceType);
            } 
            else 
            {
                return null;
            }   

        }

        #endregion

        #region IWindowsFormsEditorService Members

        // this is the main method we use to show the collection editor modally
        DialogResult IWindowsFormsEditorService.ShowDialog(Form dialog)
        {
            // IUIService keeps the dialog parented to and themed by the host IDE; without it the
            // dialog falls back to the component as owner, and the cast gives null when the
            // component is not an IWin32Window.
            IUIService uiService = (IUIService) ((IServiceProvider)this).GetService(typeof(IUIService));
            if (uiService != null)
            {
                return uiService.ShowDialog(dialog);
            }
            else
            {
                return dialog.ShowDialog(_designer.Component as IWin32Window);
            }
        }

        // we don't use these two methods. They would ordinarily be used for something where the 
        // runtime control used at design-time is already present, like the listbox or drop down control. 
        void IWindowsFormsEditorService.CloseDropDown()
        {
        }

        void IWindowsFormsEditorService.DropDownControl(Control control)
        {
        }
        #endregion

        // member data ------------
        private IComponentChangeService ChangeService
        {
            get
            {
                // Resolved on first use and cached; a null result is not cached, so the lookup is
                // repeated until the site supplies the service.
                if (_componentChangeSvc == null)
                {
                    _componentChangeSvc = (IComponentChangeService) ((IServiceProvider)this).GetService(typeof(IComponentChangeService));
                }

                return _componentChangeSvc;
            }
        }

        private IComponentChangeService _componentChangeSvc = null;
        private ComponentDesigner _designer;
        private PropertyDescriptor _targetProperty;
    }
}
