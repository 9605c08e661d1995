using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;

using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;

namespace norvavia.CSharp.Controls.Controls
{
    /// <summary>
    /// define class object or some secial variable import form detail
    /// </summary>
    public class TypeClass :IProperty, IObjectElement, IDisposable
    {
        /// <summary>
        /// Part of trigers model
        /// All Connector for all value only for call Update of Object 
        /// It's are parameter. Getting value from outside.
        /// </summary>
        private IVariable triger;
        private IVariable trigerData;
        /// <summary>
        /// This use as a this Object
        /// System.type type1 => same as type of classObject
        /// System.type[] type2 = type1.getInterfaces();
        /// getMethod,getEvent() => run again
        /// </summary>
        private IVariable classObject;
        /// <summary>
        /// Part of implement object
        /// When it faster initialize by init.init
        /// Or it Inherited from IDisposable. It will be called
        /// </summary>
        private bool dispose;
        private object myObject;
        /// <summary>
        /// conbine to event of interface methode.
        /// interface could be anynominos function
        /// Trigger any Trigger If event are called
        /// </summary>
        private Dictionary<String, DynamicMethod> eventHandler;

        /// <summary>
        /// Property update when variable was update, or call object.updateProperty,
        /// If class object change
        /// </summary>
        private Dictionary<IVariable, IVariable> properityTriggersValue;
        /// <summary>
        /// Event of object
        /// Trigger when objectClass change and getEvent
        /// </summary>
        private Dictionary<String, IVariable> eventTrigger;

        /// <summary>
        /// It's to make object      
        /// It key to get member in Inst.element
        /// <instruction type="ClassObject">
        ///    <Classes Type="">
        ///       <TriggerId,Id> => compare with InstId.Element
        ///       <OutputId>
        ///   </Classes>
        /// </summary>
        private XmlNode controlInit;
        public event PropertyUpdateHandler PropertyChanged;
        private Guid id;
        private string name;
        public Guid Id
        {
            get { return id; }
        }
        public string Name
        {
            get { return name; }
        }                    
        //Part of Property
        public object Value
        {
            get
            {              
                return classObject.Value;
            }
            set
            {
                classObject.SetValue(value,this);
                OnPropertyChanged();
            }
        }
        private PropertyAccess access;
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
        // so on to send into output
        public void SetValue(object value,object valueOrigin=null)
        {  
            classObject.SetValue(value,valueOrigin);
            OnPropertyChanged();
        }
        //For Connection Init
        public void InitValue(object value)
        {
            classObject.InitValue(value);
           
        }
        // will know when it connect to Connection
        // if give wrong type => hint at beginning
        public Type ValueType
        {
            get { return classObject.ElementType; }
        }

        // Init must be call
        // do it .after connection
        public void InitElement(XmlNode schema, IGeneralObject parentObject)
        {          
            // Required attributes are Id and Name, and ControlInit needs Dispose, Type, TrigerId,
            // TrigerDataId and InitType. A missing one throws at this point.
            controlInit = schema.SelectSingleNode("ControlInit");
            id = new Guid(schema.Attributes["Id"].Value);
            name = schema.Attributes["Name"].Value;    
            dispose = Convert.ToBoolean( controlInit.Attributes["Dispose"].Value);  
            Type type1;
            string assmb= (controlInit.Attributes["Type"].Value);
            type1 = Type.GetType(assmb);
            // Type.GetType needs an assembly-qualified name unless the type is in mscorlib or this
            // assembly. If the type is not found, classObject stays null and later members that
            // use it will throw.
            if (type1 == null)
            {
                Log.Error("You are missing Assembly can't create type:" + assmb);
                return;
            }
            classObject = new ConnectionVariable(type1);
            //extern value type setup
            classObject.Name = schema.Attributes["Name"].Value;            
            classObject.VariableBeforeUpdate += classObject_OnVariableBeforeUpdate;
            classObject.VariableUpdate += classObject_OnVariableUpdate;
            classObject.Id =new Guid(schema.Attributes["Id"].Value);        
            triger = new ConnectionVariable(typeof(object));
            triger.Name ="Triger";
            triger.VariableUpdate += Triger_Update;
            triger.Id = new Guid(controlInit.Attributes["TrigerId"].Value);
            trigerData = new ConnectionVariable(typeof(object));
            trigerData.Name = "TrigerData";
            trigerData.Id = new Guid(controlInit.Attributes["TrigerDataId"].Value);
            //init property
            if ((controlInit.Attributes["InitType"].Value) == "Empty")
            {   
              // With InitType "Empty", a type with no parameterless constructor starts as null and
              // is not marked DataReady.
              if(type1.GetConstructor(System.Type.EmptyTypes) !=null)
                    {
                    myObject = Activator.CreateInstance(type1);
                    classObject.InitValue(myObject);
                    }
                else
                {
                   classObject.InitValue(null);
                }
            }
            else if((controlInit.Attributes["InitType"].Value) == "NULL")
            {
                classObject.InitValue(null);
                // With InitType "NULL", the value starts as null but is marked ready, so a trigger
                // will still send it.
                classObject.DataReady = true;
            }
            //event value type setup
            XmlNodeList evenLists = controlInit.SelectNodes("Event");
            if (evenLists !=null && evenLists.Count >0)
            {
                eventTrigger = new Dictionary<string, IVariable>();
                foreach (XmlNode evens in evenLists)
                {
                    IVariable tmpVariable = new ConnectionVariable(typeof(object));
                    tmpVariable.Id = new Guid(evens.Attributes["Id"].Value);
                    tmpVariable.Name = evens.Attributes["Name"].Value;                   
                    // Event names are keys, so a duplicate name keeps the last entry, and GetField
                    // and GetAllConnector expose only that one.
                    eventTrigger[evens.Attributes["Name"].Value] = tmpVariable;    
                }
            }
            {
                // Extern Setup for Properity object
                XmlNodeList props = controlInit.SelectNodes("Properity");
                if (props != null && props.Count > 0)
                {
                    properityTriggersValue = new Dictionary<IVariable, IVariable>();
                    foreach (XmlNode prop in props)
                    {
                        IVariable tmpVariableTriger = new ConnectionVariable(typeof(object));
                        tmpVariableTriger.Id = new Guid(prop.Attributes["TriggerId"].Value);
                        tmpVariableTriger.Name = prop.Attributes["Name"].Value;
                        tmpVariableTriger.VariableUpdate += properityTrigger_OnUpdate;
                        IVariable tmpVariableProp = new ConnectionVariable(typeof(object));
                        tmpVariableProp.Id = new Guid(prop.Attributes["Id"].Value);
                        tmpVariableProp.Name = prop.Attributes["Name"].Value;
                        tmpVariableProp.VariableUpdate += properityValue_OnUpdate;
                        // Each property has two connectors. Updating the key reads the property
                        // into the value. Writing the value sets the property on the object.
                        properityTriggersValue[tmpVariableTriger] = tmpVariableProp;
                    }
                }
            }
            //No ClassObject WithInit because it can't have constructor connection    
        }


        /// <summary>
        /// As a root Variable 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void classObject_OnVariableBeforeUpdate(object sender, IVariableEventArgs e)
        {
            // Runs before the value is replaced. Handlers are detached from the old object while
            // it is still classObject.Value, because the remove accessor is invoked on that value.
            ClearClassObjectEvent();         
            //clear Myobject Event           
            if(myObject !=null)
            {
            
                // An instance this element created itself is always disposed when replaced. An
                // object supplied from outside is disposed only when the Dispose setting is true.
                if(myObject is IDisposable)
                {
                    (myObject as IDisposable).Dispose();
                }
                myObject = null;

            }
            else if(dispose==true)
            {    
                if(classObject.Value!=null&&classObject.Value is IDisposable)
                     (classObject.Value as IDisposable).Dispose();    
            }
        }

        //Init after Setting Up
        private void classObject_OnVariableUpdate(object sender, IVariableEventArgs e)
        {
            // Re-attaches events to the new object, then reads each configured property from it
            // into its value connector, so outputs match the new instance.
            SetupClassObjectEvent(this);

            // do some thing in connectors update of eventConnector and properityConnetor
            if(classObject.Value !=null)
            { 
                 if (properityTriggersValue != null)
                 { 
                       foreach (var kvp in properityTriggersValue)
                       {   
                               // Each Properity entry must name a public property of the type,
                               // because GetProperty returning null would throw here.
                               kvp.Value.Value = classObject.ElementType.GetProperty(kvp.Key.Name).GetValue(classObject.Value);
                        }
                  }
            }
            OnPropertyChanged();
        }
        #region New Event Connect
        private void ClearClassObjectEvent()
        {
            if (classObject == null) return;
            if (eventHandler != null && eventHandler.Count >0)
            {
            foreach (EventInfo ei in classObject.ElementType.GetEvents())
            {
                if (eventHandler.ContainsKey(ei.Name))
                    RemoveClassObjectEvent(ei, this);
            }
                eventHandler.Clear();
            }
        }
        #region connecting  core
        //will be update when classObject Update
        //No changing to CLassObject dynamically
        //All are trriger

        /// <summary>
        /// Another way to invather
        /// Just update
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Triger_Update(object sender, IVariableEventArgs e)
        {
            // The trigger re-sends the current object only once it is ready. trigerData gets the
            // object before SendUpdate so listeners on it see the same instance.
            if (classObject.DataReady)
            {
                trigerData.Value = classObject.Value;
                classObject.SendUpdate();
            }
        }
        //method to get Delegate Method
        #region Some function on created Event
        Type[] GetDelegateParameterTypes(Type d)
        {
            if (d.BaseType != typeof(MulticastDelegate))
                throw new ApplicationException("Not a delegate.");

            MethodInfo invoke = d.GetMethod("Invoke");
            if (invoke == null)
                throw new ApplicationException("Not a delegate.");

            ParameterInfo[] parameters = invoke.GetParameters();
            Type[] typeParameters = new Type[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                typeParameters[i] = parameters[i].ParameterType;
            }
            return typeParameters;
        }

        Type GetDelegateReturnType(Type d)
        {
            if (d.BaseType != typeof(MulticastDelegate))
                throw new ApplicationException("Not a delegate.");

            MethodInfo invoke = d.GetMethod("Invoke");
            if (invoke == null)
                throw new ApplicationException("Not a delegate.");
            return invoke.ReturnType;
        }
        #endregion
        // run internally
        // Method link to Update-Connector
        // Generate IL code for Delegate
        // and its parameter
        // object  sender use in function for OnClassEvent()
        // so emit must be include object at start
        private static void RemoveClassObjectEvent(EventInfo eventInfo,TypeClass thisObj)
        {
            // Detaches the handler stored under this event's name. The delegate is rebuilt from
            // the same dynamic method and closed over the same TypeClass, so it compares equal to
            // the one attached and the remove accessor can find it.
            Type delegateType = eventInfo.EventHandlerType;
            DynamicMethod dynam = thisObj.eventHandler[eventInfo.Name];
            // Get the MethodInfo object for the remove accessor method.
            MethodInfo AddEventAccessor = eventInfo.GetRemoveMethod();
            // Convert the DynamicMethod instance to a Delegate instance
            Delegate del = dynam.CreateDelegate(delegateType,thisObj);
            // Detach the event handler by calling the remove accessor method.
            AddEventAccessor.Invoke(thisObj.classObject.Value, new Object[] { del });
        }
        private static void SetupClassObjectEvent(TypeClass thisObj)
        {
            if (thisObj.classObject.Value == null)
                return;
            // A trigger re-sends the same object without a before-update, so the handlers still
            // attached to it are removed here before the dictionary is replaced.
            thisObj.ClearClassObjectEvent();

            // Handlers are rebuilt from the XML list each time the wrapped object changes.
            XmlNodeList eventLists = thisObj.controlInit.SelectNodes("Event");
            // get all interface from event patch
            if (eventLists == null || eventLists.Count == 0)
                return;
            // Part of Dynamic Method - Generate IL code for
            // Delegate and its parameters.
           thisObj. eventHandler = new Dictionary<string,DynamicMethod>();
            foreach (XmlNode evens in eventLists)
            {
                // Every Event entry must name an event that exists on the configured type, because
                // ei is used without a null check.
                EventInfo ei = thisObj.classObject.ElementType.GetEvent(evens.Attributes["Name"].Value);
                    Type delegateType = ei.EventHandlerType;
                    Type retType = thisObj.GetDelegateReturnType(delegateType);
                    // Only void events are wired. A handler for an event with a return value would
                    // have to produce that value, and the emitted body returns nothing.
                    if (retType != typeof(void))
                        continue;//return type bad
                    Type[] delegateParameters = thisObj.GetDelegateParameterTypes(delegateType);
                    // The handler takes one more parameter than the delegate. Slot 0 is the
                    // TypeClass that CreateDelegate closes over, and the event's own arguments
                    // follow it. For an (object, EventArgs) event the handler types are {
                    // TypeClass, object, EventArgs }.
                    Type[] handlerParameters = new Type[delegateParameters.Length + 1];
                    handlerParameters[0] = typeof(TypeClass);
                    for (int i = 1; i < handlerParameters.Length; i++)
                        handlerParameters[i] = delegateParameters[i - 1];
                    // Define the  dynamic method.
                    DynamicMethod handler = new DynamicMethod(String.Empty, null, handlerParameters,typeof(TypeClass));
                    // The dynamic method is kept under the event name so RemoveClassObjectEvent
                    // can rebuild the same delegate later.
                    thisObj.eventHandler[ei.Name] = handler;
                    ILGenerator generator = handler.GetILGenerator();

                    // emit method
                    Type[] mTypes = { typeof(object), typeof(String), typeof(object[]) };
                    // The emitted body packs every event argument into an object array and calls
                    // OnClassEvents(owner, eventName, args). Renaming or changing the signature of
                    // OnClassEvents breaks this lookup at runtime, not at compile time.
                    MethodInfo handler2 = typeof(TypeClass).GetMethod("OnClassEvents", mTypes);
                    LocalBuilder locBuilder = generator.DeclareLocal(typeof(object[]));
                    // set construct of object
                    generator.Emit(OpCodes.Ldc_I4, delegateParameters.Length);
                    generator.Emit(OpCodes.Newarr, typeof(object));
                    generator.Emit(OpCodes.Stloc, locBuilder);
                    for (int i = 0; i < delegateParameters.Length; i++)
                    {
                        // Load the array for the delegate parameters.
                        generator.Emit(OpCodes.Ldloc_0);
                        // Load the index (for Stelem_Ref).
                        generator.Emit(OpCodes.Ldc_I4, i);
                        // Load the parameter (Ldarg uses 0-based index so 
                        // increment i by 1), boxing a value type for the object array.
                        generator.Emit(OpCodes.Ldarg, (short)(i + 1));
                        if (delegateParameters[i].IsValueType)
                            generator.Emit(OpCodes.Box, delegateParameters[i]);
                        // Store the delegate parameter.
                        generator.Emit(OpCodes.Stelem_Ref);
                    }
                
                    // Load first parameter - this sender
                    generator.Emit(OpCodes.Ldarg_0);
                    // Load the event name. It will be used as a key in the dictionary.
                    generator.Emit(OpCodes.Ldstr, ei.Name);
                    // Load the array onto the stack. 
                    generator.Emit(OpCodes.Ldloc_0);
                    // Call the static method.
                    generator.Emit(OpCodes.Call, handler2);
                    generator.Emit(OpCodes.Ret);

                    MethodInfo AddEventAccessor = ei.GetAddMethod();
                    // Convert the DynamicMethod instance to a Delegate instance
                    Delegate del = handler.CreateDelegate(delegateType,thisObj);
                    // Attach the event handler by calling the add accessor method.
                AddEventAccessor.Invoke(thisObj.classObject.Value,  new Object[] {  del });
            }                   
        }
        // every event it call will call to there.
        // asset by map it's must be call from TypeClass
        public static void OnClassEvents(object sender, string eventName, Object[] parameters)
        {
            // Works only when sender is the TypeClass closed into the emitted delegate, and
            // eventName must be a key that InitElement put into eventTrigger.
            TypeClass thisObj = sender as TypeClass;
            thisObj.eventTrigger[eventName].Value = parameters;   
        }
        // need try catch, if write with value wrong. It will complete wrong        
        private void properityValue_OnUpdate(object sender, IVariableEventArgs e)
        {
            if (classObject == null ||classObject.Value==null)
                return;
            IVariable v = sender as IVariable;
            PropertyInfo p = (classObject.ElementType.GetProperty(v.Name));
            // This comparison is by reference, so a boxed value type always counts as changed and
            // is written again.
            if (p.CanWrite&&e.Value != (classObject.ElementType.GetProperty(v.Name).GetValue(classObject.Value)))
            {
                  classObject.ElementType.GetProperty(v.Name).SetValue(classObject.Value, v.Value);
            }
        }

        private void properityTrigger_OnUpdate(object sender, IVariableEventArgs e)
        {
            if (classObject == null || classObject.Value == null)
                return;
            IVariable v = sender as IVariable;
            // Pulls the current property value into the paired value connector when its trigger
            // fires.
            properityTriggersValue[v].Value = classObject.ElementType.GetProperty(v.Name).GetValue(classObject.Value);
        }
        #endregion
        #region Public method for Access Variable
        public IVariable GetField(Guid id)
        {
            if (classObject == null)
                return null;
            // Ids are checked in order, so if two connectors share an id, the first one found is
            // returned.
            if (classObject.Id == id)
            {
                return classObject;
            }
            if (triger.Id == id)
            {
                return triger;
            }
            if (trigerData.Id == id)
            {
                return trigerData;
            }
            if (eventTrigger != null)
            {
                foreach (var kvp in eventTrigger)
                {
                    if (kvp.Value.Id == id)
                        return kvp.Value;
                }
            }
            if (properityTriggersValue != null)
            { 
                foreach (var kvp in properityTriggersValue)
                {
                    if (kvp.Key.Id == id)
                        return kvp.Key;
                    if(kvp.Value.Id == id)
                      return kvp.Value;
                }
            }
            return null;
        }
        #endregion
        #region change
        //Method for set value of delegate
        //Property IProperty change value will be sendUpdate each property
        //SetValue(value,instate);  init value
        //InitValue(value); init extern value
        //SendUpdate(); call value updated

        public void Dispose()
        {
            if (classObject == null)
                return;
            // Handlers are detached before ClearClassObjectEvent. ClearData then cannot re-enter
            // the update handlers.
            classObject.VariableBeforeUpdate -= classObject_OnVariableBeforeUpdate;
            classObject.VariableUpdate -= classObject_OnVariableUpdate;
            triger.VariableUpdate -= Triger_Update;
            ClearClassObjectEvent();       
            // Only an instance this element created is disposed here, and only if it is still the
            // current value.
            if (myObject == classObject.Value && myObject is IDisposable)
            {
                (myObject as IDisposable).Dispose();
            }
            myObject = null;
            triger.ClearData();
            trigerData.ClearData();
            classObject.ClearData();
            //event have not give value
            if (properityTriggersValue != null )
            {
                foreach (var kvp in properityTriggersValue)
                {
                    kvp.Value.VariableUpdate -= properityValue_OnUpdate;  
                    kvp.Key.VariableUpdate -= properityTrigger_OnUpdate;
                    kvp.Key.ClearData();
                    kvp.Value.ClearData();
                }
            } 
            if(eventTrigger != null)
            foreach (var kvp in eventTrigger)
            {                   
                kvp.Value.ClearData();
            }
        }
        protected void OnPropertyChanged()
        {
            PropertyUpdateHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new IVariableEventArgs { Value = this.Value });
        }
        #endregion
        #endregion
        public Object Colon()
        {
            throw new NotImplementedException();
        }

        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            List<KeyValuePair<Guid, IVariable>> List = new List<KeyValuePair<Guid, IVariable>>();
            List.Add(new KeyValuePair<Guid, IVariable>(classObject.Id, classObject));
            List.Add(new KeyValuePair<Guid, IVariable>(triger.Id, triger));
            List.Add(new KeyValuePair<Guid, IVariable>(trigerData.Id, trigerData));
            
                if (eventTrigger != null)
                    foreach (var kvp in eventTrigger)
                    { List.Add(new KeyValuePair<Guid, IVariable>(kvp.Value.Id, kvp.Value)); }

                if (properityTriggersValue != null)
                    foreach (var kvp in properityTriggersValue)
                    { List.Add(new KeyValuePair<Guid, IVariable>(kvp.Key.Id, kvp.Key)); List.Add(new KeyValuePair<Guid, IVariable>(kvp.Value.Id, kvp.Value)); }
             
             return List;
        }
    }
}
