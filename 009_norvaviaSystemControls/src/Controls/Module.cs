using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;
using System;
using System.Collections.Generic;
using System.Xml;

namespace norvavia.System.Controls.Controls
{
    /// <summary>
    /// Bu komponent Proxy Objecti tetbiq edir.
    /// SchemaId Xml schemasina uyqun gelir.
    /// Triger esas obyektin trigeri ile baglanmalidir.
    /// TrigerData'ya ise Proxy objectde xaric olunan TrigerData baglanmalidir.
    /// Esas obyektin chixara biləcəyi dynamic olmayan propertilerin Dynamic olanlari
    /// xarici variableri ile baglayirir. 
    /// 
    /// Wrapper is triggered by its functions or any of its properties.
    /// This wrapper functions according to the Proxy Design Pattern
    /// 
    /// The schema ID should be indicate file name of xml schema that the wrapper uses
    /// 
    /// The object Id should be indicate its Id in schema
    /// 
    /// The core object is connected to outside via 
    /// 
    /// <trigger name="Triger"></trigger>  and <trigger name="TrigerData"></trigger>
    /// 
    /// Trigger to core object use to operate the NorvaviaObject
    /// TrigerData  to core object use to the NorvaviaObject updated
    /// 
    ///  Chanhey <Properity Name="Width" Id="ec592159-0f68-44a9-941a-8d6bbe132664"/>
    ///  windowobject properity width olsa. 
    ///  
    ///  Chanhey  ec592159-0f68-44a9-941a-8d6bbe132664 trigerine data verilmek ucun lazim olara bu variableleri yaradir. 
    ///  data verildikde NorvaviaWindow Width variablei if else ile yoxlanilir.
    ///  eger valueOrigin varsa onda gelen data NorvaviaWindow elemntine set ve value originine default setValue isexekute edilir.
    ///  
    ///  eger yoxdusa gelen data Chanheyin Width Variablienida elan edir. 
    ///  Bu ProperityTriggerdaxil olan Variableler auto yaradilir trigerlenir. 
    /// </summary>
    public class Module : IProperty, IObjectElement, IDisposable
    {
        /// <summary>
        /// An update on this connector copies the module object to trigerData and re-announces it.
        /// </summary>
        private IVariable triger;
        private IVariable trigerData;
        /// <summary>
        /// Keyed by the Properity Name. It stays null when ControlInit has no Properity nodes.
        /// </summary>
        private Dictionary<string, IVariable> properityTriggers;
        private IVariable moduleObject = null;
        private Guid id;
        private string name;
        /// <summary>
        /// moduleObject.Value type.NorvaviaObject
        /// </summary>
      
        public void InitElement(XmlNode schema, IGeneralObject obj)
        {
            XmlNode moduleControlNode = schema.SelectSingleNode("ControlInit");

            name = schema.Attributes["Name"].Value;
            id = new Guid(schema.Attributes["Id"].Value);

            triger = new ConnectionVariable(typeof(object));
            triger.Name = "Triger";
            triger.VariableUpdate += Triger_Update;
            triger.Id = new Guid(moduleControlNode.Attributes["TrigerId"].Value);
            trigerData = new ConnectionVariable(typeof(object));
            trigerData.Name = "trigerData";
            trigerData.Id = new Guid(moduleControlNode.Attributes["TriggerData"].Value);

            // A missing schema is only logged. Initialization goes on and the GeneralObject is
            // built from the null document.
            XmlDocument doc = Applicatoncs.GetSchemaById(new Guid(moduleControlNode.Attributes["SchemaId"].Value));
            if (doc == null)
            {
                Log.Error("Can file Schema Id:" + moduleControlNode.Attributes["SchemaId"].Value);
            }
            // The before/after update handlers are attached before the first Value assignment
            // below. That way the initial object also gets its property subscriptions.
            moduleObject = new ConnectionVariable(typeof(IGeneralObject));
            moduleObject.VariableBeforeUpdate += ModduleObject_VariableBeforeUpdate;
            moduleObject.VariableUpdate += ModduleObject_VariableUpdate;

           
            // Each Properity node becomes an outside connector named after a property of the
            // module object. If a Name repeats, the later node replaces the earlier one in the
            // dictionary.
            XmlNodeList properityNodeList = moduleControlNode.SelectNodes("Properity");
            if (properityNodeList != null && properityNodeList.Count > 0)
            {
                properityTriggers = new Dictionary<string, IVariable>();
              
                foreach (XmlNode q in properityNodeList)
                {
                        IVariable t = new ConnectionVariable(typeof(object));
                        t.Id = new Guid(q.Attributes["Id"].Value);
                        t.Name = q.Attributes["Name"].Value;
                        t.VariableUpdate += PproperityTrigger_OnUpdate;
                        properityTriggers[q.Attributes["Name"].Value] = t;
                }
            }
            // This assignment must come after properityTriggers is filled.
            // ModduleObject_VariableUpdate then subscribes to every listed property of the new
            // object.
            moduleObject.Value = new GeneralObject(doc, "");
            moduleObject.Name = schema.Attributes["Name"].Value;
            moduleObject.Id = new Guid(schema.Attributes["Id"].Value);
        }

        /// <summary>
        /// Variable temizlemek ve Item kohne etmek ucun
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ModduleObject_VariableBeforeUpdate(object sender, IVariableEventArgs e)
        {
            if (moduleObject.Value != null)
            {
                IGeneralObject mobj = moduleObject.Value as IGeneralObject;
                if (properityTriggers != null)
                {
                    foreach (KeyValuePair<string, IVariable> q in properityTriggers)
                    {
                        // Every name in properityTriggers is expected to exist as an attribute
                        // element on the object.
                        IProperty qw = mobj.TryGetAttributeElement(q.Key);
                        qw.PropertyChanged -= Variable_OnUpdate;

                    }
                }
            }
        }
       
        private PropertyAccess access;
        public PropertyAccess Access
        {
            get
            {
                return access;
            }
        }

        /// <summary>
        /// Access can be set only once, while it is still NotSet. Later calls leave it unchanged.
        /// </summary>
        public void AccessInit(PropertyAccess value)
        {
            if (access == PropertyAccess.NotSet)
                access = value;
        }

        /// <summary>
        /// Subscribes to the listed properties of the new object, mirroring the unsubscribe in the
        /// before-update handler.
        /// </summary>
        private void ModduleObject_VariableUpdate(object sender, IVariableEventArgs e)
        {
          
            if (properityTriggers != null)
            {
                if(moduleObject.Value != null)
                {
                    IGeneralObject mobj = moduleObject.Value as IGeneralObject;
                    foreach (KeyValuePair<string, IVariable> q in properityTriggers)
                    {
                        IProperty qw = mobj.TryGetAttributeElement(q.Key);
                        qw.PropertyChanged += Variable_OnUpdate;

                    }
                }
               
            }
        }

        /// <summary>
        /// Publishes the current object on trigerData, re-sends moduleObject, and raises
        /// PropertyChanged for anyone watching this proxy.
        /// </summary>
        private void Triger_Update(object sender, IVariableEventArgs e)
        {
            trigerData.Value = moduleObject.Value;
            moduleObject.SendUpdate();
            OnPropertyChanged();

        }
        /// <summary>
        /// data event'e gelende ProperityTrigger lari yoxlayir Lazimlidirsa Variablein valueu elan eedir.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PproperityTrigger_OnUpdate(object sender, IVariableEventArgs e)
        {
            // Values that this proxy wrote itself, with origin this, are not written back to the
            // object. Without this check, a property change would loop between the object and its
            // connector.
            if(e.ValueOrigin != this)
            {
                IVariable variable = sender as IVariable;
                IGeneralObject q = moduleObject.Value as IGeneralObject;
                q.TrySetMember(variable.Name, e.Value, this);
            }
        }
        /// <summary>
        /// propert field deyisende yoxlayir PperityTriggerda var mi burdan tapib e'lan edir. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Variable_OnUpdate(object sender, IVariableEventArgs e)
        {
            // Looks up the connector by the property's Name, which must equal the Properity Name
            // used as the key.
            IProperty q = sender as IProperty;
            // Origin this marks the value so PproperityTrigger_OnUpdate skips it.
            properityTriggers[q.Name].SetValue(q.Value , this);
        }

        public IVariable GetField(Guid id)
        {
            if (triger.Id == id) return triger;
            if (trigerData.Id == id) return trigerData;
            if (moduleObject.Id == id) return moduleObject;
            if (properityTriggers != null)
            {
                foreach (KeyValuePair<string, IVariable> q in properityTriggers)
                    if (q.Value.Id == id)
                        return q.Value;
            }
            return null;
        }

        /// <summary>
        /// Always reports ready, and assignments are ignored.
        /// </summary>
        public bool DataReady { get {return true; } set { } }

        public object Value
        {
            get
            {
                return moduleObject.Value;
            }
            set
            {
                // Origin is this proxy, so its own property-connector handler ignores the echo.
                moduleObject.SetValue(value, this);
                OnPropertyChanged();
            }
        }

        public void SetValue(object value, object valueOrigin = null)
        {
            moduleObject.SetValue(value, valueOrigin);
            OnPropertyChanged();

        }

        public void InitValue(object value)
        {
            moduleObject.InitValue(value);
        }

        public Type ValueType
        {
            get
            {
                return moduleObject.ElementType;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }

        public Guid Id
        {
            get
            {
                return id;
            }

            // The setter ignores the value. Id always comes from the schema.
            set
            {
            }
        }

        public void Dispose()
        {
            // The current object's properties stop reporting to this proxy.
            ModduleObject_VariableBeforeUpdate(moduleObject, null);
            triger.VariableUpdate -= Triger_Update;
            moduleObject.VariableBeforeUpdate -= ModduleObject_VariableBeforeUpdate;
            moduleObject.VariableUpdate -= ModduleObject_VariableUpdate;
            triger.ClearData();
            moduleObject.ClearData();
            if (properityTriggers != null)
            {
                foreach (KeyValuePair<string, IVariable> q in properityTriggers)
                {
                    q.Value.VariableUpdate -= PproperityTrigger_OnUpdate;
                    q.Value.ClearData();
                }
            }
        }

        public event PropertyUpdateHandler PropertyChanged;
        protected void OnPropertyChanged()
        {

            // The handler is copied first, so a listener removed on another thread does not cause
            // a null call.
            PropertyUpdateHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new IVariableEventArgs { Value = Value });
            }
        }

        /// <summary>
        /// Cloning this proxy is not supported.
        /// </summary>
        public object Colon()
        {
            
            throw new NotSupportedException();
        }

        

        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            List<KeyValuePair<Guid, IVariable>> connectors = new List<KeyValuePair<Guid, IVariable>>();

            connectors.Add(new KeyValuePair<Guid, IVariable>(triger.Id, triger));
          
            connectors.Add(new KeyValuePair<Guid, IVariable>(trigerData.Id, trigerData));
         
            connectors.Add(new KeyValuePair<Guid, IVariable>(moduleObject.Id, moduleObject));
            if(properityTriggers !=null)
            {
                foreach (KeyValuePair<string, IVariable> q in properityTriggers)
                    
                    connectors.Add(new KeyValuePair<Guid, IVariable>(q.Value.Id,q.Value));
              
            }
            return connectors;

        }
    }
}
