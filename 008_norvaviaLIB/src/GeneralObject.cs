using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Xml;
using norvavia.LIB.Class;
using norvavia.LIB.Interface;

namespace norvavia.LIB {
	/// <summary>
	/// Dynamic object built from one section of a schema. Each ObjectElement of the section is
	/// created from its ControlType and initialised from its node; IProperty elements become
	/// members under their Name, and each Connection passes the values of one connector on to
	/// another. Members that are not in the schema are ObjectProperty values made on first set.
	/// Methods are the public static methods of the class the section's Type names, called with
	/// this object first.
	/// </summary>
	public class GeneralObject : DynamicObject, IGeneralObject {
		private Guid instanceId = Guid.NewGuid();
		private List<IObjectElement> elements = new List<IObjectElement>();
		private Dictionary<string, IProperty> members = new Dictionary<string, IProperty>();
		private List<KeyValuePair<IVariable, VariableUpdateHandler>> connections = new List<KeyValuePair<IVariable, VariableUpdateHandler>>();
		private Type methodClass;
		private string sourcePath;

		public event PropertyChangedEventHandler PropertyChanged;
		public event DisposeHandler OnDispose;

		public GeneralObject() {
		}

		public GeneralObject(XmlNode schema) : this(schema, "") {
		}

		/// <summary>
		/// schema is a schema document or its Schema node; section "" builds from the Schema node,
		/// any other name from its child of that name. A null schema gives an empty object.
		/// </summary>
		public GeneralObject(XmlNode schema, string section) {
			if (schema == null)
				return;
			XmlNode schemaNode = schema is XmlDocument ? (schema.SelectSingleNode("Schema") ?? ((XmlDocument)schema).DocumentElement) : schema;
			XmlNode sectionNode = section == "" ? schemaNode : schemaNode.SelectSingleNode(section);
			if (sectionNode == null)
				return;
			sourcePath = LocalFile_Service.GetPackagePath(schemaNode);
			if (sectionNode.Attributes["Type"] != null)
				methodClass = Type.GetType(sectionNode.Attributes["Type"].Value);

			foreach (XmlNode node in sectionNode.SelectNodes("ObjectElements/ObjectElement"))
				CreateElement(node);
			foreach (XmlNode node in sectionNode.SelectNodes("Connections/Connection"))
				Connect(new Guid(node.Attributes["From"].Value), new Guid(node.Attributes["To"].Value));
		}

		private void CreateElement(XmlNode node) {
			try {
				Type type = Type.GetType(node.Attributes["ControlType"].Value, true);
				IObjectElement element = (IObjectElement)Activator.CreateInstance(type);
				element.InitElement(node, this);
				elements.Add(element);
				IProperty property = element as IProperty;
				if (property != null) {
					PropertyAccess access;
					if (node.Attributes["Access"] != null && Enum.TryParse(node.Attributes["Access"].Value, out access))
						property.AccessInit(access);
					members[node.Attributes["Name"].Value] = property;
				}
			} catch (Exception ex) {
				Exception cause = ex is TargetInvocationException ? ex.InnerException : ex;
				Log.Error("Can't create element " + (node.Attributes["Name"] == null ? "" : node.Attributes["Name"].Value) + " Id:" + (node.Attributes["Id"] == null ? "" : node.Attributes["Id"].Value) + " Error:" + cause.Message);
			}
		}

		private void Connect(Guid fromId, Guid toId) {
			IVariable from = FindConnector(fromId);
			IVariable to = FindConnector(toId);
			if (from == null || to == null) {
				Log.Error("Can't connect " + fromId + " to " + toId + ": connector not found");
				return;
			}
			VariableUpdateHandler handler = (sender, e) => to.SetValue(e.Value, e.ValueOrigin);
			from.VariableUpdate += handler;
			connections.Add(new KeyValuePair<IVariable, VariableUpdateHandler>(from, handler));
		}

		private IVariable FindConnector(Guid id) {
			foreach (IObjectElement element in elements) {
				IVariable connector = element.GetField(id);
				if (connector != null)
					return connector;
			}
			return null;
		}

		public Guid InstanceId {
			get { return instanceId; }
		}

		/// <summary>
		/// Sets a member without notifying anyone.
		/// </summary>
		public void InitMember(string name, object value) {
			Member(name).InitValue(value);
		}

		public void TrySetMember(string name, object value, object valueOrigin = null) {
			Member(name).SetValue(value, valueOrigin);
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// The member of that name; a new ObjectProperty the first time.
		/// </summary>
		private IProperty Member(string name) {
			IProperty property;
			if (!members.TryGetValue(name, out property))
				members[name] = property = new ObjectProperty();
			return property;
		}

		/// <summary>
		/// The member's value, or null for a member that was never set.
		/// </summary>
		public object TryGetMember(string name) {
			IProperty property;
			return members.TryGetValue(name, out property) ? property.Value : null;
		}

		public override bool TryGetMember(GetMemberBinder binder, out object result) {
			result = TryGetMember(binder.Name);
			return true;
		}

		public override bool TrySetMember(SetMemberBinder binder, object value) {
			TrySetMember(binder.Name, value);
			return true;
		}

		public IObjectElement TryGetElement(Guid id) {
			return elements.FirstOrDefault(x => x.Id == id);
		}

		public IEnumerable<string> GetAttributeNames() {
			return members.Keys.ToList();
		}

		public IProperty TryGetAttributeElement(string name) {
			IProperty property;
			return members.TryGetValue(name, out property) ? property : null;
		}

		/// <summary>
		/// Calls the method class's static method with this object first and parameters after it;
		/// missing trailing arguments are null. A void method answers with the value left in its last
		/// out argument.
		/// </summary>
		public object ExecuteMethod(string methodName, params object[] parameters) {
			MethodInfo method = FindMethod(methodName);
			if (method == null) {
				Log.Error("Method " + methodName + " not found");
				return null;
			}
			ParameterInfo[] methodParameters = method.GetParameters();
			object[] arguments = new object[methodParameters.Length];
			arguments[0] = this;
			Array.Copy(parameters, 0, arguments, 1, Math.Min(parameters.Length, arguments.Length - 1));
			object result = method.Invoke(null, arguments);
			if (method.ReturnType != typeof(void))
				return result;
			ParameterInfo lastOut = methodParameters.LastOrDefault(x => x.IsOut);
			return lastOut == null ? null : arguments[lastOut.Position];
		}

		public bool ContainMethod(string methodName) {
			return FindMethod(methodName) != null;
		}

		private MethodInfo FindMethod(string methodName) {
			return methodClass == null ? null : methodClass.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(x => x.Name == methodName);
		}

		public SchemaSourceType SourceType {
			get { return SchemaSourceType.norvavia; }
		}

		public string SourcePath {
			get { return sourcePath; }
		}

		public string LocalPath {
			get { return sourcePath; }
		}

		public void Dispose() {
			foreach (var connection in connections)
				connection.Key.VariableUpdate -= connection.Value;
			connections.Clear();
			foreach (IObjectElement element in elements)
				element.Dispose();
			DisposeHandler handler = OnDispose;
			if (handler != null)
				handler(this);
		}
	}
}
