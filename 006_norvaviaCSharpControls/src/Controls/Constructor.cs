/*
 * Builds an object by reflection from an XML block description and exposes it through connectable
 * variables. InitElement loads the type named in ControlInit, picks a constructor that matches the
 * Parameter nodes, and creates one variable per constructor argument plus a Trigger and a Result
 * variable. A build starts when the Trigger variable raises VariableUpdate, or when every
 * parameter marked as a trigger has changed at least once. ExecuteConstructor then reads the
 * parameter values, and Execute invokes the constructor and stores the new object in Result.
 * InitElement must run before any other member, since the other members use the fields it sets
 * without checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

using norvavia.LIB.Interface;
using norvavia.LIB;
using norvavia.LIB.Class;

namespace norvavia.CSharp.Controls.Controls
{
    public class Constructor : IProjector
    {
        /// <summary>
        /// Constructor chosen once by InitElement and invoked again on every build.
        /// </summary>
        private ConstructorInfo constructorInfo;
        /// <summary>
        /// Output variable that receives each newly built object; its Id is the block's own Id from
        /// the schema.
        /// </summary>
        private IVariable result;
        /// <summary>
        /// Input whose VariableUpdate starts a build without any trigger counting; its Id comes
        /// from the TriggerId attribute.
        /// </summary>
        private IVariable triger;
        /// <summary>
        /// One variable per constructor argument, in parameter order. It is null when the schema
        /// lists no Parameter nodes, and ExecuteConstructor relies on that to call the
        /// parameterless constructor.
        /// </summary>
        private IVariable[] parameterVariable;
        /// <summary>
        /// Number of distinct trigger parameters that have changed since the last build; it goes
        /// back to zero when it reaches numberTrigger.
        /// </summary>
        private int TriggerCount = 0;
        private int numberTrigger = 0;
        private string name;
        private Guid id;

        #region IObjectElement Members

        public void InitElement(XmlNode schema, IGeneralObject parentObj)
        {
            XmlNode nControlInit = schema.SelectSingleNode("ControlInit");

            string type = nControlInit.Attributes["Type"].Value;
            name = schema.Attributes["Name"].Value;
            id = new Guid(schema.Attributes["Id"].Value);
            
            // The Type attribute must be a name that Type.GetType can resolve, normally an
            // assembly-qualified one.
            Type t = Type.GetType(type);

            result = new ConnectionVariable(typeof(object));
            result.Name = "Result";
            result.Id = new Guid(schema.Attributes["Id"].Value);
            
            triger = new ConnectionVariable(typeof(object));
            triger.Name = "Trigger";
            triger.Id = new Guid(nControlInit.Attributes["TriggerId"].Value);
            // Subscribed here and removed in Dispose.
            triger.VariableUpdate += new VariableUpdateHandler(triger_OnVariableUpdate);
            
            XmlNodeList nlParamList = nControlInit.SelectNodes("Parameter");
            if (nlParamList.Count > 0)
            {
                // A constructor matches only when the count and every assembly-qualified parameter
                // type equal the Parameter nodes in the same order; the first match wins, and
                // when none does the block reports the missing constructor.
                ConstructorInfo[] infoes = t.GetConstructors();
                foreach (ConstructorInfo info in infoes)
                {
                    ParameterInfo[] pis = info.GetParameters();
                    if (pis.Length == nlParamList.Count)
                    {
                        bool good = true;
                        for (int i = 0; i < pis.Length; i++)
                        {
                            string pt = nlParamList[i].Attributes["Type"].Value;
                            if (!pis[i].ParameterType.AssemblyQualifiedName.Equals(pt))
                            {
                                good = false;
                                break;
                            }
                        }

                        if (good)
                        {
                            constructorInfo = info;
                            break;
                        }
                    }
                }

                if (constructorInfo != null)
                {
                    ParameterInfo[] pis = constructorInfo.GetParameters();
                    parameterVariable = new IVariable[pis.Length];

                    for (int i = 0; i < pis.Length; i++)
                    {
                        IVariable pt;

                        // Arguments declared as IVariable get a plain ConnectionVariable. Every
                        // other type gets a ManualConnectionVariable, whose ValueChaged event
                        // drives the trigger counting.
                        if (pis[i].ParameterType == typeof(IVariable))
                        {
                            pt = new ConnectionVariable(pis[i].ParameterType);
                        }
                        else
                        {
                            pt = new ManualConnectionVariable(pis[i].ParameterType);
                        }

                        pt.Name = pis[i].Name;
                        // Parameter nodes are read by the same index as the constructor
                        // parameters; the matching above guarantees the same count and order.
                        pt.Id = new Guid(nlParamList[i].Attributes["Id"].Value);
                                                
                        parameterVariable[i] = pt;
                        
                        string value = nlParamList[i].Attributes["DefaultValue"].Value;
                        // An empty DefaultValue leaves the variable unset. Otherwise the text is
                        // converted to the argument type, so "42" for an int parameter becomes the
                        // int 42, and text that does not parse makes Convert.ChangeType throw out
                        // of InitElement.
                        if (value != "")
                        {
                            parameterVariable[i].Value = Convert.ChangeType(value, pis[i].ParameterType);
                        }

                        // Only the exact text "True" marks a trigger, and each such parameter
                        // raises numberTrigger by one.
                        if (nlParamList[i].Attributes["Trigger"].Value == "True")
                        {
                            numberTrigger++;
                            pt.Trigger = true;
                        }

                        if (!pis[i].ParameterType.Equals(typeof(IVariable)))
                        {
                            ((ManualConnectionVariable)pt).ValueChaged += new VariableUpdateHandler(Constructor_OnParameterUpdate);
                        }

                    }
                }
            }
            else
            {
                // With no Parameter nodes, only a public parameterless constructor is accepted,
                // and parameterVariable stays null.
                constructorInfo = t.GetConstructor(Type.EmptyTypes);
            }
            if (constructorInfo == null)
                throw new MissingMethodException(t.FullName, ".ctor");
        }
        
        private void triger_OnVariableUpdate(object sender, IVariableEventArgs e)
        {
            ExecuteConstructor();
        }


        /// <summary>
        /// Counts each trigger parameter once per cycle using its ValueUpdated flag, and builds the
        /// object when all have reported. With two trigger parameters A and B: A changes and the
        /// count is 1; A changes again, its flag is already set, so the count stays 1; B changes,
        /// the count reaches 2 and equals numberTrigger, so it resets to 0 and the object is built.
        /// When numberTrigger is 0 the count never rises, so parameter changes alone never build
        /// anything.
        /// </summary>
        private void Constructor_OnParameterUpdate(object sender, IVariableEventArgs e)
        {
            IVariable en = (IVariable)sender;

            //Sprawdzamy czy nie wyzwalacz
            if (en.Trigger)
            {
                if (!en.ValueUpdated)
                {
                    en.ValueUpdated = true;
                    TriggerCount++;
                }
            }

            if (TriggerCount > 0 && TriggerCount == numberTrigger)
            {
                TriggerCount = 0;
                ExecuteConstructor();
            }

        }
        
        /// <summary>
        /// Collects the current Value of every parameter variable in constructor order and passes
        /// them to Execute. Nothing is converted here, so each value must already fit its argument
        /// type.
        /// </summary>
        private void ExecuteConstructor()
        {
            //Jeżeli nie ma parametrów wejściowych to uruchamiamy z pustymi
            if (parameterVariable == null)
            {
                Execute(null);
                return;
            }

            object[] parameters = new object[parameterVariable.Length];

            for (int i = 0; i < parameterVariable.Length; i++)
            {
                parameters[i] = parameterVariable[i].Value;
            }

            Execute(parameters);
        }

        /// <summary>
        /// Searches Result, then Trigger, then the parameters, and returns null when no Id matches.
        /// </summary>
        public IVariable GetField(Guid id)
        {
            if (result.Id == id)
                return result;

            if (triger.Id == id)
                return triger;

            if (parameterVariable != null)
            {
                foreach (IVariable var in parameterVariable)
                {
                    if (var.Id == id)
                        return var;
                }
            }

            return null;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Detaches the handlers attached in InitElement, so changes to the variables no longer
        /// start a build, then clears data on every variable.
        /// </summary>
        public void Dispose()
        {
            triger.VariableUpdate -= new VariableUpdateHandler(triger_OnVariableUpdate);
            result.ClearData();
            triger.ClearData();

            if (parameterVariable != null)
            {
                foreach (IVariable var in parameterVariable)
                {
                    if (var is ManualConnectionVariable)
                        ((ManualConnectionVariable)var).ValueChaged -= new VariableUpdateHandler(Constructor_OnParameterUpdate);
                    var.ClearData();
                }
            }
        }

        #endregion

        #region IProjector Members

        /// <summary>
        /// A null parameters array means the constructor is called with no arguments. After a call
        /// with arguments, every parameter's ValueUpdated flag is cleared so the next trigger cycle
        /// starts from zero. Exceptions from the constructor are not caught here.
        /// </summary>
        public object Execute(object[] parameters)
        {
            object obj=null;

            if (parameters == null)
            {
                obj = constructorInfo.Invoke(new object[0]);
            }
            else
            {
                obj = constructorInfo.Invoke(parameters);

                foreach (IVariable parameter in parameterVariable)
                {
                    parameter.ValueUpdated = false;
                }
            }

            result.Value = obj;

            return result.Value;
        }

        /// <summary>
        /// Lists Result, Trigger and every parameter variable with their Ids, in that order.
        /// </summary>
        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            List<KeyValuePair<Guid, IVariable>> keyValuePairs = new List<KeyValuePair<Guid, IVariable>>();

            if (result != null)
                keyValuePairs.Add(new KeyValuePair<Guid, IVariable>(result.Id, result));

            keyValuePairs.Add(new KeyValuePair<Guid, IVariable>(triger.Id, triger));

            if (parameterVariable != null)
            {
                foreach (IVariable var in parameterVariable)
                {
                    keyValuePairs.Add(new KeyValuePair<Guid, IVariable>(var.Id, var));
                }
            }

            return keyValuePairs;
        }

        #endregion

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
    }
}
