/*
 * Exposes a WPF ICommand whose behaviour runs through four connection variables built from an XML
 * schema. InitElement must run first: it reads Name and Id from the schema node and three
 * connector ids from its ControlInit child, and hooks handlers on the reply and changed variables.
 * CanExecute pushes the parameter into the can-execute variable and returns the flag that the
 * reply handler last wrote. Execute pushes the parameter into the execute variable and then clears
 * all four variables, and GetField and GetAllConnector let outside code find those variables by
 * Guid.
 */
using System;
using System.Collections.Generic;
using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;
using System.Windows.Input;
using System.Xml;

namespace norvavia.WPF.Controls.ControlObjects
{
    public class Command : IProperty, IObjectElement, IDisposable, ICommand
    {
        IVariable canExecute = null;
        IVariable canExecuteReply = null;
        IVariable canExecuteChanged = null;
        IVariable execute = null;
        PropertyAccess access = PropertyAccess.NotSet;
        #region command implements
        /// <summary>
        /// Starts true and is reset to true at each CanExecute call, so the command stays enabled
        /// unless a reply sets it false.
        /// </summary>
        bool canExecuteFlag = true;
        public event EventHandler CanExecuteChanged;
        #endregion

        #region IObjectElement

        public void InitElement(XmlNode schema, IGeneralObject parentObject)
        {
            // Needs a ControlInit child holding the three connector id attributes; if it is
            // missing, the first attribute read throws.
            XmlNode initNode = schema.SelectSingleNode("ControlInit");

            name = schema.Attributes["Name"].Value;
            id = new Guid(schema.Attributes["Id"].Value);

            #region connectors
            //CanExecute
            canExecute = new ConnectionVariable(typeof(Object));
            this.canExecute.Id = new Guid(initNode.Attributes["CanExecuteParameterId"].Value);

            //CanExecuteResult
            canExecuteReply = new ConnectionVariable(typeof(Boolean));
            this.canExecuteReply.Id = new Guid(initNode.Attributes["CanExecuteResultId"].Value);
            this.canExecuteReply.VariableUpdate += CanExecuteReply_VariableUpdate;

            //CanExecuteChanged
            canExecuteChanged = new ConnectionVariable(typeof(Object));
            this.canExecuteChanged.Id = new Guid(initNode.Attributes["CanExecuteChangedId"].Value);
            this.canExecuteChanged.VariableUpdate += CanExecuteChanged_VariableUpdate;

            //Execute
            execute = new ConnectionVariable(typeof(Object));
            // The execute connector reuses the element's own Id rather than a ControlInit
            // attribute, so a lookup by the command's Id reaches it unless an earlier connector
            // has the same id.
            this.execute.Id = new Guid(schema.Attributes["Id"].Value);
            #endregion
        }
        
        /// <summary>
        /// Copying the event to a local before the null check keeps the raise from hitting a
        /// handler list that was emptied in between.
        /// </summary>
        private void CanExecuteChanged_VariableUpdate(object sender, IVariableEventArgs e)
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            
        }

        public PropertyAccess Access
        {
            get
            {
                return access;
            }
        }

        public void AccessInit(PropertyAccess value)
        {
            // Access can be set only once; later calls are ignored while it is anything other than
            // NotSet.
            if (this.access == PropertyAccess.NotSet)
                this.access = value;
        }

        private void CanExecuteReply_VariableUpdate(object sender, IVariableEventArgs e)
        {

            // Unboxing cast, so a reply value that is null or not a Boolean throws.
            this.canExecuteFlag = (Boolean)e.Value;
        }

        public Boolean CanExecute(object parameter)
        {
            // Example: the flag resets to true, the parameter is assigned, and if a connected
            // reply of false reaches CanExecuteReply_VariableUpdate before the return, false is
            // returned; with no reply, true is returned.
            canExecuteFlag = true;
            if (this.canExecute != null)
                this.canExecute.Value = parameter;
            return canExecuteFlag;
        }

        public void Execute(object parameter)
        {
            // Reference comparison on object: when the same instance is passed again, SendUpdate
            // sends it again instead of assigning the same value.
            if (this.execute.Value == parameter)
                this.execute.SendUpdate();
            else
                this.execute.Value = parameter;

            // Every connector is cleared after each execution, so no parameter or reply is left
            // held in them until the next call.
            this.canExecute.ClearData();
            this.canExecuteReply.ClearData();
            this.canExecuteChanged.ClearData();
            this.execute.ClearData();
        }

        public void Dispose()
        {
            // Removes the handlers added in InitElement before clearing, so late updates no longer
            // reach this command.
            this.canExecuteReply.VariableUpdate -= CanExecuteReply_VariableUpdate;
            this.canExecuteChanged.VariableUpdate -= CanExecuteChanged_VariableUpdate;

            this.canExecute.ClearData();
            this.canExecuteReply.ClearData();
            this.canExecuteChanged.ClearData();
            this.execute.ClearData();
        }
        #endregion

        #region IProperty
        string name;
        Guid id;
       
        public event PropertyUpdateHandler PropertyChanged;
        public object Value
        {
            get
            {
                // Returns the command itself, matching ValueType; the setter, SetValue and
                // InitValue ignore what they are given.
                return this;
            }
            set
            { }
        }
        public void SetValue(object value, Object valueOrigin = null)
        { }

        public void InitValue(object value)
        {}

        public Type ValueType
        {
            get { return typeof(ICommand); }
        }

        public String Name 
        { 
            get{return this.name;}
        }

        public Guid Id
        { 
            get{return this.id;}
        }
        #endregion
        #region IObjectElement
        IVariable IObjectElement.GetField(Guid id)
        {
            // Checked in order, the first match wins; an unknown id gives null.
            if (canExecute != null && canExecute.Id == id)
                return canExecute;
            else if (canExecuteReply != null && canExecuteReply.Id == id)
                return canExecuteReply;
            else if (canExecuteChanged != null && canExecuteChanged.Id == id)
                return canExecuteChanged;
            else if (execute.Id == id)
                return execute;
            else
                return null;
        }

        public object Colon()
        {
            return null;
        }

        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            List<KeyValuePair<Guid, IVariable>> result = new List<KeyValuePair<Guid, IVariable>>();

            if (canExecute != null)
                result.Add(new KeyValuePair<Guid, IVariable>(this.canExecute.Id, this.canExecute));
            if (canExecuteReply != null)
                result.Add(new KeyValuePair<Guid, IVariable>(this.canExecuteReply.Id, this.canExecuteReply));
            if (canExecuteChanged != null)
                result.Add(new KeyValuePair<Guid, IVariable>(this.canExecuteChanged.Id, this.canExecuteChanged));
            // Pairs come out in a fixed order: can-execute, reply, changed, then execute, each
            // keyed by its own Id.
            result.Add(new KeyValuePair<Guid, IVariable>(this.execute.Id, this.execute));

            return result;
        }
        #endregion
    }
}
