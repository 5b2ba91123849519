/*
 * Describes a control as a tree node holding its name, runtime type name, optional XAML and child
 * nodes, and gives each node a new Guid ID when it is constructed.
 */
using System;
using System.Windows;

namespace TelriVio
{
    /// <summary>
    /// This object contain a serialized copy of a control in images page
    /// </summary>
    public class PageElement
    {
        public PageElement()
        {
            ID = Guid.NewGuid();
        }

        public PageElement(FrameworkElement control)
        {
            ID = Guid.NewGuid();
            if (control.Name != string.Empty)
                Name = control.Name;
            else
                Name = string.Empty;
            // Full name of the runtime type, for example "System.Windows.Controls.Button" for a
            // button.
            TypeName = control.GetType().ToString();
        }

        private string m_Name;
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        private string m_TypeName;
        public string TypeName
        {
            get { return m_TypeName; }
            set { m_TypeName = value; }
        }

        public PageElement(string name, string typename)
        {
            ID = Guid.NewGuid();
            TypeName = typename;
            Name = name;
        }

        private Guid m_ID;
        public Guid ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public bool HasChild
        {
            // Reading this creates the children collection if it does not exist yet.
            get { return Children.Count > 0; }
        }

        private PageElementCollection m_Children;
        public PageElementCollection Children
        {
            get
            {
                // Created on first access and built with this node as its owner.
                if (m_Children == null)
                    m_Children = new PageElementCollection(this);
                return m_Children;
            }
        }

        public PageElement AddChild(PageElement el)
        {
            Children.Add(el);
            // Returns the added node so that calls can be chained to build nested levels.
            return el;
        }

        public PageElement AddChild(FrameworkElement el)
        {
            // Wraps the control in a new node that takes the control's name and type name, then
            // adds that node.
            return AddChild(new PageElement(el));
        }

        private string m_Xaml;
        public string Xaml
        {
            get { return m_Xaml; }
            set { m_Xaml = value; }
        }

        public string Version
        {
            get { return "1.0"; }
        }
    }
}
