/*
 * Calls an instance method by reflection, with the target object and each argument supplied
 * through connectable variables. InitProjector resolves the method from the Type and Function
 * attributes. It treats the first Parameter node as the target instance and the remaining nodes as
 * method arguments, and builds one variable for each. A run starts from an update on
 * ExecuteTrigger, or when every trigger-marked variable has changed. ExecuteProjector then gathers
 * all values with the target at index 0, and Execute invokes the method, publishes the target and
 * argument values again and stores any return value. InitElement must be called first, since the
 * other members use its fields without checks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

using norvavia.LIB.Interface;
using norvavia.LIB;
using norvavia.LIB.Class;

namespace norvavia.CSharp.Controls.Controls
{
    public class Method : IProjector
    {
        /// <summary>
        /// Method resolved by InitProjector and invoked on the value held in parameterElements[0].
        /// </summary>
        private MethodInfo function;
        /// <summary>
        /// Parameters of function; index i here corresponds to parameterElements[i + 1].
        /// </summary>
        private ParameterInfo[] functionParameters;
        /// <summary>
        /// Input that runs the method on any VariableUpdate; it shares its Id with the block.
        /// </summary>
        private IVariable executeTrigger;
        /// <summary>
        /// Output for the return value. It stays null for void methods, and GetField,
        /// GetAllConnector and Execute all check for that.
        /// </summary>
        private IVariable result = null;
        private int TriggerCount = 0;
        private int numberTrigger = 0;
        /// <summary>
        /// Slot 0 holds the target instance and slots 1 to n hold the method arguments, so its
        /// length is one more than functionParameters.
        /// </summary>
        private IVariable[] parameterElements;
        
        private string name;
        private Guid id;

        #region IObjectElement Members
        public string Name
        {
            get { return name; }
        }

        public Guid Id
        {
            get { return id; }
        }

        #endregion

        #region IProjector Members

        /// <summary>
        /// Expects parameters[0] to be the target and the rest to be the method arguments, so {obj,
        /// 3, "a"} calls function on obj with 3 and "a". Errors from the call are logged with the
        /// block Id and name and are not rethrown; the result then stays null.
        /// </summary>
        public object Execute(object[] parameters)
        {

            object result = null;
            object[] func_params = new object[parameters.Length - 1];
            
            for (int i = 0; i < func_params.Length;i++)
            {
                func_params[i] = parameters[i + 1];
            }

            try
            {
                result = function.Invoke(parameters[0], func_params);
            }
            catch (Exception ex)
            {
                Log.Error("MethodId:" + this.id + " Name:" + this.Name + " Error:" + ex.Message);
            }

            ((ManualConnectionVariable)parameterElements[0]).ManualSendUpdate();
            // The target is republished just above, so connected blocks see any state the call
            // changed, and its ValueUpdated flag is cleared for the next trigger cycle.
            parameterElements[0].ValueUpdated = false;
            

            // Reflection writes ref and out results back into func_params. Each non-IVariable
            // argument variable is therefore reloaded with InitValue, published with
            // ManualSendUpdate and unflagged; IVariable arguments are skipped.
            for (int i = 0; i < functionParameters.Length; i++)
            {
                if (!functionParameters[i].ParameterType.Equals(typeof(IVariable)))
                {                    
                    parameterElements[i + 1].InitValue(func_params[i]);
                    ((ManualConnectionVariable)parameterElements[i + 1]).ManualSendUpdate();                    
                    parameterElements[i + 1].ValueUpdated = false;
                }
            }
            
            // The return value is stored only when a result variable exists, that is, when the
            // method is not void.
            if (this.result != null)
            {
                this.result.Value = result;
            }

            return result;
        }
        
        public void InitElement(XmlNode schema, IGeneralObject parentObject)
        {
            XmlNode nControlInit = schema.SelectSingleNode("ControlInit");

            name = schema.Attributes["Name"].Value;
            id = new Guid(schema.Attributes["Id"].Value);

            executeTrigger = new ConnectionVariable(typeof(Object));                        
            executeTrigger.Name = "ExecuteTrigger";
            executeTrigger.Id = new Guid(schema.Attributes["Id"].Value);
            // Any update of this variable runs the method directly, outside the trigger counting.
            executeTrigger.VariableUpdate += new VariableUpdateHandler(ExecuteTriger_Update);
                        
            // All method-specific setup happens in InitProjector; InitElement adds only the name,
            // the Id and ExecuteTrigger.
            InitProjector(nControlInit, parentObject);
        }

        #endregion

        #region IObjectStructure Members

        /// <summary>
        /// Searches ExecuteTrigger, then the return variable, then the target and the arguments by
        /// Id, and returns null if none matches.
        /// </summary>
        public IVariable GetField(Guid id)
        {
            if (executeTrigger.Id == id)
                return executeTrigger;

            if (result != null && result.Id == id)
                return result;

            if (parameterElements != null)
            {
                foreach (IVariable var in parameterElements)
                {
                    if (var.Id == id)
                        return var;
                }
            }
            return null;
        }

        #endregion

        private void ExecuteTriger_Update(object sender, IVariableEventArgs e)
        {            
            ExecuteProjector();
        }

        #region IProjector Members
        
        public void InitProjector(XmlNode initNode, IGeneralObject parentObj)
        {
            string type = initNode.Attributes["Type"].Value;
            Type t = Type.GetType(type);

            XmlNodeList methodParamList = initNode.SelectNodes("Parameter");
            // Holds the type names of the Parameter nodes after the first one, which describes the
            // target, so methodTypeName[k] lines up with method parameter k.
            String[] methodTypeName = new String[methodParamList.Count - 1];
            for (int i = 1; i < methodParamList.Count; i++)
                methodTypeName[i - 1] = methodParamList[i].Attributes["Type"].Value;

            // More than one Parameter node means the method takes arguments. A single node is only
            // the target, so a public parameterless overload is looked up by name instead.
            if (methodParamList != null && methodParamList.Count > 1)
            {
                MethodInfo[] infoes = t.GetMethods();

                for (int i = 0; i < infoes.Length; i++)
                {
                    ParameterInfo[] pis = infoes[i].GetParameters();

                    // A candidate must have the Function name and the same argument count; the
                    // first candidate whose types all match is kept.
                    if (infoes[i].Name == initNode.Attributes["Function"].Value && pis.Length == methodTypeName.Length)
                    {
                        bool good = true;
                        for (int k = 0; k < pis.Length; k++)
                        {
                            // Open generic parameters are matched by their generic name, such as
                            // "T", and continue skips the assembly-qualified check below.
                            if (pis[k].ParameterType.IsGenericParameter)
                            {
                                if (pis[k].ParameterType.Name == methodTypeName[k])
                                    continue;
                                else
                                {
                                    good = false;
                                    break;
                                }
                            }

                            if (pis[k].ParameterType.AssemblyQualifiedName != methodTypeName[k])
                            {
                                good = false;
                                break;
                            }
                        }

                        if (good)
                        {
                            function = infoes[i];
                            break;
                        }
                    }
                }
            }
            else
            {

                function = t.GetMethod(initNode.Attributes["Function"].Value, Type.EmptyTypes);
            }

            if (function == null)
                throw new MissingMethodException(t.FullName, initNode.Attributes["Function"].Value);

            XmlNodeList TypeList = initNode.SelectNodes("Type");
            XmlNode nmReturn = initNode.SelectSingleNode("Return");
            
            // Void methods get no Return variable and need no Return node; otherwise the Return
            // node's Id names the output.
            if (function.ReturnType != typeof(void))
            {                
                result = new ConnectionVariable(function.ReturnType);
                result.Id = new Guid(nmReturn.Attributes["Id"].Value);
            }


            functionParameters = function.GetParameters();
            parameterElements = new IVariable[functionParameters.Length + 1];

            //Pierwszy argument w zastępstwie za this
            parameterElements[0] = new ManualConnectionVariable(t);
            parameterElements[0].Id = new Guid(methodParamList[0].Attributes["Id"].Value);

            // The target variable can itself be a trigger and is counted like any argument.
            if (methodParamList[0].Attributes["Trigger"].Value == "True")
            {
                numberTrigger++;
                parameterElements[0].Trigger = true;
            }

            ((ManualConnectionVariable)parameterElements[0]).ValueChaged += new VariableUpdateHandler(InputParametr_ValueChaged);

            for (int i = 0; i < functionParameters.Length; i++)
            {
                IVariable input;

                XmlNode el = methodParamList[i + 1];
                // IVariable arguments get a ConnectionVariable and no ValueChaged handler. Other
                // types get a ManualConnectionVariable that takes part in trigger counting.
                if (functionParameters[i].ParameterType == typeof(IVariable))
                {
                    input = new ConnectionVariable(functionParameters[i].ParameterType);
                }
                else
                {
                    input = new ManualConnectionVariable(functionParameters[i].ParameterType);
                }
                input.Id = new Guid(el.Attributes["Id"].Value);
                input.Name = functionParameters[i].Name;

                string defValue = el.Attributes["DefaultValue"].Value;
                // An empty DefaultValue leaves the argument unset. Otherwise the text is converted
                // to the argument type, so "2.5" for a double gives 2.5, and text that does not
                // parse throws from InitElement.
                if (defValue != "")
                {
                    input.Value = Convert.ChangeType(defValue, functionParameters[i].ParameterType);
                }
                if (el.Attributes["Trigger"].Value == "True")
                {
                    numberTrigger++;
                    input.Trigger = true;
                }
                

                if (!functionParameters[i].ParameterType.Equals(typeof(IVariable)))
                {

                    ((ManualConnectionVariable)input).ValueChaged += new VariableUpdateHandler(InputParametr_ValueChaged);
                }
                parameterElements[i + 1] = input;
            }


        }

        /// <summary>
        /// Each trigger variable counts once until Execute clears its ValueUpdated flag; when all
        /// numberTrigger triggers have reported, the count resets and the method runs. With
        /// triggers on the target and on one argument: the argument changes and the count is 1, it
        /// changes again and the count stays 1, then the target changes and the count reaches 2, so
        /// the method executes. With numberTrigger at 0, only ExecuteTrigger can start a run.
        /// </summary>
        private void InputParametr_ValueChaged(object sender, IVariableEventArgs e)
        {
            ManualConnectionVariable variable = (ManualConnectionVariable)sender;

            if (variable.Trigger)
            {
                if (!variable.ValueUpdated)
                {
                    variable.ValueUpdated = true;
                    TriggerCount++;
                }

            }

            if (TriggerCount > 0 && TriggerCount == numberTrigger)
            {
                TriggerCount = 0;
                ExecuteProjector();
            }
        }

        /// <summary>
        /// Copies each variable's Value in slot order, target first, which is the layout Execute
        /// expects when it splits off the target.
        /// </summary>
        private void ExecuteProjector()
        {
            object[] parameters = new object[parameterElements.Length];

            for (int i = 0; i < parameterElements.Length; i++)
            {
                parameters[i] = parameterElements[i].Value;
            }

            Execute(parameters);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Clears data on every variable and detaches the ValueChaged handlers from the
        /// ManualConnectionVariables.
        /// </summary>
        public void Dispose()
        {
            executeTrigger.ClearData();
            if (result != null)
                result.ClearData();
            foreach (IVariable var in parameterElements)
            {
                var.ClearData();
                if (var is ManualConnectionVariable)
                    ((ManualConnectionVariable)var).ValueChaged -= new VariableUpdateHandler(InputParametr_ValueChaged);
            }
        }

        #endregion

        #region IProjector Members
        

        /// <summary>
        /// Lists ExecuteTrigger, then the return variable if there is one, then the target and the
        /// arguments, each with its Id.
        /// </summary>
        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            List<KeyValuePair<Guid, IVariable>> keyValuePairs = new List<KeyValuePair<Guid, IVariable>>();

            keyValuePairs.Add(new KeyValuePair<Guid, IVariable>(this.executeTrigger.Id,this.executeTrigger));

            if (result != null)
                keyValuePairs.Add(new KeyValuePair<Guid, IVariable>(result.Id, result));

            if (parameterElements != null)
            {
                foreach (IVariable var in parameterElements)
                {
                    keyValuePairs.Add(new KeyValuePair<Guid, IVariable>(var.Id, var));
                }
            }

            return keyValuePairs;
        }

        #endregion
    }
}
