/*
 * Shows a modal message box with the text of a connected variable's value each time that variable
 * raises an update. InitElement reads the element id, the title and the variable id from the XML
 * schema, creates the variable and subscribes to it. GetField and GetAllConnector expose that one
 * variable by its id, so they depend on InitElement having run first.
 */
using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace norvavia.Inspection.Controls.Elements
{
    public class ToStringMessageBox: IObjectElement
    {
        IVariable message;
        string title;
        Guid id;
        public void InitElement(XmlNode schema, IGeneralObject parentObject)
        {
            // A missing Id attribute or ControlInit node throws here, and a malformed Guid string
            // makes the Guid constructor throw.
            id = new Guid(schema.Attributes["Id"].Value);
            XmlNode controlInit = schema.SelectSingleNode("ControlInit");
            this.title = controlInit.Attributes["Title"].Value;
            message = new ConnectionVariable(typeof(Object));
            message.Name = "MessageId";
            message.VariableUpdate += new VariableUpdateHandler(Message_VariableUpdate);
            message.Id = new Guid(controlInit.Attributes["MessageId"].Value);
            message.InitValue(false);
        }

        void Message_VariableUpdate(object sender, IVariableEventArgs e)
        {
            // A null value is shown as the literal text NULL instead of failing on ToString.
            string m = "NULL";
            if (e.Value != null)
            {
                m = e.Value.ToString();
            }
            // Passing null as the owner gives the box no parent window.
            MessageBox.Show(null, m, this.title, MessageBoxButtons.OK);
        }

        public Guid Id
        {
            get { return this.id; }
        }

        public void Dispose()
        {
        }

        public IVariable GetField(Guid id)
        {
            // Any id other than the message variable's id yields null.
            if (this.message.Id == id)
            {
                return this.message;
            }
            return null;
        }

        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            List<KeyValuePair<Guid, IVariable>> l = new List<KeyValuePair<Guid, IVariable>>();
            l.Add(new KeyValuePair<Guid, IVariable>(this.message.Id, this.message));
            return l;
        }
    }
}
