/*
 * Builds, saves and restores a designer item that shows another item's view inside the editor.
 * Init takes the source from the drop data's Object member, and LoadXml finds it again among the
 * editor's ItemCollection by the saved CopyObjectId. Both get a fresh view from the source's View
 * attribute element through Colon and bind it to the source. GetXmlNode saves only the Id,
 * ControlType, Name and CopyObjectId, so the view is rebuilt on load rather than stored.
 */
using System;
using System.Xml;
using System.Collections.ObjectModel;
using System.Windows;
using norvavia.LIB;
using norvavia.LIB.Interface;
using norvavia.LIB.Class;
using Microsoft.Win32;

namespace norvavia.System.Controls.Design
{
	public static class PropertyCopy
	{
		public static void Init(IGeneralObject obj, XmlNode controlNode, Object dropData, IGeneralObject editor)
		{
			Collection<FrameworkElement> itemCollection = editor.TryGetMember("ItemCollection") as Collection<FrameworkElement>;
			IGeneralObject addObj = dropData as IGeneralObject;
			IGeneralObject copyObj = addObj.TryGetMember("Object") as IGeneralObject;
			Guid projectId = (Guid)editor.TryGetMember("ProjectId");

			// Name and ControlType are fixed to Copy for every new item.
			obj.TrySetMember("Id", Guid.NewGuid());
			obj.TrySetMember("Name", "Copy");
			obj.TrySetMember("ControlType", "Copy");
			obj.TrySetMember("CopyObjectId", copyObj.TryGetMember("Id"));
			obj.TrySetMember("CopyObject", copyObj);

			IProperty copyObjectElement = copyObj.TryGetAttributeElement("View");
			// The view comes from Colon on the source's View element and gets the source as
			// DataContext, so it shows the source's data.
			FrameworkElement view = copyObjectElement.Colon() as FrameworkElement;
			view.DataContext = copyObj;
			obj.TrySetMember("CopyObjectView", view);
        }

		public static void GetXmlNode(IGeneralObject obj, XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
		{
			XmlElement objElement = doc.CreateElement("Copy");
			objElement.SetAttribute("Id", obj.TryGetMember("Id").ToString());
			objElement.SetAttribute("ControlType", obj.TryGetMember("ControlType").ToString());
			objElement.SetAttribute("Name", obj.TryGetMember("Name").ToString());
			objElement.SetAttribute("CopyObjectId", obj.TryGetMember("CopyObjectId").ToString());
			elementNode = objElement;
		}

		public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
		{
			Guid projectId = (Guid)editor.TryGetMember("ProjectId");

			obj.TrySetMember("Id", new Guid(node.Attributes["Id"].Value));
			obj.TrySetMember("Name", node.Attributes["Name"].Value);
			obj.TrySetMember("ControlType", node.Attributes["ControlType"].Value);

			Guid copyObjectId = new Guid(node.Attributes["CopyObjectId"].Value);
			obj.TrySetMember("CopyObjectId", copyObjectId);

			IGeneralObject copyObj = null;
			Collection<FrameworkElement> itemCollection = editor.TryGetMember("ItemCollection") as Collection<FrameworkElement>;
			// Items whose DataContext is not an IGeneralObject are skipped, and the first item
			// with the matching Id is taken.
			foreach(FrameworkElement item in itemCollection)
			{
				IGeneralObject itemObj = item.DataContext as IGeneralObject;
				if(itemObj!=null)
				{
					if((Guid)itemObj.TryGetMember("Id") == copyObjectId)
					{
						copyObj = itemObj;
						break;
					}
				}
			}
			// When no item has the saved Id, CopyObject and CopyObjectView stay unset and
			// FindField then matches only this item's own Id.
			if(copyObj!=null)
			{
				IProperty copyObjectElement = copyObj.TryGetAttributeElement("View");
				FrameworkElement view = copyObjectElement.Colon() as FrameworkElement;
				view.DataContext = copyObj;
				obj.TrySetMember("CopyObject", copyObj);
				obj.TrySetMember("CopyObjectView", view);
			}
        }

        /// <summary>
        /// A match on this item's own Id is returned at once; any other Id is looked up in the
        /// source object, when there is one.
        /// </summary>
        public static void FindField(IGeneralObject obj, Guid id, out object result)
		{
			// Set first so that result stays null when there is no source or the source has no
			// FindField.
			result = null;
			if((Guid)obj.TryGetMember("Id") == id)
			{
				result = obj;
				return;
			}
			IGeneralObject copyObject = obj.TryGetMember("CopyObject") as IGeneralObject;
			if(copyObject != null && copyObject.ContainMethod("FindField"))
			{
				result = copyObject.ExecuteMethod("FindField", id);
			}
		}
	}
}
