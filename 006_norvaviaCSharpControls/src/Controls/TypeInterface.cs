/*
 * Wraps an instance of a type named in an XML schema and exposes it through connector variables.
 * InitElement reads the ControlInit node and builds several connectors: one holding the object, a
 * trigger, a trigger-data output, one connector per Event node, and a trigger/value pair per
 * Properity node. When the held object is replaced, handlers emitted with DynamicMethod are
 * detached from the old instance and attached to the new one. Each supported event of the object
 * then forwards its arguments as an object[] to the matching event connector. Property triggers
 * copy a property value out to their paired connector, and updates on that value connector write
 * the property back. InitElement must run before any other member, and Dispose unsubscribes
 * everything and clears all connectors.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Xml;
using System.Windows.Markup;
using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;

namespace norvavia.CSharp.Controls.Controls
{
    public class TypeInterface : IProperty, IObjectElement, IDisposable
    {
        /// <summary>
        /// Input connector: an update here resends the held object; the value it carries is not
        /// read.
        /// </summary>
        IVariable triger;
        /// <summary>
        /// Output connector that receives the held object each time triger fires while the data is
        /// ready.
        /// </summary>
        IVariable trigerData;
        /// <summary>
        /// Holds the wrapped instance of the schema type. It stays null if InitElement could not
        /// resolve the type, which GetField and Dispose test for.
        /// </summary>
        IVariable classObject;
        /// <summary>
        /// Emitted handler methods keyed by event name, kept so an equal delegate can be rebuilt
        /// later to remove the handler.
        /// </summary>
        Dictionary<string, DynamicMethod> eventHandler;
        /// <summary>
        /// Maps each property-trigger connector to its value connector; both carry the property
        /// name as their Name.
        /// </summary>
        Dictionary<IVariable, IVariable> properityTriggersValue;
        /// <summary>
        /// Event name to the connector that receives that event's argument array.
        /// </summary>
        Dictionary<string, IVariable> eventTrigger;
        /// <summary>
        /// Kept after init because SetupClassObjectEvent reads the Event nodes again every time the
        /// object changes.
        /// </summary>
        XmlNode controlInit;

        public event PropertyUpdateHandler PropertyChanged;
        Guid id;
        string name;
        PropertyAccess access;

        public Guid Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        #region Property
        /// <summary>
        /// The setter passes this instance as the value origin and then raises PropertyChanged.
        /// </summary>
        public object Value
        {
            get 
            { 
                return classObject.Value;
            }
            set 
            {
                classObject.SetValue(value, this);
                OnPropertyChanged();
            }
        }

        public PropertyAccess Access
        {
            get { return access; }
        }

        public void AccessInit(PropertyAccess value)
        {
            // Access can be set once; later calls are ignored while it is not NotSet.
            if (access == PropertyAccess.NotSet)
            {
                access = value;
            }
        }
        /// <summary>
        /// Unlike the Value setter, this forwards the caller's origin instead of this instance.
        /// </summary>
        public void SetValue(object value, object valueOrigin = null)
        {
            classObject.SetValue(value, valueOrigin);
            OnPropertyChanged();
        }
        /// <summary>
        /// Sets the initial value without raising PropertyChanged.
        /// </summary>
        public void InitValue(object value)
        {
            classObject.InitValue(value);
        }
        /// <summary>
        /// This is the schema type from ControlInit, not the runtime type of the current value.
        /// </summary>
        public Type ValueType 
        {
            get { return classObject.ElementType; }
        } 
        #endregion

        #region Interface
        /// <summary>
        /// Expects Id and Name attributes on the schema node, and a ControlInit child with Type,
        /// TrigerId, TrigerDataId and InitType. A missing attribute makes .Value throw, and a
        /// malformed Guid text makes the Guid constructor throw.
        /// </summary>
        public void InitElement(XmlNode schema, IGeneralObject parentObject)
        {
            this.controlInit = schema.SelectSingleNode("ControlInit");
            this.id = new Guid(schema.Attributes["Id"].Value);
            this.name = schema.Attributes["Name"].Value;

            // Type.GetType needs an assembly-qualified name unless the type is in the calling
            // assembly or mscorlib. On failure the method returns with classObject still null,
            // leaving the element inert.
            string strClassType = controlInit.Attributes["Type"].Value;
            Type classType = Type.GetType(strClassType);
            if (classType == null)
            {
                Log.Error("You are missing Assembly can't create type:" + strClassType);
                return;
            }
            classObject = new ConnectionVariable(classType);
            classObject.Name = schema.Attributes["Name"].Value;
            // The before-update and update handlers move the emitted event handlers from the old
            // instance to the new one on every replacement.
            classObject.VariableBeforeUpdate += classObject_OnVariableBeforeUpdate;
            classObject.VariableUpdate += classObject_OnVariableUpdate;
            classObject.Id = new Guid(schema.Attributes["Id"].Value);

            triger = new ConnectionVariable(typeof(object));
            triger.Name = "Triger";
            triger.VariableUpdate += Triger_Update;
            triger.Id = new Guid(controlInit.Attributes["TrigerId"].Value);

            trigerData = new ConnectionVariable(typeof(object));
            trigerData.Name = "TrigerData";
            trigerData.Id = new Guid(controlInit.Attributes["TrigerDataId"].Value);

            // "Value" converts the InitValue text with Convert.ChangeType, so "42" with
            // System.Int32 gives 42. "Empty" calls the parameterless constructor, and "NULL"
            // stores null. Any other InitType leaves the object uninitialised here.
            if (controlInit.Attributes["InitType"].Value == "Value")
            {
                classObject.InitValue(Convert.ChangeType(controlInit.Attributes["InitValue"].Value, classType));
            }
            else if (controlInit.Attributes["InitType"].Value == "Empty")
            {
                classObject.InitValue(Activator.CreateInstance(classType));
            }
            else if (controlInit.Attributes["InitType"].Value == "NULL")
            {
                classObject.InitValue(null);
                // Triger_Update only sends when DataReady is true, so this lets a null value be
                // sent out.
                classObject.DataReady = true;
            }

            // These connectors are created now, but handlers are hooked only in
            // SetupClassObjectEvent once a non-null object is present. If two nodes share a Name,
            // the later one replaces the earlier in the dictionary.
            XmlNodeList eventNodeList = controlInit.SelectNodes("Event");
            if (eventNodeList != null && eventNodeList.Count > 0)
            {
                eventTrigger = new Dictionary<string, IVariable>();
                foreach (XmlNode eventNode in eventNodeList)
                {
                    IVariable connection = new ConnectionVariable(typeof(object));
                    connection.Id = new Guid(eventNode.Attributes["Id"].Value);
                    connection.Name = eventNode.Attributes["Name"].Value;
                    eventTrigger[eventNode.Attributes["Name"].Value] = connection;
                }
            }
            // Each node yields a trigger connector (TriggerId) and a value connector (Id). The
            // shared Name must match a property of the wrapped type, because both handlers look
            // the property up by that name.
            XmlNodeList properityNodeList = controlInit.SelectNodes("Properity");
            if (properityNodeList != null && properityNodeList.Count > 0)
            {
                properityTriggersValue = new Dictionary<IVariable, IVariable>();
                foreach (XmlNode propertyNode in properityNodeList)
                {
                    IVariable connectionTrigger = new ConnectionVariable(typeof(object));
                    connectionTrigger.Id = new Guid(propertyNode.Attributes["TriggerId"].Value);
                    connectionTrigger.Name = propertyNode.Attributes["Name"].Value;
                    connectionTrigger.VariableUpdate += properityTrigger_OnUpdate;

                    IVariable connectionValue = new ConnectionVariable(typeof(object));
                    connectionValue.Id = new Guid(propertyNode.Attributes["Id"].Value);
                    connectionValue.Name = propertyNode.Attributes["Name"].Value;
                    connectionValue.VariableUpdate += properityValue_OnUpdate;

                    properityTriggersValue[connectionTrigger] = connectionValue;
                }
            }
        }

        /// <summary>
        /// Runs while classObject.Value still holds the old instance, so the handlers can be
        /// removed from it.
        /// </summary>
        void classObject_OnVariableBeforeUpdate(object sender, IVariableEventArgs e)
        {
            ClearClassObjectEvent();
        }
        /// <summary>
        /// Attaches the emitted handlers to the new instance and notifies PropertyChanged
        /// listeners.
        /// </summary>
        void classObject_OnVariableUpdate(object sender, IVariableEventArgs e)
        {
            SetupClassObjectEvent(this);
            OnPropertyChanged();
        }
        /// <summary>
        /// Emptying the dictionary makes repeated calls do nothing until SetupClassObjectEvent
        /// fills it again.
        /// </summary>
        void ClearClassObjectEvent()
        {
            if (classObject == null) return;

            if (eventHandler != null && eventHandler.Count > 0)
            {
                foreach (var eventInfo in classObject.ElementType.GetEvents())
                {
                    if (eventHandler.ContainsKey(eventInfo.Name))
                    {
                        Type evenType = eventInfo.EventHandlerType;
                        // Bound to this TypeInterface like the delegate SetupClassObjectEvent added,
                        // so the remove accessor finds it.
                        eventInfo.RemoveEventHandler(classObject.Value, eventHandler[eventInfo.Name].CreateDelegate(evenType, this));
                    }
                }
                eventHandler.Clear();
            }
        }
        /// <summary>
        /// If DataReady is false, a trigger does nothing.
        /// </summary>
        void Triger_Update(object sender, IVariableEventArgs e)
        {
            if (classObject.DataReady)
            {
                trigerData.Value = classObject.Value;
                classObject.SendUpdate();
            }
        }
        /// <summary>
        /// Reads the parameter list of the delegate's Invoke method; EventHandler gives [object,
        /// EventArgs]. Delegate types derive directly from MulticastDelegate, so any other base is
        /// rejected.
        /// </summary>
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
        /// <summary>
        /// Uses the same Invoke lookup as GetDelegateParameterTypes, returning the return type
        /// instead.
        /// </summary>
        Type GetDelegateReturnType(Type d)
        {
            if (d.BaseType != typeof(MulticastDelegate))
                throw new ApplicationException("Not a delegate.");

            MethodInfo invoke = d.GetMethod("Invoke");
            if (invoke == null)
                throw new ApplicationException("Not a delegate.");

            return invoke.ReturnType;
        }
        /// <summary>
        /// Static and given the instance explicitly, which suits the emitted methods whose first
        /// argument is that instance. A null value returns early, leaving no handlers attached.
        /// </summary>
        static void SetupClassObjectEvent(TypeInterface thisObj)
        {
            if (thisObj.classObject.Value == null) return;
            // A trigger re-sends the same object without a before-update, so the handlers still
            // attached to it are removed here before the dictionary is replaced.
            thisObj.ClearClassObjectEvent();
            XmlNodeList eventNodeList = thisObj.controlInit.SelectNodes("Event");
            if (eventNodeList == null || eventNodeList.Count == 0)
            {
                return;
            }

            thisObj.eventHandler = new Dictionary<string, DynamicMethod>();
            foreach (XmlNode eventNode in eventNodeList)
            {
                // The Name must be a public event of the wrapped type. Otherwise ei is null and
                // the next line throws.
                EventInfo ei = thisObj.classObject.ElementType.GetEvent(eventNode.Attributes["Name"].Value);
                Type d = ei.EventHandlerType;

                Type returnType = thisObj.GetDelegateReturnType(d);
                // Non-void delegates get no handler, although their connector from InitElement
                // still exists.
                if (returnType != typeof(void)) continue; // not supported


                // важна сигнатура функции, для линковки методов с TypeInterface
                Type[] parameterTypes = thisObj.GetDelegateParameterTypes(d);
                // For EventHandler this gives (TypeInterface, object, EventArgs). The extra first
                // parameter lets CreateDelegate close the method over thisObj.
                Type[] methodParameters = new Type[parameterTypes.Length + 1];   // + 1 для objectParameter
                methodParameters[0] = typeof(TypeInterface);
                for (int i = 1; i < methodParameters.Length; i++)
                {
                    methodParameters[i] = parameterTypes[i - 1];
                }
                // это сценарий для обработки ивента.
                DynamicMethod dm = new DynamicMethod("", null, methodParameters, typeof(TypeInterface));
                // With TypeInterface as the owner, the method may call the private OnClassEvents.
                // It is stored under the event name so ClearClassObjectEvent can rebuild an equal
                // delegate for removal.
                thisObj.eventHandler[ei.Name] = dm;
                ILGenerator ilGenerator = dm.GetILGenerator();

                // method belonging to the TypeInterface class
                MethodInfo onClassEventsStatic = typeof(TypeInterface).GetMethod("OnClassEvents", BindingFlags.NonPublic | BindingFlags.Static);

                // This is local 0, which is why the loop and the call below load it with Ldloc_0.
                // It is sized to the delegate's parameter count.
                LocalBuilder params_count = ilGenerator.DeclareLocal(typeof(object[]));
                ilGenerator.Emit(OpCodes.Ldc_I4, parameterTypes.Length); // parameters
                ilGenerator.Emit(OpCodes.Newarr, typeof(object));
                ilGenerator.Emit(OpCodes.Stloc, params_count);

                // Copies event argument i from IL argument i+1, since argument 0 is the bound
                // TypeInterface. For EventHandler this fills [sender, e].
                for (int i = 0; i < parameterTypes.Length; i++)
                {
                    ilGenerator.Emit(OpCodes.Ldloc_0);
                    ilGenerator.Emit(OpCodes.Ldc_I4, i);
                    // Stelem_Ref stores object references, so a value-type event argument is
                    // boxed first.
                    ilGenerator.Emit(OpCodes.Ldarg, (short)(i + 1));
                    if (parameterTypes[i].IsValueType)
                        ilGenerator.Emit(OpCodes.Box, parameterTypes[i]);
                    ilGenerator.Emit(OpCodes.Stelem_Ref);
                }
                
                // Emits OnClassEvents(thisObj, eventName, array); the TypeInterface fills the
                // object parameter.
                ilGenerator.Emit(OpCodes.Ldarg_0);     // TypeInterface
                ilGenerator.Emit(OpCodes.Ldstr, ei.Name); // Name Event
                ilGenerator.Emit(OpCodes.Ldloc_0);     // parameters
                ilGenerator.Emit(OpCodes.Call, onClassEventsStatic); // OnClassEvents

                // if returned type == void, sent nothing
                ilGenerator.Emit(OpCodes.Ret);

                // GetAddMethod returns only a public add accessor.
                MethodInfo addHandler = ei.GetAddMethod();

                // connected event to our trigger...
                Delegate dEmitted = dm.CreateDelegate(d, thisObj);
                // Subscribes on the current instance; because the delegate is bound to thisObj,
                // the emitted method receives it as argument 0.
                addHandler.Invoke(thisObj.classObject.Value, new object[] { dEmitted });
            }
        }

        /// <summary>
        /// Сюда попадают паратры event'ов из класса в виде массива объектов.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventName"></param>
        /// <param name="parameters"></param>
        static void OnClassEvents(object sender, string eventName, object[] parameters)
        {
            // The name always exists as a key, because handlers are built only for events found
            // from the same Event nodes that filled eventTrigger.
            TypeInterface thisObj = sender as TypeInterface;
            thisObj.eventTrigger[eventName].Value = parameters;
        }

        /// <summary>
        /// Обработка изменения входных properity
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void properityValue_OnUpdate(object sender, IVariableEventArgs e)
        {
            // Looks up the property by the connector's Name, and read-only properties are ignored.
            // The != compares object references, so a boxed value type always counts as changed
            // and is written.
            if (classObject == null) return;

            IVariable connection = sender as IVariable;
            PropertyInfo pi = classObject.ElementType.GetProperty(connection.Name);
            if (pi.CanWrite)
            {
                if (e.Value != classObject.ElementType.GetProperty(connection.Name).GetValue(classObject.Value))
                    classObject.ElementType.GetProperty(connection.Name).SetValue(classObject.Value, connection.Value);
            }
        }

        /// <summary>
        /// Обработка изменения trigger properity
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void properityTrigger_OnUpdate(object sender, IVariableEventArgs e)
        {
            // Reads the property named by the trigger connector from the current instance and
            // pushes it into the paired value connector.
            if (classObject == null) return;

            IVariable connectionTrigger = sender as IVariable;
            properityTriggersValue[connectionTrigger].Value = classObject.ElementType.GetProperty(connectionTrigger.Name).GetValue(classObject.Value);
        }

        /// <summary>
        /// Checks classObject, triger and trigerData first, then event connectors, then property
        /// trigger and value connectors. Returns null on no match or before a successful init.
        /// </summary>
        public IVariable GetField(Guid id)
        {
            if (classObject == null)
                return null;
            if (classObject.Id == id)
            {
                return classObject;
            }
            else if (triger.Id == id)
            {
                return triger;
            }
            else if (trigerData.Id == id)
            {
                return trigerData;
            }
            if (eventTrigger != null)
            {
                foreach (KeyValuePair<string, IVariable> kv in eventTrigger)
                {
                    if (kv.Value.Id == id)
                        return kv.Value;
                }
            }
            if (properityTriggersValue != null)
            {
                foreach (KeyValuePair<IVariable, IVariable> kv in properityTriggersValue)
                {
                    if (kv.Key.Id == id)
                        return kv.Key;
                    else if (kv.Value.Id == id)
                        return kv.Value;
                }
            }
            return null;
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Does nothing if init failed. Otherwise it removes this object's subscriptions, detaches
        /// the emitted handlers from the wrapped instance, and clears every connector.
        /// </summary>
        public void Dispose()
        {
            if (classObject == null)
                return;
            classObject.VariableBeforeUpdate -= classObject_OnVariableBeforeUpdate;
            classObject.VariableUpdate -= classObject_OnVariableUpdate;
            triger.VariableUpdate -= Triger_Update;
            // Must come before classObject.ClearData, since removing handlers needs the instance
            // still stored in classObject.Value.
            ClearClassObjectEvent();
            triger.ClearData();
            trigerData.ClearData();
            classObject.ClearData();
            if (properityTriggersValue != null)
            {
                foreach (KeyValuePair<IVariable, IVariable> kv in properityTriggersValue)
                {
                    kv.Key.ClearData();
                    kv.Value.ClearData();
                    kv.Key.VariableUpdate -= properityTrigger_OnUpdate;
                    kv.Value.VariableUpdate -= properityValue_OnUpdate;
                }
            }
            if (eventTrigger != null)
            {
                foreach (KeyValuePair<string, IVariable> kv in eventTrigger)
                {
                    kv.Value.ClearData();
                }
            }
        }
        #endregion

        /// <summary>
        /// Listeners receive the current Value in the event arguments.
        /// </summary>
        protected void OnPropertyChanged()
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new IVariableEventArgs { Value = this.Value });
        }

        public object Colon()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Lists connectors in the same order GetField searches them, with each property pair added
        /// trigger first, then value. It needs classObject to be set.
        /// </summary>
        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            List<KeyValuePair<Guid, IVariable>> listKV = new List<KeyValuePair<Guid, IVariable>>();
            listKV.Add(new KeyValuePair<Guid, IVariable>(classObject.Id, classObject));
            listKV.Add(new KeyValuePair<Guid, IVariable>(triger.Id, triger));
            listKV.Add(new KeyValuePair<Guid, IVariable>(trigerData.Id, trigerData));
            if (eventTrigger != null)
            {
                foreach (KeyValuePair<string, IVariable> kv in eventTrigger)
                {
                    listKV.Add(new KeyValuePair<Guid, IVariable>(kv.Value.Id, kv.Value));
                }
            }
            if (properityTriggersValue != null)
            {
                foreach (KeyValuePair<IVariable, IVariable> kv in properityTriggersValue)
                {
                    listKV.Add(new KeyValuePair<Guid, IVariable>(kv.Key.Id, kv.Key));
                    listKV.Add(new KeyValuePair<Guid, IVariable>(kv.Value.Id, kv.Value));
                }
            }
            return listKV;
        }
    }
}
