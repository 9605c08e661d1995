/*
 * Holds a fixed Guid, read from the ModuleId attribute of ControlInit, in the moduleId variable
 * and announces it again each time the Triger variable is updated. moduleId takes the schema Id
 * and triger takes TrigerId. Both are exposed through GetField and GetAllConnector.
 */
using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;
using System;
using System.Collections.Generic;
using System.Xml;

namespace norvavia.System.Controls.Controls
{
    public class ModuleId:IObjectElement,IDisposable
    {
        private IVariable moduleId;
          private IVariable triger;
        public void InitElement(XmlNode schema, IGeneralObject parentObject)
        {
            
            XmlNode moduleControlNode = schema.SelectSingleNode("ControlInit");

            triger = new ConnectionVariable(typeof(object));
            triger.Name = "Triger";
            triger.Id = new Guid(moduleControlNode.Attributes["TrigerId"].Value);
            triger.VariableUpdate += Triger_OnVariableUpdate;

            moduleId = new ConnectionVariable( typeof(object));
            // The value is set once here and never changes. Later triggers only repeat it.
            moduleId.Value = new Guid(moduleControlNode.Attributes["ModuleId"].Value);
            moduleId.Name = "ModuleId";
            moduleId.Id = new Guid(schema.Attributes["Id"].Value);
            
        }

        private void Triger_OnVariableUpdate(object sender, IVariableEventArgs e)
        {
            // The trigger's own value is ignored. Each update just raises moduleId again with the
            // same Guid.
            moduleId.SendUpdate();
        }

        public IVariable GetField(Guid id)
        {
            if (moduleId.Id == id) return moduleId;
            if (triger.Id == id) return triger;
            return null;
        }

        public void Dispose()
        {
            triger.VariableUpdate -= Triger_OnVariableUpdate;
            moduleId.ClearData();
            triger.ClearData();
        }

        

        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            return new List<KeyValuePair<Guid, IVariable>>() { new KeyValuePair<Guid, IVariable>(moduleId.Id, moduleId), new KeyValuePair<Guid, IVariable>(triger.Id, triger) };


        }

        public Guid Id
        {
            get
            {
                // The control's Id is the schema Id held by moduleId. There is no separate field
                // for it.
                return moduleId.Id;
            }
        }
    }
}
