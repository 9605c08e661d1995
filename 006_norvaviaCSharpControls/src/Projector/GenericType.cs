/*
 * Small projector-side helpers: reading type strings from a dropped schema node, fetching optional
 * XML attributes, walking an enumerable into a variable, and mapping short CLR type names to Type
 * objects. The drop handler expects an object array whose second element is a DragEventArgs
 * carrying a DesignItem whose DataContext is the schema XmlNode. The helpers share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using norvavia.LIB;
using norvavia.LIB.Class;
using norvavia.LIB.UI;
using System.Collections;

namespace norvavia.CSharp.Controls.Projector
{
    /// <summary>
    /// Common Utils for generic type controls
    /// </summary>
    public static class GenericType
    {
        /// <summary>
        /// Set the type and typelongname according to the xml-node of the treeview dropped into the viewer 
        /// </summary>
        /// <param name="dragEvent">event with the drop tree node</param>
        /// <param name="typeName">output typeName</param>
        /// <param name="type">output type</param>
        /// <param name="typeShort">output: type without version information</param>
        public static void SetType(object dragEvent, out string typeName, out string type, out string typeShort)
        {
            // A DataContext that isn't an XmlNode is logged, and all three outputs come back null,
            // so callers must check for null. Otherwise typeShort keeps the type and assembly name
            // parts, as in "System.Int32, mscorlib".
            object[] param = dragEvent as object[];
            DragEventArgs e = param[1] as DragEventArgs;
            DesignItem s = e.Data.GetData(typeof(DesignItem)) as DesignItem;
            XmlNode node = (s as FrameworkElement).DataContext as XmlNode;
            if (node == null)
            {
                Log.Error("Invalid drag in item " + s.ToString());
                typeName = null;
                type = null;
                typeShort = null;
                return;
            }
            typeName = node.Attributes["Name"].Value;
            type = node.Attributes["Type"].Value;
            string[] params1 = node.Attributes["Type"].Value.Split(',');
            if (params1.Length > 1)
            {
                typeShort = params1[0] + "," + params1[1];
            }
            else
            {
                typeShort = params1[0];
            }
        }

    }

    public class Utils
    {
        /// <summary>
        /// Returns null when the attribute is absent instead of throwing.
        /// </summary>
        public static string GetAttribute(XmlNode node, string attribute)
        {
            if (node.Attributes[attribute] != null)
            {
                return node.Attributes[attribute].Value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Each entry is assigned to item.Value in turn. endOfloop.Value is then set to true, even
        /// when collection is null or not enumerable.
        /// </summary>
        public static void ForEach(object collection, IVariable item, IVariable endOfloop)
        {
            IEnumerable iEnumerable = collection as IEnumerable;
            if (iEnumerable != null)
            {
                foreach (var entry in iEnumerable)
                {
                    item.Value = entry;
                }
            }
            endOfloop.Value = true;
        }

        /// <summary>
        /// Matches short CLR names case-sensitively. Any other name, including null or "int", maps
        /// to System.Object, just as "Object" does.
        /// </summary>
        public static Type GetPrimitiveType(string typeName)
        {
            switch (typeName)
            {
                case "Object": return typeof(object);
                case "Boolean": return typeof(System.Boolean);
                case "Byte": return typeof(System.Byte);
                case "Char": return typeof(System.Char);
                case "Double": return typeof(System.Double);
                case "Int16": return typeof(System.Int16);
                case "Int32": return typeof(System.Int32);
                case "Int64": return typeof(System.Int64);
                case "IntPtr": return typeof(System.IntPtr);
                case "SByte": return typeof(System.SByte);
                case "Single": return typeof(System.Single);
                case "String": return typeof(System.String);
                case "UInt16": return typeof(System.UInt16);
                case "UInt32": return typeof(System.UInt32);
                case "UInt64": return typeof(System.UInt64);
                case "UIntPtr": return typeof(System.UIntPtr);
                default: return typeof(System.Object);
            }
        }
    }
}
