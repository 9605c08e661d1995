/*
 * A command object, also shaped as a property element, that starts a process on a documentation
 * address built from one help Id. The Guid given to the constructor is the only state Execute
 * uses, and CanExecute always allows it. Value and Access are plain stored state; the element
 * methods return null or do nothing.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using norvavia.LIB;
using norvavia.LIB.Interface;
using norvavia.LIB.Class;
using Microsoft.Win32;

namespace norvavia.System.Controls.Design
{
    internal class OnlineHelpCommand : IProperty, IObjectElement, IDisposable, ICommand
    {
        private Guid id;
        private PropertyAccess access;
        private object propertyValue;

        public OnlineHelpCommand(Guid helpId)
        {
            id = helpId;
        }

        public Guid Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return "OnlineHelpCommand"; }
        }

        public object Value
        {
            get { return propertyValue; }
            set { propertyValue = value; }
        }

        public PropertyAccess Access
        {
            get { return access; }
        }

        /// <summary>
        /// Only the first call that passes a non-default value takes effect; later calls leave
        /// Access as it is.
        /// </summary>
        public void AccessInit(PropertyAccess value)
        {
            if (access == default(PropertyAccess)) access = value;
        }

        public Type ValueType
        {
            get { return typeof(string); }
        }

        public event EventHandler CanExecuteChanged;

        public event PropertyUpdateHandler PropertyChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Colon returns null here, so a caller casting its result to a view gets nothing from this
        /// element.
        /// </summary>
        public object Colon()
        {
            return null;
        }

        public void Dispose()
        {
        }

        public void Execute(object parameter)
        {
            // The address is the fixed prefix followed by the Guid in its default hyphenated form.
            string url = "http://docs.example/csharp/documentation/?documentid=" + id.ToString();
            Process.Start(url);
        }

        public IVariable GetField(Guid id)
        {
            return null;
        }

        public void InitElement(XmlNode schema, IGeneralObject parentObject)
        {
        }

        public void InitValue(object value)
        {
        }

        public void SetValue(object value, object valueOrigin = null)
        {
        }

        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            return null;
        }
    }
}
