using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace norvavia.System.Controls.Controls
{
    /// <summary>
    /// A public method of a module: the Property="Method" element of the module's schema. Its
    /// InputParameter and OutputParameter nodes become connectors under their Ids, so the module's
    /// connections lead from the inputs through its elements to the outputs. ModuleMethodControl
    /// calls it through IObjectMethod.
    /// </summary>
    public class ObjectMethod : IObjectElement, IObjectMethod, IDisposable
    {
        private IVariable[] inputParameters;
        private IVariable[] outputParameters;
        private Guid id;

        public void InitElement(XmlNode schema, IGeneralObject parentObject)
        {
            id = new Guid(schema.Attributes["Id"].Value);
            inputParameters = CreateParameters(schema.SelectNodes("ControlInit/InputParameter"));
            outputParameters = CreateParameters(schema.SelectNodes("ControlInit/OutputParameter"));
        }

        private static IVariable[] CreateParameters(XmlNodeList nodes)
        {
            IVariable[] parameters = new IVariable[nodes.Count];
            for (int q = 0; q < nodes.Count; q++)
            {
                parameters[q] = new ConnectionVariable(Type.GetType(nodes[q].Attributes["Type"].Value));
                parameters[q].Name = nodes[q].Attributes["Name"].Value;
                parameters[q].Id = new Guid(nodes[q].Attributes["Id"].Value);
            }
            return parameters;
        }

        /// <summary>
        /// Sets the inputs in schema order, which runs the elements connected to them, and replies
        /// with the outputs' values in schema order; an output nothing reached is null.
        /// </summary>
        public void ExecuteMethod(IVariable reply, object[] parametrs)
        {
            foreach (IVariable q in outputParameters)
                q.ClearData();
            for (int q = 0; q < inputParameters.Length && q < parametrs.Length; q++)
                inputParameters[q].SetValue(parametrs[q], this);
            reply.Value = outputParameters.Select(q => q.Value).ToArray();
        }

        public Guid Id
        {
            get { return id; }
        }

        public IVariable GetField(Guid id)
        {
            return inputParameters.Concat(outputParameters).FirstOrDefault(q => q.Id == id);
        }

        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            return inputParameters.Concat(outputParameters).Select(q => new KeyValuePair<Guid, IVariable>(q.Id, q)).ToList();
        }

        public void Dispose()
        {
            foreach (IVariable q in inputParameters.Concat(outputParameters))
                q.ClearData();
        }
    }
}
