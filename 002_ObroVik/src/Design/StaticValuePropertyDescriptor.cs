/*
 * Wraps another property descriptor: the base constructor copies its name and attributes, and
 * type, get, set and reset calls are forwarded to it. The property is reported as writable, not
 * design-time only, and never resettable or serialized. SetValue also keeps the last value in
 * m_value and raises ValueChanged; m_value and the two Type fields are read only when no wrapped
 * descriptor is held.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace ObroVik.Design
{
    internal class StaticValuePropertyDescriptor : PropertyDescriptor
    {
        public StaticValuePropertyDescriptor(PropertyDescriptor pd, Attribute[] atttributes)
            : base(pd, atttributes)
        {
            m_pd = pd;
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override Type ComponentType
        {
            get
            {
                if (m_pd != null)
                    return m_pd.ComponentType;
                else
                    return m_compType;
            }
        }

        public override Type PropertyType
        {
            get
            {
                if (m_pd != null)
                    return m_pd.PropertyType;
                else
                    return m_PropType;
            }
        }

        public override bool DesignTimeOnly
        {
            get { return false; }
        }

        public override Object GetValue(Object component)
        {
            if (m_pd != null)
                return m_pd.GetValue(component);
            else
                return m_value;
        }

        public override void SetValue(Object component, Object value)
        {
            // Stored before forwarding, so subclasses can read the last value set through m_value.
            m_value = value;
            if (m_pd != null)
                m_pd.SetValue(component, m_value);
            // Notifies handlers attached through AddValueChanged for this component.
            OnValueChanged(component, new EventArgs());
        }

        public override void ResetValue(Object component)
        {
            if (m_pd != null)
                m_pd.ResetValue(component);
        }

        public override bool CanResetValue(Object component)
        {
            return false;
        }

        public override bool ShouldSerializeValue(Object component)
        {
            // CanResetValue always returns false, so this always returns false.
            return CanResetValue(component);
        }
                     
        private Type m_compType;
        private Type m_PropType;
        private PropertyDescriptor m_pd = null;
        protected Object m_value = null;
    }

}
