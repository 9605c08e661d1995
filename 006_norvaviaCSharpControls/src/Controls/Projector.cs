/*
 * Calls a static method by reflection, with each argument fed from a connectable variable and the
 * return value published through another. InitProjector resolves the method from the Type and
 * Function attributes and the Parameter nodes, one node per argument, and creates a variable for
 * each argument. A run starts from an update on ExecuteTrigger, or when all trigger-marked
 * arguments have changed. ExecuteProjector then builds the argument array, and Execute invokes the
 * method and publishes argument values the call may have set. Execute then clears the data of out
 * arguments, trigger arguments and the result. InitElement must be called before the other
 * members.
 */
using System;
using System.Collections.Generic;
using norvavia.LIB.Interface;
using System.Reflection;
using System.Xml;
using norvavia.LIB;
using norvavia.LIB.Class;

namespace norvavia.CSharp.Controls.Controls
{
    public class Projector : IProjector
    {
        /// <summary>
        /// Static method to call; it stays null when the type cannot be loaded, because
        /// InitProjector then returns early.
        /// </summary>
        private MethodInfo function;
        private ParameterInfo[] functionParameters;
        private IVariable executeTrigger;
        /// <summary>
        /// Output for the return value; it is null for void methods and when InitProjector returned
        /// early.
        /// </summary>
        private IVariable result = null;
        private int TriggerCount = 0;
        private int numberTrigger = 0;
        /// <summary>
        /// One variable per method argument, in the same order as functionParameters and the
        /// Parameter nodes.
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
        /// Trigger flags are cleared before the call, so changes made while it runs count toward
        /// the next cycle. A null target makes Invoke call the method as static. Exceptions are
        /// logged with the name and Id and are not rethrown, and the result then stays null.
        /// </summary>
        public object Execute(object[] parameters)
        {
            object result=null;

            foreach (IVariable var in parameterElements)
            {
                if (var.Trigger)
                {
                    var.ValueUpdated = false;
                }
                
            }

            try
            {
                result = function.Invoke(null, parameters);
            }
            catch (Exception ex)
            {
                Log.Error("Projector:" + this.Name + "(" + this.Id + ")" + " Error:" + ex.Message);
            }

            // Invoke writes ref and out results back into parameters, so each non-IVariable
            // argument variable is reloaded and republished. Out arguments and trigger arguments
            // are then cleared so they do not carry into the next run. IVariable arguments were
            // passed as the variable object itself, so nothing is copied back for them.
            for (int i = 0; i < functionParameters.Length; i++)
            {
                if (!functionParameters[i].ParameterType.Equals(typeof(IVariable)))
                {
                    parameterElements[i].InitValue(parameters[i]);
                    
                    ((ManualConnectionVariable)parameterElements[i]).ManualSendUpdate();

                    if (functionParameters[i].IsOut || parameterElements[i].Trigger)
                        parameterElements[i].ClearData();
                }
            }


            // The return value is published first, and then ClearData is called on the result
            // variable.
            if (this.result != null)
            {
                this.result.Value = result;
                this.result.ClearData();
            }

            return result;
        }

        public void InitElement(XmlNode schema, IGeneralObject parentObject)
        {
            XmlNode nControlInit = schema.SelectSingleNode("ControlInit");

            name = schema.Attributes["Name"].Value;
            id = new Guid(schema.Attributes["Id"].Value);

            // Typed as object so that any connection can fire it; its Id is the block Id.
            executeTrigger = new ConnectionVariable(typeof(Object));            
            executeTrigger.Name = "ExecuteTrigger";
            executeTrigger.Id = new Guid(schema.Attributes["Id"].Value);
            executeTrigger.VariableUpdate += new VariableUpdateHandler(ExecuteTriger_Update);
                        
            InitProjector(nControlInit, parentObject);
        }

        #endregion

        #region IObjectStructure Members

        /// <summary>
        /// Searches ExecuteTrigger, then the return variable, then the arguments, and returns null
        /// when no Id matches.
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
        
        /// <summary>
        /// Every Parameter node maps to a method argument in order; the block stays without a
        /// method when the type cannot be loaded, and reports a method that does not match.
        /// </summary>
        public void InitProjector(XmlNode initNode, IGeneralObject parentObj)
        {
            string type = initNode.Attributes["Type"].Value;
            Type t = Type.GetType(type);

            // A type that cannot be resolved is logged and leaves function, parameterElements and
            // result null instead of throwing.
            if (t == null)
            {
                Log.Error("Missing Assembly: " + type);
                return;
            }

            XmlNodeList methodParamList = initNode.SelectNodes("Parameter");
            // Every Parameter node describes an argument, so methodTypeName[k] lines up with
            // method parameter k.
            String[] methodTypeName = new String[methodParamList.Count];
            for (int i = 0; i < methodParamList.Count; i++)
                methodTypeName[i] = methodParamList[i].Attributes["Type"].Value;

            // Without Parameter nodes, only a public parameterless overload with the Function name
            // is accepted.
            if (methodParamList != null && methodParamList.Count>0)
            {
                MethodInfo[] infoes = t.GetMethods();

                for (int i = 0; i < infoes.Length; i++)
                {
                    ParameterInfo[] pis = infoes[i].GetParameters();

                    if (infoes[i].Name == initNode.Attributes["Function"].Value && pis.Length == methodTypeName.Length)
                    {
                        bool good=true;
                        for (int k = 0; k < pis.Length; k++)
                        {
                            // Generic parameters are compared by name, such as "T"; a match skips
                            // the assembly-qualified check below.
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

                        if(good)
                        {
                            function = infoes[i];
                            break;
                        }
                    }
                }
            }
            else
            {

                function = t.GetMethod(initNode.Attributes["Function"].Value, new Type[0]);
            }

            // A type that loads but has no matching overload throws, whereas a missing type was
            // only logged.
            if (function == null)
                throw new MissingMethodException(t.FullName, initNode.Attributes["Function"].Value);

            XmlNodeList TypeList = initNode.SelectNodes("Type");
            XmlNode nmReturn = initNode.SelectSingleNode("Return");

            // Only non-void methods need a Return node, whose Id becomes the result variable's Id.
            if (function.ReturnType != typeof(void))
            {                
                result = new ConnectionVariable(function.ReturnType);
                result.Id = new Guid(nmReturn.Attributes["Id"].Value);
            }


            functionParameters = function.GetParameters();
            parameterElements = new IVariable[functionParameters.Length];

            for(int i=0;i<functionParameters.Length;i++)
            {
                IVariable input;

                XmlNode el = methodParamList[i];

                // IVariable arguments receive a ConnectionVariable typed object and are later
                // passed as the variable object itself, so the method can read and write the
                // connection directly. Other arguments get a ManualConnectionVariable, and its
                // value is passed.
                if (functionParameters[i].ParameterType == typeof(IVariable))
                {
                    input = new ConnectionVariable(typeof(Object));
                }
                else
                {
                    input = new ManualConnectionVariable(functionParameters[i].ParameterType);                    
                }

                input.Id = new Guid(el.Attributes["Id"].Value);
                input.Name = functionParameters[i].Name;

                string defValue = el.Attributes["DefaultValue"].Value;
                // An empty DefaultValue leaves the argument unset. Otherwise the text is
                // converted, so "true" for a bool argument becomes true, and text that does not
                // parse throws from InitElement.
                if (defValue != "")
                {
                    input.Value = Convert.ChangeType(defValue, functionParameters[i].ParameterType);
                }

                // Only the exact text "True" makes an argument a trigger, and each one adds one to
                // numberTrigger.
                if (el.Attributes["Trigger"].Value == "True")
                {
                    numberTrigger++;
                    input.Trigger = true;
                }

                if (!functionParameters[i].ParameterType.Equals(typeof(IVariable)))
                {
                    ((ManualConnectionVariable)input).ValueChaged += new VariableUpdateHandler(InputParametr_ValueChaged);
                }
                parameterElements[i] = input;
            }


        }

        /// <summary>
        /// Counts each trigger argument once per cycle through ValueUpdated, and runs the method
        /// when all numberTrigger triggers have reported. With three triggers: changes on the
        /// first, then the first again, then the second give a count of 2, so nothing runs. A
        /// change on the third brings the count to 3, which resets it and executes the method.
        /// Changes on non-trigger arguments never start a run.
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
        /// Builds a fresh argument array on each run, so values written back by one call do not
        /// carry into the next call's array.
        /// </summary>
        private void ExecuteProjector()
        {
            object[] parameters = new object[functionParameters.Length];

            for (int i = 0; i < functionParameters.Length; i++)
            {
                if (functionParameters[i].ParameterType == typeof(IVariable))
                {
                    parameters[i] = parameterElements[i];
                }
                else
                {
                    parameters[i] = parameterElements[i].Value;
                }
            }

            Execute(parameters);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Detaches the handlers added in InitElement and InitProjector, then clears every
        /// variable. parameterElements may be null after an early return in InitProjector.
        /// </summary>
        public void Dispose()
        {
            executeTrigger.VariableUpdate -= new VariableUpdateHandler(ExecuteTriger_Update);

            if (parameterElements != null)
            foreach (IVariable var in parameterElements)
            {
                if (var is ManualConnectionVariable)
                {
                    ((ManualConnectionVariable)var).ValueChaged -= new VariableUpdateHandler(InputParametr_ValueChaged);
                }
                                   
                var.ClearData();
            }
            
            executeTrigger.ClearData();
            if (result != null)
                result.ClearData();
        }

        #endregion

        #region IProjector Members
        

        /// <summary>
        /// Lists ExecuteTrigger, then the return variable if there is one, then every argument,
        /// each with its Id.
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
