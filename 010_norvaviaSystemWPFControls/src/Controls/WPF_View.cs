/*
 * Loads a XAML view for one schema element at run time and exposes it through three connection
 * variables. InitElement must run first: it reads Id and Name from the schema node, reads
 * DataContextId, TrigerId and ViewPath from its ControlInit child, builds the variables, then
 * parses the XAML text with XamlReader. An update on DataContext then rebinds the view, and any
 * update on Triger publishes the view object through TrigerData. Dispose unhooks the handlers and
 * clears all three variables.
 */
using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;

namespace norvavia.System.WPF.Controls.Controls
{
    public class WPF_View : IProperty, IObjectElement, IDisposable
    {
        /// <summary>
        /// Kept so Colon can build a fresh copy from the same schema and parent.
        /// </summary>
        private XmlNode schema;
        private IGeneralObject parentObj;

        #region IVariable
        private IVariable triger, trigerData;
        #endregion

        #region IProperty
        private IVariable dataContext;
        private FrameworkElement view;
        #endregion

        #region IProperty Use
        public event PropertyUpdateHandler PropertyChanged;
        private Guid id;
        public Guid Id
        {
            get
            {
                return id;
            }
        }
        PropertyAccess access;
        public PropertyAccess Access
        {
            get
            {
                return access;
            }
        }
        public void AccessInit(PropertyAccess value)
        {
            // Only assigns while access still holds its default, so the first non-default value
            // sticks and later calls are ignored.
            if (access == default(PropertyAccess)) access = value;
        }
        /// <summary>
        /// Null until InitElement parses the XAML, and null if parsing failed; the setter discards
        /// writes.
        /// </summary>
        public object Value
        {
            get
            {
                return view;
            }
            set
            { }
        }

        public void SetValue(object value, object valueOrigin = null)
        {
        }

        public Type ValueType
        {
            get
            {
                return typeof(FrameworkElement);
            }
        }

        public void InitValue(object value)
        {
        }
        #endregion

        #region IObjectElement

        public void InitElement(XmlNode schema, IGeneralObject obj)
        {
            XmlNode controlNode = schema.SelectSingleNode("ControlInit");
            this.schema = schema;
            this.parentObj = obj;

            // The same Id is given to trigerData below, so GetField matches the element's own Id
            // to that variable.
            id = new Guid(schema.Attributes["Id"].Value);

            name = schema.Attributes["Name"].Value;

            dataContext = new ConnectionVariable(typeof(object));
            dataContext.Name = "DataContext";
            dataContext.VariableUpdate += new VariableUpdateHandler(dataContext_OnVariableUpdate);
            dataContext.Id = new Guid(controlNode.Attributes["DataContextId"].Value);

            triger = new ConnectionVariable(typeof(object));
            triger.Name = "Triger";
            triger.VariableUpdate += new VariableUpdateHandler(Triger_Update);
            triger.Id = new Guid(controlNode.Attributes["TrigerId"].Value);

            trigerData = new ConnectionVariable(typeof(object));
            trigerData.Name = "TrigerData";
            trigerData.Id = new Guid(schema.Attributes["Id"].Value);

            // The text becomes UTF-8 bytes because XamlReader.Load reads a stream; any exception
            // inside the try, including one from a root that is not a FrameworkElement, is only
            // logged and leaves view null.
            string content = LocalFile_Service.ZipReadSchemaTextFile(controlNode, controlNode.Attributes["ViewPath"].Value);
            using (MemoryStream memStm = new MemoryStream(Encoding.UTF8.GetBytes(content)))
            {
                try
                {
                    view = XamlReader.Load(memStm) as FrameworkElement;
                    // The parent object is the binding source until the DataContext variable is
                    // updated.
                    view.DataContext = obj;
                }
                catch (Exception ex)
                {
                    Log.Error("Error Loading XAML " + controlNode.Attributes["ViewPath"].Value + ":" + ex.Message);
                }
            }
        }

        /// <summary>
        /// The update value is ignored; each trigger pushes the current view, or null if loading
        /// failed, into TrigerData.
        /// </summary>
        private void Triger_Update(object sender, IVariableEventArgs e)
        {
            trigerData.Value = view;
        }

        /// <summary>
        /// Rebinds the view to the update's value, and does nothing when no view was loaded.
        /// </summary>
        private void dataContext_OnVariableUpdate(object sender, IVariableEventArgs e)
        {
            if (view != null)
                view.DataContext = e.Value;
        }

        /// <summary>
        /// Runs InitElement on a new instance with the stored schema and parent and returns only
        /// its view, so this instance must already be initialised.
        /// </summary>
        public object Colon()
        {
            WPF_View pr = new WPF_View();
            pr.InitElement(schema, parentObj);

            return pr.Value;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyUpdateHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new IVariableEventArgs { Value = this.Value });
        }

        string IProperty.Name
        {
            get
            {
                return name;
            }
        }
        string name;

        /// <summary>
        /// Checks triger, trigerData, then dataContext, so a shared Id resolves to the first match;
        /// returns null when none match.
        /// </summary>
        IVariable IObjectElement.GetField(Guid id)
        {
            if (triger.Id == id) return triger;
            if (trigerData.Id == id) return trigerData;
            if (dataContext != null && dataContext.Id == id) return dataContext;
            return null;
        }

        /// <summary>
        /// Requires InitElement to have run, since it creates every variable touched here;
        /// unhooking the handlers first keeps late updates away from the view.
        /// </summary>
        public void Dispose()
        {
            triger.VariableUpdate -= Triger_Update;
            dataContext.VariableUpdate -= dataContext_OnVariableUpdate;

            triger.ClearData();
            trigerData.ClearData();
            dataContext.ClearData();

            if (view != null)
                view.DataContext = null;
            view = null;
            schema = null;
            parentObj = null;
        }

        /// <summary>
        /// Returns the three variables keyed by their Ids, in the order GetField checks them.
        /// </summary>
        public List<KeyValuePair<Guid, IVariable>> GetAllConnector()
        {
            List<KeyValuePair<Guid, IVariable>> connectorList = new List<KeyValuePair<Guid, IVariable>>();
            connectorList.Add(new KeyValuePair<Guid, IVariable>(triger.Id, triger));
            connectorList.Add(new KeyValuePair<Guid, IVariable>(trigerData.Id, trigerData));

            if (dataContext != null)
            {
                connectorList.Add(new KeyValuePair<Guid, IVariable>(dataContext.Id, dataContext));
            }
            return connectorList;

        }

        #endregion
    }
}
