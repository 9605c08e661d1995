/*
 * Wraps one .NET object, whose type is read from an XML schema, as a node in a graph of IVariable
 * connectors. InitElement builds the object and its connectors: a value connector, a trigger that
 * republishes the value into a data connector, an optional array-size input, one output per listed
 * event, and a trigger/value pair per listed property. Each time the value connector updates,
 * event handlers are removed from the outgoing object and freshly emitted DynamicMethod handlers
 * are attached to the incoming one. Raised events then flow out through the event connectors.
 * GetField and GetAllConnector expose the connectors by Id, and Dispose detaches everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using norvavia.LIB.Interface;
using norvavia.LIB.Class;
using System.Reflection.Emit;
using norvavia.LIB;

namespace norvavia.CSharp.Controls.Controls
{
    public class TypePrimitive : IProperty, IObjectElement,IDisposable
    {
        /// <summary>
        /// classObject holds the wrapped object; triger is an input that republishes it and
        /// trigerData receives that copy. trigerArraySize is created only when the schema has
        /// TrigerArraySizeId, so it may stay null.
        /// </summary>
        IVariable triger,trigerArraySize,trigerData, classObject;


        /// <summary>
        /// Maps an event name to the DynamicMethod attached to the current value, so
        /// ClearClassObjectEvent can rebuild the delegate and detach it; null until a value with
        /// listed events arrives.
        /// </summary>
        Dictionary<string, DynamicMethod> eventHandler;
        /// <summary>
        /// Each property trigger connector mapped to its paired value connector; both carry the
        /// property name, which is what reflection looks up on the wrapped type.
        /// </summary>
        Dictionary<IVariable, IVariable> properityTriggersValue;
        /// <summary>
        /// Output connector per listed event name; OnClassEvents writes the raised event's argument
        /// array into it. Null when the schema lists no events.
        /// </summary>
        Dictionary<string, IVariable> eventTrigger;
        /// <summary>
        /// Kept after InitElement because SetupClassObjectEvent re-reads its Event nodes every time
        /// the value changes.
        /// </summary>
        XmlNode controlInit;
        /// <summary>
        /// Backing delegate for PropertyChanged, changed only through the CompareExchange loops
        /// below.
        /// </summary>
        PropertyUpdateHandler h;
        public event PropertyUpdateHandler PropertyChanged
        {
            // Lock-free add: combine with the list that was read and publish it only if h still
            // holds that list; if another thread changed h meanwhile, CompareExchange returns the
            // newer list and the loop retries with it.
            add
            {
                PropertyUpdateHandler handler = h;
                PropertyUpdateHandler curHandler;
                do
                {
                    curHandler = handler;
                    PropertyUpdateHandler newHandler = (PropertyUpdateHandler)Delegate.Combine(curHandler, value);
                    handler =
                        System.Threading.Interlocked.CompareExchange(ref h, newHandler, curHandler);
                } while (handler != curHandler);
            }
            // Same retry loop with Delegate.Remove; removing a handler that isn't subscribed
            // leaves the list as it was.
            remove
            {
                PropertyUpdateHandler handler = h;
                PropertyUpdateHandler curHandler;
                do
                {
                    curHandler = handler;
                    PropertyUpdateHandler newHandler = (PropertyUpdateHandler)Delegate.Remove(curHandler, value);
                    handler =
                        System.Threading.Interlocked.CompareExchange(ref h, newHandler, curHandler);
                } while (handler != curHandler);
            }
        }

        #region IProperty
        Guid id;
        public Guid Id { get { return id; } }
        string name;
        public string Name { get { return name; } }

        /// <summary>
        /// Reads and writes go straight to the value connector; the setter names this instance as
        /// the origin of the change and then raises PropertyChanged.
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

        PropertyAccess access;
        public PropertyAccess Access { get { return access; } }
        /// <summary>
        /// Access can be set once; later calls are ignored while it is no longer NotSet.
        /// </summary>
        public void AccessInit(PropertyAccess value)
        {
            if(access == PropertyAccess.NotSet)
                access = value;
        }

        /// <summary>
        /// Unlike the Value setter, the caller chooses the origin, which defaults to null.
        /// </summary>
        public void SetValue(object value, object valueOrigin = null)
        {
            classObject.SetValue(value, valueOrigin);
            OnPropertyChanged();
        }

        /// <summary>
        /// Raises no PropertyChanged, unlike SetValue.
        /// </summary>
        public void InitValue(object value)
        {
            classObject.InitValue(value);
        }
        public Type ValueType { get { return classObject.ElementType; } }
        #endregion IProperty
        #region IObjectElement
        /// <summary>
        /// Id, Name and a ControlInit child with Type, TrigerId, TrigerDataId and InitType are read
        /// without checks. TrigerArraySizeId, ArraySize, Event and Properity are optional.
        /// </summary>
        public void InitElement(XmlNode schema, IGeneralObject parentObject)
        {
            controlInit = schema.SelectSingleNode("ControlInit");
            id = new Guid(schema.Attributes["Id"].Value);
            name = schema.Attributes["Name"].Value;
            Type type;
            string typeName = controlInit.Attributes["Type"].Value;
            XmlNodeList generics = controlInit.SelectNodes("ClassGeneric");
            // Without ClassGeneric children, Type must already be a complete assembly-qualified
            // name.
            if (generics == null || generics.Count == 0)
            {
                type = Type.GetType(typeName);
            }
            else
            {
                // Inserts the generic arguments after the first comma-separated segment. Example:
                // Type "System.Collections.Generic.List`1, mscorlib" with one ClassGeneric
                // "System.Int32" gives "System.Collections.Generic.List`1[[System.Int32]],
                // mscorlib"; each argument gets its own brackets, separated by commas.
                var aqnames = typeName.Split(',');
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append(aqnames[0] + "[");
                for (int i = 0; i < generics.Count; i++)
                {
                    if (i > 0)
                        strBuilder.Append(",");
                    strBuilder.Append("[" + generics[i].Attributes["Type"].Value + "]");

                }
                strBuilder.Append("]");
                for (int j = 1; j < aqnames.Length; j++)
                {
                    strBuilder.Append("," + aqnames[j]);
                }
                type = Type.GetType(strBuilder.ToString());
            }
            // When the type can't be resolved, no connector is created and classObject stays null;
            // GetField and Dispose check for that.
            if (type == null)
            {
                Log.Error("You are missing Assembly can't create type:" + typeName);
                return;
            }
            classObject = new ConnectionVariable(type);
            classObject.Name = schema.Attributes["Name"].Value;
            // The before-update handler detaches event handlers from the outgoing object and the
            // update handler attaches them to the incoming one.
            classObject.VariableBeforeUpdate += classObject_OnVariableBeforeUpdate;
            classObject.VariableUpdate += classObject_OnVariableUpdate;
            classObject.Id = new Guid(schema.Attributes["Id"].Value);
            triger = new ConnectionVariable(typeof(object));
            triger.Name = "Triger";

            triger.VariableUpdate += Triger_Update;
            triger.Id = new Guid(controlInit.Attributes["TrigerId"].Value);

            if (controlInit.Attributes["TrigerArraySizeId"] != null)
            {
                trigerArraySize = new ConnectionVariable(typeof(object));
                trigerArraySize.Name = "TrigerArraySize";
                trigerArraySize.VariableUpdate += TrigerArraySize_Update;
                trigerArraySize.Id = new Guid(controlInit.Attributes["TrigerArraySizeId"].Value);
            }



            trigerData = new ConnectionVariable(typeof(object));
            trigerData.Name = "TrigerData";
            trigerData.Id = new Guid(controlInit.Attributes["TrigerDataId"].Value);
            // InitType selects the start value. "Value" builds an array of ArraySize elements or
            // converts the InitValue text. "Empty" calls the parameterless constructor, and "NULL"
            // stores null and marks the data ready. Any other InitType leaves the value unset.
            if (controlInit.Attributes["InitType"].Value == "Value")
            {
                if (controlInit.Attributes["ArraySize"] != null)
                {
                    // Example: type "System.Int32[]" with ArraySize 5 creates an int[5] through
                    // the Value setter, which also raises PropertyChanged; an ArraySize of 0 or
                    // less leaves the value unset.
                    var size = Convert.ToInt32(controlInit.Attributes["ArraySize"].Value);
                    if (size > 0)
                    {
                        Value = Array.CreateInstance(classObject.ElementType.GetElementType(), size);
                    }
                }
                else
                {
                    // The InitValue text is converted with Convert.ChangeType, e.g. "42" to Int32.
                    classObject.InitValue(Convert.ChangeType(controlInit.Attributes["InitValue"].Value, type));
                }
            }
            else if (controlInit.Attributes["InitType"].Value == "Empty")
            {
                classObject.InitValue(Activator.CreateInstance(type));
            }
            else if (controlInit.Attributes["InitType"].Value == "NULL")
            {
                // DataReady is set explicitly so the trigger can forward a null value.
                classObject.InitValue(null);
                classObject.DataReady = true;
            }

            #region Event
            // One connector per event name; a repeated name overwrites the earlier entry.
            XmlNodeList events = controlInit.SelectNodes("Event");
            if (events != null && events.Count > 0)
            {
                eventTrigger = new Dictionary<string, IVariable>();
                foreach (XmlNode item in events)
                {
                    IVariable eT = new ConnectionVariable(typeof(object));
                    eT.Id = new Guid(item.Attributes["Id"].Value);
                    eT.Name = item.Attributes["Name"].Value;
                    eventTrigger[item.Attributes["Name"].Value] = eT;
                }

            }
            #endregion Event
            #region Properity
            // Each Properity node yields two connectors named after the property: the one with
            // TriggerId reads the property when updated, the one with Id writes into it.
            XmlNodeList progs = controlInit.SelectNodes("Properity");
            if (progs != null && progs.Count > 0)
            {
                properityTriggersValue = new Dictionary<IVariable, IVariable>();
                foreach (XmlNode subProgNode in progs)
                {
                    IVariable aProp = new ConnectionVariable(typeof(object));
                    aProp.Id = new Guid(subProgNode.Attributes["TriggerId"].Value);
                    aProp.Name = subProgNode.Attributes["Name"].Value;
                    aProp.VariableUpdate += properityTrigger_OnUpdate;
                    IVariable aValue = new ConnectionVariable(typeof(object));
                    aValue.Id = new Guid(subProgNode.Attributes["Id"].Value);
                    aValue.Name = subProgNode.Attributes["Name"].Value;
                    aValue.VariableUpdate += properityValue_OnUpdate;
                    properityTriggersValue[aProp] = aValue;
                }

            }
            #endregion Properity

        }

        /// <summary>
        /// Expects a boxed int; a size of 0 or less keeps the current value. ElementType must be an
        /// array type, since GetElementType supplies the element type of the new array.
        /// </summary>
        void TrigerArraySize_Update(object sender, IVariableEventArgs e)
        {
            int size = (int)e.Value;
            if (size > 0)
            {
                classObject.Value = Array.CreateInstance(classObject.ElementType.GetElementType(), size);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Runs while the old object is still in the value connector, so handlers are removed from
        /// the object they were added to.
        /// </summary>
        void classObject_OnVariableBeforeUpdate(object sender, IVariableEventArgs e)
        {
            ClearClassObjectEvent();
        }

        /// <summary>
        /// Attaches handlers to the new value first, then reports the change.
        /// </summary>
        void classObject_OnVariableUpdate(object sender, IVariableEventArgs e)
        {
            SetupClassObjectEvent(this);
            OnPropertyChanged();
        }
        void ClearClassObjectEvent()
        {
            if (classObject == null)
                return;

            // Rebuilds each stored DynamicMethod into a delegate closed over this instance, as at
            // attach time, and removes it from the current value; the dictionary is then emptied
            // so nothing is removed twice.
            if (eventHandler != null && eventHandler.Count > 0)
            {
                foreach (EventInfo member in classObject.ElementType.GetEvents())
                {
                    if (eventHandler.ContainsKey(member.Name))
                    {
                        Type t = member.EventHandlerType;
                        member.RemoveEventHandler(classObject.Value, eventHandler[member.Name].CreateDelegate(t, this));

                    }
                }
                eventHandler.Clear();
            }
        }


        /// <summary>
        /// Acts only once the value connector reports DataReady: copies the current object into
        /// trigerData, then has the value connector send an update.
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
        /// Reads the Invoke signature; e.g. EventHandler gives [object, EventArgs]. Types whose
        /// direct base isn't MulticastDelegate are rejected.
        /// </summary>
        Type[] GetDelegateParameterTypes(Type d)
        {
            if (d.BaseType != typeof(System.MulticastDelegate))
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
        /// Same check as above; the return type lets SetupClassObjectEvent skip non-void events.
        /// </summary>
        Type GetDelegateReturnType(Type d)
        {
            if (d.BaseType != typeof(System.MulticastDelegate))
                throw new ApplicationException("Not a delegate.");

            MethodInfo invoke = d.GetMethod("Invoke");
            if (invoke == null)
                throw new ApplicationException("Not a delegate.");

            return invoke.ReturnType;
        }

        /// <summary>
        /// Does nothing for a null value. For each Event node it emits a handler matching the
        /// event's delegate signature that packs the arguments into an object[] and forwards them,
        /// with the event name, to OnClassEvents.
        /// </summary>
        static void SetupClassObjectEvent(TypePrimitive thisObj)
        {
            if (thisObj.classObject.Value == null)
                return;
            // A trigger re-sends the same object without a before-update, so the handlers still
            // attached to it are removed here before the dictionary is replaced.
            thisObj.ClearClassObjectEvent();

            #region Test class object have event code 

            XmlNodeList events = thisObj.controlInit.SelectNodes("Event");
            if (events == null || events.Count == 0)
                return;

            // The new dictionary replaces the one just cleared and holds only the events actually
            // attached.
            thisObj.eventHandler = new Dictionary<string, DynamicMethod>();

            foreach (XmlNode itemNode in events)
            {
                // The event is looked up by its schema name on the value connector's element type.
                EventInfo eventInfo = thisObj.classObject.ElementType.GetEvent(itemNode.Attributes["Name"].Value);
                Type delegateType = eventInfo.EventHandlerType;
                Type returnValueType = thisObj.GetDelegateReturnType(delegateType);
                // Events with non-void delegates get no handler and no entry in eventHandler.
                if (returnValueType != typeof(void))
                    continue;
                Type[] parameterTypes =
                  thisObj.GetDelegateParameterTypes(delegateType);

                // Create an array to specify the types of the parameters of the 
                // dynamic method. The first parameter will be the closure type.
                Type[] dynParameterTypes = new Type[parameterTypes.Length + 1];
                dynParameterTypes[0] = typeof(TypePrimitive);
                // Example: EventHandler gives [TypePrimitive, object, EventArgs].
                for (int i = 1; i < dynParameterTypes.Length; i++)
                {
                    dynParameterTypes[i] = parameterTypes[i - 1];
                }


                // Create a dynamic method with a return type of void that takes as input 
                // the parameters specified in dynParameterTypes. Associate it with
                // the the type TypePrimitive.
                DynamicMethod handler = new DynamicMethod("",
                  null,
                  dynParameterTypes,
                  typeof(TypePrimitive));
                thisObj.eventHandler[eventInfo.Name] = handler;

                // Generate a method body. This method loads the closure,	
                // and creates an array for arguments. 	
                // It then assigns the values of the parameters to the elements of 
                // the array and passes the array to the OnClassEvents method.

                // Use this object to generate IL.
                ILGenerator eventIL = handler.GetILGenerator();

                // OnClassEvents is private static; it is reachable because the dynamic method is
                // associated with TypePrimitive.
                Type[] methodParms = { typeof(object), typeof(string), typeof(object[]) };
                MethodInfo reportMethod =
                  typeof(TypePrimitive).GetMethod("OnClassEvents",
                  BindingFlags.Static | BindingFlags.NonPublic, null,
                  methodParms,
                  null);

                // Create an array of objects that is the same length as the 
                // parameter array of the event.
                LocalBuilder paramArray = eventIL.DeclareLocal(typeof(object[]));
                // The array length equals the event's own parameter count; argument 0, the bound
                // instance, isn't copied.
                eventIL.Emit(OpCodes.Ldc_I4, parameterTypes.Length);
                eventIL.Emit(OpCodes.Newarr, typeof(object));
                eventIL.Emit(OpCodes.Stloc, paramArray);

                // Assign the values of the dynamic method's parameters to
                // the array.
                for (int i = 0; i < parameterTypes.Length; i++)
                {
                    // Ldloc_0 works because paramArray is the only local. Stelem_Ref stores
                    // references, so parameters of value types are boxed first.
                    eventIL.Emit(OpCodes.Ldloc_0);
                    eventIL.Emit(OpCodes.Ldc_I4, i);
                    // Index i+1 skips the closure argument in slot 0.
                    eventIL.Emit(OpCodes.Ldarg, (short)(i + 1));
                    if (parameterTypes[i].IsValueType)
                        eventIL.Emit(OpCodes.Box, parameterTypes[i]);
                    eventIL.Emit(OpCodes.Stelem_Ref);
                }
                // The bound TypePrimitive becomes OnClassEvents' sender and the event name its
                // second argument.
                eventIL.Emit(OpCodes.Ldarg_0);
                eventIL.Emit(OpCodes.Ldstr, eventInfo.Name);
                // Load the array as the third argument to OnClassEvents.
                eventIL.Emit(OpCodes.Ldloc_0);


                // Call the OnClassEvents method.
                eventIL.Emit(OpCodes.Call, reportMethod);

                // Return from the dynamic method.
                eventIL.Emit(OpCodes.Ret);

                MethodInfo addHandler = eventInfo.GetAddMethod();
                // Binding thisObj as the first argument closes the delegate over it, so the
                // remaining signature matches the event's delegate type.
                Delegate d = handler.CreateDelegate(delegateType, thisObj);

                // Invoke the method that is used to add the handler for the 
                // event, with the instance as the first 
                // parameter and the new delegate that wraps the 
                // dynamic method as the second parameter.
                object[] addHandlerArgs = { d };
                addHandler.Invoke(thisObj.classObject.Value, addHandlerArgs);
            }
            #endregion

        }

        /// <summary>
        /// sender is the TypePrimitive bound into the emitted handler, not the object raising the
        /// event. The name comes from the same Event nodes that filled eventTrigger, and the whole
        /// argument array becomes that connector's value.
        /// </summary>
        static void OnClassEvents(object sender, string eventName, object[] parameters)
        {
            TypePrimitive obj = sender as TypePrimitive;
            obj.eventTrigger[eventName].Value = parameters;
        }

        /// <summary>
        /// Writes the connector's value into the property with the connector's name, only when the
        /// property is writable and the incoming value differs by reference (object !=) from what
        /// the getter returns.
        /// </summary>
        void properityValue_OnUpdate(object sender, IVariableEventArgs e)
        {
            if (classObject == null)
                return;
            IVariable prop = sender as IVariable;
            PropertyInfo prInfo = classObject.ElementType.GetProperty(prop.Name);
            if (prInfo.CanWrite &&  e.Value != classObject.ElementType.GetProperty(prop.Name).GetValue(classObject.Value))
                classObject.ElementType.GetProperty(prop.Name).SetValue(classObject.Value, prop.Value);

        }

        /// <summary>
        /// Reads the property named like the trigger from the wrapped object and pushes it into the
        /// paired value connector.
        /// </summary>
        void properityTrigger_OnUpdate(object sender, IVariableEventArgs e)
        {
            if (classObject == null)
                return;
            IVariable prop = sender as IVariable;
            properityTriggersValue[prop].Value = classObject.ElementType.GetProperty(prop.Name).GetValue(classObject.Value);
        }

        /// <summary>
        /// Checked in order: value, trigger, data, array size, event connectors, then each property
        /// pair with trigger before value. Returns null when nothing matches or the type never
        /// loaded.
        /// </summary>
        public IVariable GetField(Guid id)
        {
            if (classObject == null)
                return null;
            if (classObject.Id == id)
                return classObject;
            if (triger.Id == id)
                return triger;
            if (trigerData.Id == id)
                return trigerData;
            if (trigerArraySize != null && trigerArraySize.Id == id)
                return trigerArraySize;
            if (eventTrigger != null)
            {
                foreach (var item in eventTrigger)
                {
                    if (item.Value.Id == id)
                    {
                        return item.Value;
                    }
                }
            }
            if (properityTriggersValue != null)
            {
                foreach (var item in properityTriggersValue)
                {
                    if (item.Key.Id == id)
                    {
                        return item.Key;
                    }
                    if (item.Value.Id == id)
                    {
                        return item.Value;
                    }
                }
            }
            return null;
        }

    #endregion IObjectElement

        /// <summary>
        /// Removes the handlers on the value, trigger, array-size and property connectors and the
        /// dynamic event handlers, then clears the data of every connector.
        /// </summary>
        public void Dispose()
        {
            // Nothing else was created when the type failed to load, so there is nothing to
            // detach.
            if (classObject == null)
                return;
            classObject.VariableBeforeUpdate -= classObject_OnVariableBeforeUpdate;
            classObject.VariableUpdate -= classObject_OnVariableUpdate;
            triger.VariableUpdate -= Triger_Update;
            // Runs before the value connector's data is cleared, so handlers are removed from the
            // object they were attached to.
            ClearClassObjectEvent();
            triger.ClearData();
            if (trigerArraySize != null)
            {
                trigerArraySize.VariableUpdate -= TrigerArraySize_Update;
                trigerArraySize.ClearData();
            }
            trigerData.ClearData();
            classObject.ClearData();

            if (properityTriggersValue != null)
            {
                foreach (var item in properityTriggersValue)
                {
                    item.Value.VariableUpdate -= properityValue_OnUpdate;
                    item.Key.VariableUpdate -= properityTrigger_OnUpdate;
                    item.Key.ClearData();
                    item.Value.ClearData();
                }
            }
            if (eventTrigger != null)
            {
                foreach (var item in eventTrigger)
                {
                    item.Value.ClearData();
                }
            }
        }

        /// <summary>
        /// Copies h first so a concurrent remove can't change it between the null check and the
        /// call; the args carry the current value.
        /// </summary>
        protected void OnPropertyChanged()
        {
            PropertyUpdateHandler handler = h;
            if (handler != null)
                handler(this, new IVariableEventArgs { Value = Value });
        }


        public object Colon()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Only the segment before the first comma changes. "Array" appends "[]" if absent, e.g.
        /// "System.Int32, mscorlib" becomes "System.Int32[], mscorlib". Any other dimension removes
        /// one trailing "[]". A name already in the wanted form is returned as is.
        /// </summary>
        public static string DimensionChange(string dimension, string type)
        {
            if (dimension.Equals("Array"))
            {
                var aqn = type.Split(',');
                if (!aqn[0].EndsWith("[]"))
                {
                    aqn[0] += "[]";
                    type = string.Join(",", aqn);
                }
            }
            else
            {
                var aqn = type.Split(',');
                if (aqn[0].EndsWith("[]"))
                {
                    aqn[0] = aqn[0].Substring(0, aqn[0].Length - 2);
                    type = string.Join(",", aqn);
                }
            }
            return type;
        }

        /// <summary>
        /// The connectors GetField searches, in the same order, each paired with its Id; the
        /// optional ones appear only when created.
        /// </summary>
        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            List<KeyValuePair<Guid, IVariable>> connectors = new List<KeyValuePair<Guid, IVariable>>();
            connectors.Add(new KeyValuePair<Guid, IVariable>(classObject.Id, classObject));
            connectors.Add(new KeyValuePair<Guid, IVariable>(triger.Id, triger));
            connectors.Add(new KeyValuePair<Guid, IVariable>(trigerData.Id, trigerData));
            if (trigerArraySize != null)
                connectors.Add(new KeyValuePair<Guid, IVariable>(trigerArraySize.Id, trigerArraySize));
            if (eventTrigger != null)
            {
                foreach (var item in eventTrigger)
                {
                    connectors.Add(new KeyValuePair<Guid, IVariable>(item.Value.Id, item.Value));
                }
            }
            if (properityTriggersValue != null)
            {
                foreach (var item in properityTriggersValue)
                {
                    connectors.Add(new KeyValuePair<Guid, IVariable>(item.Key.Id, item.Key));
                    connectors.Add(new KeyValuePair<Guid, IVariable>(item.Value.Id, item.Value));
                }
            }
            return connectors;
        }

    }
}
