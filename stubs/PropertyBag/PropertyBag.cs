// Stand-in for the outside PropertyBag classes that FlavourWinLib builds on: a small working
// replacement written from its callers. A PropertyBag is an ICustomTypeDescriptor, so a PropertyGrid
// shows one row per PropertySpec, with the editor of the spec's type, and reads and writes each value
// through the bag's GetValue and SetValue events. Compiled into FlavourWinLib.
using System;
using System.Collections;
using System.ComponentModel;

namespace FlavourWinLib
{
    public class PropertySpec
    {
        public string Name;
        public string TypeName;
        public string Category;
        public string Description;
        public object DefaultValue;
        public Attribute[] Attributes;

        public PropertySpec(string name, Type type, string category, string description, object defaultValue)
        {
            Name = name;
            TypeName = type.AssemblyQualifiedName;
            Category = category;
            Description = description;
            DefaultValue = defaultValue;
        }
    }

    public class PropertySpecEventArgs : EventArgs
    {
        public PropertySpec Property;
        public object Value;

        public PropertySpecEventArgs(PropertySpec property, object value)
        {
            Property = property;
            Value = value;
        }
    }

    public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);

    public class PropertySpecCollection : IEnumerable
    {
        private ArrayList specs = new ArrayList();

        public PropertySpec this[int index]
        {
            get { return (PropertySpec)specs[index]; }
        }

        public void Add(PropertySpec spec)
        {
            specs.Add(spec);
        }

        public bool Contains(string name)
        {
            return IndexOf(name) != -1;
        }

        public int IndexOf(string name)
        {
            for (int i = 0; i < specs.Count; i++)
                if (this[i].Name == name)
                    return i;
            return -1;
        }

        public IEnumerator GetEnumerator()
        {
            return specs.GetEnumerator();
        }
    }

    public class PropertyBag : ICustomTypeDescriptor
    {
        private PropertySpecCollection properties = new PropertySpecCollection();

        public event PropertySpecEventHandler GetValue;
        public event PropertySpecEventHandler SetValue;

        public PropertySpecCollection Properties
        {
            get { return properties; }
        }

        public PropertySpec FindPropertySpec(string name)
        {
            int i = properties.IndexOf(name);
            return i == -1 ? null : properties[i];
        }

        protected virtual void OnGetValue(PropertySpecEventArgs e)
        {
            if (GetValue != null)
                GetValue(this, e);
        }

        protected virtual void OnSetValue(PropertySpecEventArgs e)
        {
            if (SetValue != null)
                SetValue(this, e);
        }

        private class SpecDescriptor : PropertyDescriptor
        {
            private PropertyBag bag;
            private PropertySpec spec;

            public SpecDescriptor(PropertyBag bag, PropertySpec spec, Attribute[] attributes)
                : base(spec.Name, attributes)
            {
                this.bag = bag;
                this.spec = spec;
            }

            public override Type ComponentType { get { return bag.GetType(); } }
            public override bool IsReadOnly { get { return Attributes.Contains(ReadOnlyAttribute.Yes); } }
            public override Type PropertyType { get { return Type.GetType(spec.TypeName); } }
            /// <summary>
            /// DefaultValue is stored but never read. No row can be reset, and ShouldSerializeValue
            /// is always false, so a PropertyGrid never shows a value in bold as changed. The
            /// library's descriptor, by contrast, compares the current value with DefaultValue for
            /// these checks and resets a row to it.
            /// </summary>
            public override bool CanResetValue(object component) { return false; }
            public override void ResetValue(object component) { }
            public override bool ShouldSerializeValue(object component) { return false; }

            public override object GetValue(object component)
            {
                PropertySpecEventArgs e = new PropertySpecEventArgs(spec, null);
                bag.OnGetValue(e);
                return e.Value;
            }

            public override void SetValue(object component, object value)
            {
                bag.OnSetValue(new PropertySpecEventArgs(spec, value));
            }
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] filter)
        {
            ArrayList list = new ArrayList();
            foreach (PropertySpec spec in properties)
            {
                ArrayList attrs = new ArrayList();
                if (spec.Category != null)
                    attrs.Add(new CategoryAttribute(spec.Category));
                if (spec.Description != null)
                    attrs.Add(new DescriptionAttribute(spec.Description));
                if (spec.Attributes != null)
                    attrs.AddRange(spec.Attributes);
                SpecDescriptor pd = new SpecDescriptor(this, spec, (Attribute[])attrs.ToArray(typeof(Attribute)));
                bool wanted = true;
                if (filter != null)
                    foreach (Attribute a in filter)
                        wanted &= pd.Attributes.Contains(a);
                if (wanted)
                    list.Add(pd);
            }
            return new PropertyDescriptorCollection((PropertyDescriptor[])list.ToArray(typeof(PropertyDescriptor)));
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return ((ICustomTypeDescriptor)this).GetProperties(null);
        }

        AttributeCollection ICustomTypeDescriptor.GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
        string ICustomTypeDescriptor.GetClassName() { return TypeDescriptor.GetClassName(this, true); }
        string ICustomTypeDescriptor.GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
        TypeConverter ICustomTypeDescriptor.GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() { return null; }
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() { return TypeDescriptor.GetEvents(this, true); }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) { return this; }
    }
}
