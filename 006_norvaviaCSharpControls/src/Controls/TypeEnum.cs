/*
 * Wraps an enum value, described by an XML schema node, as a connectable property with two
 * variables: the enum value and a trigger. InitElement builds both from the schema's "ControlInit"
 * child, and every other member reads them, so it must run first. An update on the trigger
 * re-sends the current enum value to its connections. Setting the value through Value or SetValue
 * also raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;
namespace norvavia.CSharp.Controls.Controls
{
    public class TypeEnum :IProperty, IObjectElement, IDisposable
    {
        private IVariable enumValue;
        //update value when trigger update
        private IVariable triger;
       private PropertyAccess access;
        public event PropertyUpdateHandler PropertyChanged;
        private string name;
        private Guid id;
        public void InitElement(XmlNode schema, IGeneralObject parentObj)
        {
            XmlNode ControlInit = schema.SelectSingleNode("ControlInit");
            name = schema.Attributes["Name"].Value;
            id = new Guid(schema.Attributes["Id"].Value);
            Type type1 = Type.GetType(ControlInit.Attributes["Type"].Value);
            enumValue = new ConnectionVariable(type1);
            //extern value type setup
            enumValue.Name = "EnumValue";
            // The enum variable reuses the element's own Id, so GetField with the element Id
            // returns the enum variable.
            enumValue.Id = new Guid(schema.Attributes["Id"].Value);
            int SelectedIndex = Convert.ToInt32(ControlInit.Attributes["SelectedIndex"].Value);
            XmlNodeList tmpNodes = ControlInit.SelectNodes("Name");
            // unuse only set enum value so as name will change corectlly
            Int64 EnumValue = Convert.ToInt64(ControlInit.Attributes["EnumValue"].Value);
            // The "EnumValue" text is parsed as a 64-bit integer and turned into a member of
            // type1; for example "2" becomes the member whose underlying value is 2, even if no
            // named member has that value. If the type name does not resolve, type1 is null and
            // Enum.ToObject throws.
            enumValue.InitValue(Enum.ToObject(type1, EnumValue));//type convert
            //end init

            triger = new ConnectionVariable(typeof(Object));
            triger.Name = "Trigger";
            triger.Id = new Guid(ControlInit.Attributes["TriggerId"].Value);
            triger.VariableUpdate += triger_OnVariableUpdate;
        }
        /// <summary>
        /// The trigger's payload is ignored. Any update on it re-sends the current enum value.
        /// </summary>
        private void triger_OnVariableUpdate(object sender, IVariableEventArgs e)
        {
            enumValue.SendUpdate();
        }

        /// <summary>
        /// Checks the enum variable, then the trigger, and returns null for any other id.
        /// </summary>
        public IVariable GetField(Guid id)
        {
            if (enumValue.Id == id)
            {
                return enumValue;
            }
            if (triger.Id == id)
            {
                return triger;
            }
            return null;
        }
        public PropertyAccess Access
        {
            get { return access; }
        }
        
        /// <summary>
        /// for init. init
        /// </summary>
        /// <param name="value"></param>
        public void AccessInit(PropertyAccess value)
        {
            // Access can be set once. Later calls are ignored after it leaves NotSet.
            if (access == PropertyAccess.NotSet)
                access = value;
        }
        public void Dispose()
        {
            triger.VariableUpdate -= triger_OnVariableUpdate; 
            enumValue.ClearData();
            triger.ClearData();
        }
        protected void OnPropertyChanged()
        {
            PropertyUpdateHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new IVariableEventArgs { Value = this.Value });
        }
        public object Value
        {
            get
            {
                return enumValue.Value;
            }
            set
            {
                // Passes this element as the origin, whereas SetValue lets the caller choose one,
                // null by default.
                enumValue.SetValue(value,this);
                OnPropertyChanged();
            }
        }
        public void SetValue(object value, object valueOrigin = null)
        {
            enumValue.SetValue(value, valueOrigin);
            OnPropertyChanged();
        }

        /// <summary>
        /// Unlike SetValue, this does not raise PropertyChanged.
        /// </summary>
        public void InitValue(object value)
        {
            enumValue.InitValue(value);

        }
        public Type ValueType
        {
            get { return enumValue.ElementType; }
        }
        public string Name
        {
            get { return name; }
        }

        public Guid Id
        {
            get { return id; }
        }

        public object Colon()
        {
            throw new NotImplementedException();
        }

        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
           // Always exactly two connectors, the enum value first and then the trigger.
           return new List<KeyValuePair<Guid, IVariable>>() { new KeyValuePair<Guid,IVariable>(enumValue.Id,enumValue),new KeyValuePair<Guid,IVariable>(triger.Id,triger)  };
        }
    }
}
