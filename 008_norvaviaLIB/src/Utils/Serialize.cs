/*
 * Writes an object's attributes to a Display element and reads them back. GetXmlNode adds one
 * child per attribute, named after it, holding the assembly-qualified type and the ToString value.
 * LoadXml turns each child back into a member of that type.
 */
using System.Collections.Generic;
using norvavia.LIB.Interface;
using norvavia.LIB.Class;

namespace norvavia.LIB.Utils {
	public static class Serialize {

		public static System.Xml.XmlNode GetXmlNode(IGeneralObject obj, System.Xml.XmlDocument doc) {
			System.Xml.XmlElement ret = doc.CreateElement("Display");
			IEnumerable<string> properties = obj.GetAttributeNames();
			foreach (var item in properties) {
				IProperty prop = obj.TryGetAttributeElement(item);
				// Attributes with null values are skipped, so they are absent after reloading.
				if (prop.Value != null) {
					if (prop.ValueType.IsPrimitive || prop.ValueType == typeof(string)) {
						System.Xml.XmlElement el = doc.CreateElement(item);

						el.SetAttribute("DataType", prop.ValueType.AssemblyQualifiedName);
						el.SetAttribute("Value", prop.Value.ToString());
						ret.AppendChild(el);
					} else {
						// Values that are neither primitive nor string are logged and left out of
						// the output.
						Log.Error("Need write dump for type:" + prop.ValueType.AssemblyQualifiedName);
					}
				}
			}

			return ret;
		}

		public static void LoadXml(IGeneralObject obj, System.Xml.XmlNode node, IGeneralObject editor) {
			foreach (System.Xml.XmlNode element in node.ChildNodes) {
				// Each child needs Value and DataType attributes; for example, DataType
				// System.Int32 with Value "42" becomes the int 42.
				obj.InitMember(element.Name, System.Convert.ChangeType(element.Attributes["Value"].Value, System.Type.GetType(element.Attributes["DataType"].Value)));
			}
		}
	}
}
