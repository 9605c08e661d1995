/*
 * Converts an object's design-view members to and from a DesignView XML element. GetDisplayNode
 * reads Designer, Width, X, Y, Type, Category, PropertyText, Icon and Comments through
 * TryGetMember and writes them as attributes plus a Comments child. LoadDisplayNode reads the same
 * layout back and stores each value with InitMember, parsing Designer as a Guid and Width, X and Y
 * as doubles.
 */
using System;

namespace norvavia.LIB.Utils {
	public static class DesignControl {
		public static System.Xml.XmlElement GetDisplayNode(IGeneralObject displayInfo, System.Xml.XmlNode node) {
			// The element belongs to node's document but is not appended to it; the caller must
			// insert the returned element.
			var ele = node.OwnerDocument.CreateElement("DesignView");

			// The first six members are converted with ToString, so each must be non-null;
			// PropertyText and Icon go through "as string" and accept null.
			ele.SetAttribute("Designer", displayInfo.TryGetMember("Designer").ToString());
			ele.SetAttribute("Width", displayInfo.TryGetMember("Width").ToString());
			ele.SetAttribute("X", displayInfo.TryGetMember("X").ToString());
			ele.SetAttribute("Y", displayInfo.TryGetMember("Y").ToString());
			ele.SetAttribute("Type", displayInfo.TryGetMember("Type").ToString());
			ele.SetAttribute("Category", displayInfo.TryGetMember("Category").ToString());
			ele.SetAttribute("PropertyText", displayInfo.TryGetMember("PropertyText") as string);
			ele.SetAttribute("Icon", displayInfo.TryGetMember("Icon") as string);
			var comment = node.OwnerDocument.CreateElement("Comments");
			comment.InnerText = displayInfo.TryGetMember("Comments") as string;
			ele.AppendChild(comment);
			return ele;
		}

		public static System.Xml.XmlNode LoadDisplayNode(IGeneralObject displayInfo, System.Xml.XmlNode node) {
			var ele = node.SelectSingleNode("DesignView");
			displayInfo.InitMember("Designer", new Guid(ele.Attributes["Designer"].Value));
			displayInfo.InitMember("Width", Convert.ToDouble(ele.Attributes["Width"].Value));
			displayInfo.InitMember("X", Convert.ToDouble(ele.Attributes["X"].Value));
			displayInfo.InitMember("Y", Convert.ToDouble(ele.Attributes["Y"].Value));
			displayInfo.InitMember("Type", ele.Attributes["Type"].Value);
			displayInfo.InitMember("Category", ele.Attributes["Category"].Value);
			displayInfo.InitMember("PropertyText", ele.Attributes["PropertyText"].Value);
			displayInfo.InitMember("Icon", ele.Attributes["Icon"].Value);
			// The Comments child is optional; when it is absent, the member is set to an empty
			// string.
			var comment = ele.SelectSingleNode("Comments");
			if (comment != null)
				displayInfo.InitMember("Comments", comment.InnerText);
			else
				displayInfo.InitMember("Comments", "");

			// Returns the DesignView child, not the node that was passed in.
			return ele;
		}
	}
}
