using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;
using System;
using System.Collections.Generic;
using System.Xml;

namespace norvavia.System.Controls.Controls
{
    /// <summary>
    /// Bu Controldur.  Functiona chagirir. 
    /// ModuleObject Proxy Design Patterndir core modulun adir
    /// 
    /// Wrapper calls a function with parameters when one of the triggers is fired or activated 
    /// <trigger name="ExecuteTrigger"></trigger>, <trigger name="InputParameter"></trigger>
    /// 
    /// The triggers InputParameter are activated by the Index attribute
    ///  Which trigger is set off first, is set to zero. For example,
    ///  if you have three input parameters with indexes equal to 0, 0, 2, 
    ///  the wrapper waits for all parameters and then executes the function only once.  
    ///  
    /// The <trigger name="OutputParameter"></trigger> and  the function's return value is indicated in variables. The variable Index has same meaning as the Trigger Index but is passed to the next functions. 
    /// 
    /// 
    /// Esas obyektin functionlarini execute edir.
    /// syntax modulename.function(param1,paran2,....)
    /// 
    /// ExecuteTriger Eslinde Execute edilmesi ucun triger <trigger name="ExecuteTrigger"></trigger>
    /// InputParameter Function parametirleri ve triggerleridi . Bunlarda trigerlenir. <trigger name="InputParameter"></trigger>
    /// Neceki InputParametr Function yazilarki, bunun Index'i yoxlanilir.
    /// Eger eyni triggerda <InputParameter Name="trigger"  Index="0" Trigger="True" /> , <InputParameter Name="trigger"  Index="0" Trigger="True" />
    /// Functionu cagiran trigger sayi 2oluduqda cagiracaq. Butun Index'na gore. 
    /// 
    /// Eger butun Input Parameterleri variable kimi varables olarada datayi goturer. Eger hemin Index trigerlenilmirse onda cachi trigeri dayer silinir.
    /// neticede function cagirlmir.
    /// 
    /// OutputParameterlerin Index'leri  ExecuteTriggeri ikinci datasi kimi . Esas obyekte yollanir. 
    /// Esas obyektimiz function data return ede bilersede return ede bilmersede . datalari obyektimiz return edecek.
    /// obyektimizi geri gelmis datalari OutputParameteri Index'leri gore sora siralayib ExecuteTriggerin triggEr etmek lazimdi.
    /// </summary>
    public class ModuleMethodControl : IObjectElement, IDisposable
    {
        /// <summary>
        /// This connector shares the element's schema Id, so GetField returns it for that id.
        /// </summary>
        private IVariable executeTrigger;
        private IVariable[] inputparameters;
        private IVariable[] outputparameters;
        private IProperty moduleObj = null;
        private Guid methodId;
        /// <summary>
        /// Counts updates of Trigger="True" inputs since the last call. numberTrigger is how many
        /// inputs carry that flag.
        /// </summary>
        private int TriggerCount = 0;
        private int numberTrigger = 0;
        private List<TriggerIndex> triggerOrder;
        private Guid id;

        public void InitElement(XmlNode schema, IGeneralObject parentObject)
        {
            XmlNode moduleControlNode = schema.SelectSingleNode("ControlInit");
            id = new Guid(schema.Attributes["Id"].Value);

            executeTrigger = new ConnectionVariable(typeof(object));
            executeTrigger.Name = "ExecuteTrigger";
            executeTrigger.Id = new Guid(schema.Attributes["Id"].Value);
            executeTrigger.VariableUpdate += ExecuteTriger_Update;



            XmlNodeList paramNodeList = moduleControlNode.SelectNodes("InputParameter");
            if (paramNodeList != null && paramNodeList.Count > 0)
            {
                inputparameters = new IVariable[paramNodeList.Count];
                for (int q = 0; q < paramNodeList.Count; q++)
                {
                    // Type.GetType returns null for a type name it cannot resolve.
                    inputparameters[q] = new ConnectionVariable(Type.GetType(paramNodeList[q].Attributes["Type"].Value));
                    inputparameters[q].Name = paramNodeList[q].Attributes["Name"].Value;
                    inputparameters[q].Id = new Guid(paramNodeList[q].Attributes["Id"].Value);
                    inputparameters[q].VariableUpdate += InputParametrValueUpadte;
                    // The Trigger attribute must be present. Only the exact text "True" marks an
                    // input as a trigger.
                    if (paramNodeList[q].Attributes["Trigger"].Value == "True")
                    {
                        numberTrigger++;
                        inputparameters[q].Trigger = true;
                    }
                }
            }

            paramNodeList = moduleControlNode.SelectNodes("OutputParameter");
            if (paramNodeList != null && paramNodeList.Count > 0)
            {
                triggerOrder = new List<TriggerIndex>();
                outputparameters = new IVariable[paramNodeList.Count];
                for (int q = 0; q < paramNodeList.Count; q++)
                {
                    // Order keeps each output's position in the schema, and the list is then
                    // sorted by Index. For example, Indexes 2, 0, 1 give the Order sequence 1, 2,
                    // 0.
                    triggerOrder.Add(new TriggerIndex { TrigerIndex = Convert.ToInt32(paramNodeList[q].Attributes["Index"].Value), Order = q });
                    outputparameters[q] = new ConnectionVariable(Type.GetType(paramNodeList[q].Attributes["Type"].Value));
                    outputparameters[q].Name = paramNodeList[q].Attributes["Name"].Value;
                    outputparameters[q].Id = new Guid(paramNodeList[q].Attributes["Id"].Value);
                }
                triggerOrder.Sort((x, y) => x.TrigerIndex.CompareTo(y.TrigerIndex));
            }
            // The module proxy is found in the parent object by CopyObjectId. The method is looked
            // up on its current value at each call.
            moduleObj = parentObject.TryGetElement(new Guid(moduleControlNode.Attributes["CopyObjectId"].Value)) as IProperty;
            methodId = new Guid(moduleControlNode.Attributes["MethodId"].Value);
        }



        private void InputParametrValueUpadte(object sender, IVariableEventArgs e)
        {
            ConnectionVariable connectionVariable = sender as ConnectionVariable;

            // Only trigger inputs count, and non-trigger inputs just hold their value. The count
            // is of updates, not of distinct inputs. With two trigger inputs, two updates of the
            // same input also reach the total.
            if (connectionVariable.Trigger)
            {
                connectionVariable.ValueUpdated = true;
                TriggerCount++;
            }

            // With no trigger inputs, numberTrigger is 0 and input updates never call the method.
            // Only ExecuteTrigger does.
            if (TriggerCount > 0 && TriggerCount == numberTrigger)
            {
                TriggerCount = 0;
                ExecuteProjector();
            }
        }

        private void ExecuteTriger_Update(object sender, IVariableEventArgs e)
        {

            ExecuteProjector();

        }

        /// <summary>
        /// Does nothing when the proxy has no object or the object has no element with methodId.
        /// Parameters are passed in schema order of the InputParameter nodes.
        /// </summary>
        private void ExecuteProjector()
        {
            if (moduleObj.Value != null)
            {
                IObjectMethod objectMethod = (moduleObj.Value as IGeneralObject).TryGetElement(methodId) as IObjectMethod;

                if (objectMethod != null)
                {
                    object[] param = new object[inputparameters != null ? inputparameters.Length : 0];
                    for (int q = 0; q < param.Length; q++)
                        param[q] = inputparameters[q].Value;


                    IVariable returnResult = new ConnectionVariable(typeof(object));
                    objectMethod.ExecuteMethod(returnResult, param);

                    // Outputs are set only when the method leaves an object[] in returnResult. Any
                    // other result is ignored.
                    object[] returnValue = returnResult.Value as object[];
                    if (returnValue != null && outputparameters != null)
                    {
                        // Outputs are assigned in ascending Index order. Each output takes the
                        // returned element at its own schema position. For example, with 3 outputs
                        // and only 2 returned values, the outputs at schema positions 0 and 1 are
                        // written, and the third is left as it is.
                        for (int q = 0; q < triggerOrder.Count; q++)
                            if (triggerOrder[q].Order < returnValue.Length)
                                outputparameters[triggerOrder[q].Order].Value = returnValue[triggerOrder[q].Order];

                    }
                    // The temporary result variable is cleared after its values have been copied
                    // out.
                    returnResult.ClearData();
                }
            }

        }


        public Guid Id
        {
            get
            {
                return id;
            }
        }

        public void Dispose()
        {

            executeTrigger.VariableUpdate -= ExecuteTriger_Update;
            executeTrigger.ClearData();
            if (inputparameters != null)
            {

                foreach (IVariable q in inputparameters)
                {
                    q.VariableUpdate -= InputParametrValueUpadte;
                    q.ClearData();
                }
            }

            if (outputparameters != null)
            {
                foreach (IVariable q in outputparameters)
                {
                    q.ClearData();
                }
            }
        }

        public IVariable GetField(Guid id)
        {
            if (executeTrigger.Id == id) return executeTrigger;
            if (inputparameters != null)
            {
                foreach (IVariable q in inputparameters) if (q.Id == id) return q;
            }
            if (outputparameters != null)
            {
                foreach (IVariable q in outputparameters) if (q.Id == id) return q;
            }
            return null;
        }

        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            List<KeyValuePair<Guid, IVariable>> connectors = new List<KeyValuePair<Guid, IVariable>>();

            connectors.Add(new KeyValuePair<Guid, IVariable>(executeTrigger.Id, executeTrigger));
            if (inputparameters != null)
            {
                foreach (IVariable q in inputparameters)
                {
                    connectors.Add(new KeyValuePair<Guid, IVariable>(q.Id, q));

                }
            }

            if (outputparameters != null)
            {
                foreach (IVariable q in outputparameters)
                {
                    connectors.Add(new KeyValuePair<Guid, IVariable>(q.Id, q));

                }
            }
            return connectors;

        }
    }
}
