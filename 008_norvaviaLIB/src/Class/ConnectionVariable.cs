/*
 * Holds a single value tied to an element type and notifies subscribers around each change.
 * SetValue, which the Value setter also uses, raises VariableBeforeUpdate, stores the value
 * directly or after Convert.ChangeType, sets DataReady and raises VariableUpdate. InitValue stores
 * a value without the update event, SendUpdate raises that event on demand, and ClearData drops
 * the value. A failed conversion is logged and leaves the stored value untouched.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace norvavia.LIB.Class
{
    public class ConnectionVariable : IVariable
    {
        private VariableUpdateHandler variableBeforeUpdate;
        /// <summary>
        /// Both events use the same compare-and-retry subscription as Channel.
        /// </summary>
        public event VariableUpdateHandler VariableBeforeUpdate
        {
            add
            {
                VariableUpdateHandler handler2;
                VariableUpdateHandler comparand = variableBeforeUpdate;
                do
                {
                    handler2 = comparand;
                    VariableUpdateHandler handler3 = (VariableUpdateHandler) Delegate.Combine(handler2, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref variableBeforeUpdate, handler3, handler2);
                }
                while (comparand != handler2);
            }
            remove
            {
                VariableUpdateHandler handler2;
                VariableUpdateHandler comparand = variableBeforeUpdate;
                do
                {
                    handler2 = comparand;
                    VariableUpdateHandler handler3 = (VariableUpdateHandler) Delegate.Remove(handler2, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref variableBeforeUpdate, handler3, handler2);
                }
                while (comparand != handler2);
            }
        }
        private VariableUpdateHandler variableUpdate;
        public event VariableUpdateHandler VariableUpdate
        {
            add
            {
                VariableUpdateHandler handler2;
                VariableUpdateHandler comparand = variableUpdate;
                do
                {
                    handler2 = comparand;
                    VariableUpdateHandler handler3 = (VariableUpdateHandler) Delegate.Combine(handler2, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref variableUpdate, handler3, handler2);
                }
                while (comparand != handler2);
            }
            remove
            {
                VariableUpdateHandler handler2;
                VariableUpdateHandler comparand = variableUpdate;
                do
                {
                    handler2 = comparand;
                    VariableUpdateHandler handler3 = (VariableUpdateHandler) Delegate.Remove(handler2, value);
                    comparand = System.Threading.Interlocked.CompareExchange(ref variableUpdate, handler3, handler2);
                }
                while (comparand != handler2);
            }
        }
        protected void OnVariableBeforeUpdate(IVariableEventArgs arg)
        {
            // The local copy keeps a concurrent unsubscribe from nulling the delegate between the
            // check and the call.
            VariableUpdateHandler handler = variableBeforeUpdate;
            if (handler != null)
            {
                handler(this, arg);
            }
        }
        protected void OnVariableUpdate(IVariableEventArgs arg)
        {
            VariableUpdateHandler handler = variableUpdate;
            if (handler != null)
            {
                handler(this, arg);
            }
        }

        private System.Type elementType;
        protected object value;
        private string name;
        /// <summary>
        /// A new variable has no value and DataReady false until InitValue or SetValue succeeds.
        /// </summary>
        public ConnectionVariable(System.Type type)
        {
            elementType = type;
            value = null;
            DataReady = false;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private bool valueUpdated;
        public bool ValueUpdated { get { return valueUpdated; } set { valueUpdated = value; } }

        public System.Type ElementType
        {
            get
            {
                return elementType;
            }
        }
        /// <summary>
        /// Assigning Value goes through SetValue with the variable itself as origin, so both events
        /// fire.
        /// </summary>
        public object Value { get => value;  set => SetValue(value, this);  }

        private bool dataReady;
        public bool DataReady { get { return dataReady; } set { dataReady = value; } }

        private bool trigger;
        public bool Trigger { get { return trigger; } set { trigger = value; } }

        public void InitValue(object obj)
        {
            // Null is stored without a before-update event, and DataReady still becomes true.
            if (obj == null)
            {
                value = null;
                DataReady = true;
            }
            else if (value != obj)
            {
                // Unlike in SetValue, this event carries the old value, and it fires even if
                // conversion then fails. An object identical to the current value skips all of
                // this, including DataReady.
                OnVariableBeforeUpdate(new IVariableEventArgs() { Value = value });
                // The object is accepted unchanged when it fits the type or, for an array type,
                // its element type: with ElementType int[], a plain int is stored unwrapped.
                if (ElementType.IsInstanceOfType(obj) || ElementType.GetElementType() != null && ElementType.GetElementType().IsInstanceOfType(obj))           
                value = obj;
                else
                {
                    try
                    {
                        // For example, ElementType int with obj "42" stores 42, while a string
                        // that cannot be parsed throws and ends up in the catch.
                        value = Convert.ChangeType(obj, ElementType);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Variable " + Name + " Id:" + Id + " value convert error variable type is '" + ElementType.Name + "' value type is '" + obj.GetType().Name + "' Error:" + e.Message);
                        // Returns before DataReady is set, so a failed conversion leaves the
                        // previous value and flag.
                        return;
                    }
                }
                DataReady = true;
            }
        }

        /// <summary>
        /// Raises VariableUpdate with the current value and no origin, without changing any state.
        /// </summary>
        public void SendUpdate()
        {
            OnVariableUpdate(new IVariableEventArgs() { Value = value });
        }

        private System.Guid id;
        public Guid Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public void SetValue(object newValue, object valueOrigin)
        {
            // Without an element type the call does nothing and raises no events.
            if (ElementType != null)
            {
                // Subscribers see the raw incoming value here; the update event after assignment
                // carries the converted one.
                OnVariableBeforeUpdate(new IVariableEventArgs() { Value = newValue, ValueOrigin = valueOrigin });
                if (ElementType.IsInstanceOfType(newValue) || ElementType.GetElementType() != null && ElementType.GetElementType().IsInstanceOfType(newValue))
                    value = newValue;
                else
                {
                    try
                    {
                        // A null newValue reaches this point because IsInstanceOfType(null) is
                        // false; it converts to null for reference types and throws for value
                        // types, which is why the log below has a null branch.
                        value = Convert.ChangeType(newValue, ElementType);
                    }
                    catch (Exception e)
                    {
                        if (newValue == null) Log.Error("SetValue Variable: " + Name + " Id:" + Id + " Type:" + ElementType.ToString() + " Value Type: null Exception: " + e.Message);
                        else Log.Error("SetValue Variable: " + Name + " Id:" + Id + " Type:" + ElementType.ToString() + " Value Type:" + newValue.GetType().ToString() + " Exception: " + e.Message);
                        // On failure neither DataReady nor VariableUpdate is touched, although
                        // VariableBeforeUpdate has already fired.
                        return;
                    }
                }
                DataReady = true;
                OnVariableUpdate(new IVariableEventArgs() { Value = value, ValueOrigin = valueOrigin });
            }
        }

        /// <summary>
        /// Drops the value only; DataReady and ValueUpdated keep their current state and no event
        /// is raised.
        /// </summary>
        public void ClearData()
        {
            value = null;
        } 
    }
}
