/*
 * Builds, saves and restores a designer item that stands for one method of a module item already
 * placed in the editor. Init takes a dropped node naming a module and a method, finds the module
 * among the editor's ItemCollection by Id and copies the method's input and output parameters into
 * per-item parameter objects. GetXmlNode writes those objects under a ControlInit element, and
 * LoadXml rebuilds them against the method's current definition. Parameter objects get their own
 * Guids so FindField can resolve them, and DeleteResultControl removes a linked item only once
 * this item has left the collection.
 */
using System;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;
using norvavia.LIB;
using norvavia.LIB.Interface;
using norvavia.LIB.Class;

namespace norvavia.System.Controls.Design
{
	public static class ModuleMethodControl
	{
		/// <summary>
		/// The parameter must be a FrameworkElement whose DataContext is this item; nothing happens
		/// when the item has no Editor, or the editor's collection is empty or not a Collection of
		/// FrameworkElement.
		/// </summary>
		static public void DeleteResultControl(object parameter)
		{
			FrameworkElement thisControl = parameter as FrameworkElement;
			IGeneralObject controlObject = thisControl.DataContext as IGeneralObject;
			IGeneralObject editor = controlObject.TryGetMember("Editor") as IGeneralObject;
			if(editor == null) return;
			Collection<FrameworkElement> itemCollection = editor.TryGetMember("ItemCollection") as Collection<FrameworkElement>;
			if(itemCollection!=null && itemCollection.Count>0)
			{
                Guid id = (Guid)controlObject.TryGetMember("Id");
				// If the item itself is still in the collection the method stops here, so a linked
				// item is removed only after this one has gone.
				foreach(FrameworkElement item in itemCollection)
                {
                    IGeneralObject itemObj = item.DataContext as IGeneralObject;
                    if ((Guid)itemObj.TryGetMember("Id") == id) return;
                }
				foreach(FrameworkElement item in itemCollection)
				{
                    IGeneralObject itemObj = item.DataContext as IGeneralObject;
                    // The null check comes first because an item without a MethodControlId would
                    // fail the Guid cast.
                    if (itemObj.TryGetMember("MethodControlId") != null && (Guid)itemObj.TryGetMember("MethodControlId") == id)
                    {
                        // Only the first match is removed, and the return right after Remove also
                        // ends the foreach, whose enumerator would throw on its next step over a
                        // changed collection.
                        itemCollection.Remove(item);
                        return;
                    }
				}
			}
		}

		/// <summary>
		/// The drop data must be an XmlNode with ModuleId, MethodId and MethodName attributes, and
		/// the module with that Id must already be an item in the editor's ItemCollection, since
		/// the lookups below dereference what they find.
		/// </summary>
		public static void Init(IGeneralObject obj, XmlNode controlNode, Object dropData, IGeneralObject editor)
		{
			ObservableCollection<FrameworkElement> itemCollection = 
					editor.TryGetMember("ItemCollection") as ObservableCollection<FrameworkElement>;
            XmlNode addNode = dropData as XmlNode;
			Guid itemId;
			obj.TrySetMember("Id", itemId = Guid.NewGuid());
			obj.TrySetMember("ControlType", controlNode.Attributes["ControlType"].Value);
			Guid moduleId = new Guid(addNode.Attributes["ModuleId"].Value);
			Guid methodId = new Guid(addNode.Attributes["MethodId"].Value);
			// CopyObjectId holds the module's Id; LoadXml uses it to find the module again.
			obj.TrySetMember("CopyObjectId", moduleId);
			obj.TrySetMember("MethodId", methodId);
			obj.TrySetMember("Editor", editor);
			obj.TrySetMember("MethodName", addNode.Attributes["MethodName"].Value);
			FrameworkElement moduleView =  itemCollection.FirstOrDefault(x=>(Guid)(x.DataContext as IGeneralObject).TryGetMember("Id") == moduleId);
			IGeneralObject moduleObj = moduleView.DataContext as IGeneralObject;
			obj.TrySetMember("ModuleObject", moduleObj);

			ObservableCollection<IGeneralObject>  methodList = moduleObj.TryGetMember("MethodList") as ObservableCollection<IGeneralObject>;
			IGeneralObject methodObj = methodList.FirstOrDefault(x=>(Guid)x.TryGetMember("Id") == methodId);
			obj.TrySetMember("MethodObject", methodObj);
			// Name comes from the method object, while MethodName keeps the text of the drop node.
			obj.TrySetMember("Name", methodObj.TryGetMember("Name").ToString());
			
			ObservableCollection<IGeneralObject> inputParameters = methodObj.TryGetMember("InputParameters") as ObservableCollection<IGeneralObject>;
			// A method with no input parameters leaves InputParameters unset rather than empty;
			// the same holds for outputs below.
			if(inputParameters!=null && inputParameters.Count>0)
			{
				ObservableCollection<IGeneralObject> ipcList = new ObservableCollection<IGeneralObject>();
				foreach(IGeneralObject item in inputParameters)
				{
					IGeneralObject ipcObj = new GeneralObject();
					// Each parameter object gets its own Guid, and ParameterId links it back to
					// the method's parameter so LoadXml can match saved values to it; Trigger
					// starts false and DefaultValue empty.
					ipcObj.InitMember("Id", Guid.NewGuid());
					ipcObj.InitMember("ParameterId", item.TryGetMember("Id"));
					ipcObj.InitMember("Name", item.TryGetMember("Name"));
					ipcObj.InitMember("Type", item.TryGetMember("Type"));
					ipcObj.InitMember("TypeName", item.TryGetMember("TypeName"));
					ipcObj.InitMember("Trigger", false);
					ipcObj.InitMember("DefaultValue", "");
					ipcList.Add(ipcObj);
				}
				obj.TrySetMember("InputParameters", ipcList);
			}

			ObservableCollection<IGeneralObject> outputParameters = methodObj.TryGetMember("OutputParameters") as ObservableCollection<IGeneralObject>;
			if(outputParameters!=null && outputParameters.Count>0)
			{
				ObservableCollection<IGeneralObject> opcList = new ObservableCollection<IGeneralObject>();
				int i=0;
				foreach(IGeneralObject item in outputParameters)
				{
					IGeneralObject opcObj = new GeneralObject();
					opcObj.InitMember("Id", Guid.NewGuid());
					opcObj.InitMember("ParameterId", item.TryGetMember("Id"));
					opcObj.InitMember("Name", item.TryGetMember("Name"));
					opcObj.InitMember("Type", item.TryGetMember("Type"));
					opcObj.InitMember("TypeName", item.TryGetMember("TypeName"));
					// Index is the position in the method's output list, so outputs A, B and C get
					// 0, 1 and 2.
					opcObj.InitMember("Index", i++);
					opcList.Add(opcObj);
				}
				obj.TrySetMember("OutputParameters", opcList);
			}	
		}
		
		/// <summary>
		/// Writes an ObjectElement with a ControlInit child holding the module and method Ids plus
		/// one InputParameter or OutputParameter element per parameter object, and a DisplayInfo
		/// child holding MethodName.
		/// </summary>
		public static void GetXmlNode(IGeneralObject obj, XmlDocument doc, out XmlNode elementNode, IGeneralObject editor)
		{
			XmlElement objElement = doc.CreateElement("ObjectElement");
			objElement.SetAttribute("Id", obj.TryGetMember("Id").ToString());
			objElement.SetAttribute("Name", obj.TryGetMember("Name") as string);
			objElement.SetAttribute("ControlType", obj.TryGetMember("ControlType").ToString());
			objElement.SetAttribute("Property", obj.TryGetMember("Property").ToString());
			
			XmlElement controlInit = doc.CreateElement("ControlInit");
			objElement.AppendChild(controlInit);
			XmlElement displayInfo = doc.CreateElement("DisplayInfo");
			objElement.AppendChild(displayInfo);

			controlInit.SetAttribute("CopyObjectId", obj.TryGetMember("CopyObjectId").ToString());
			controlInit.SetAttribute("MethodId", obj.TryGetMember("MethodId").ToString());
			displayInfo.SetAttribute("MethodName", obj.TryGetMember("MethodName").ToString());
			
			ObservableCollection<IGeneralObject> inputParameters = obj.TryGetMember("InputParameters") as ObservableCollection<IGeneralObject>;
			if(inputParameters!=null && inputParameters.Count>0)
			{
				foreach(IGeneralObject item in inputParameters)
				{
					XmlElement ipcObj = doc.CreateElement("InputParameter");
					ipcObj.SetAttribute("Id", item.TryGetMember("Id").ToString());
					ipcObj.SetAttribute("ParameterId", item.TryGetMember("ParameterId").ToString());
					ipcObj.SetAttribute("Name", item.TryGetMember("Name").ToString());
					ipcObj.SetAttribute("Type", item.TryGetMember("Type").ToString());
					ipcObj.SetAttribute("TypeName", item.TryGetMember("TypeName").ToString());
					// Trigger is written by bool.ToString as True or False, the form
					// Convert.ToBoolean reads back in LoadXml.
					ipcObj.SetAttribute("Trigger", item.TryGetMember("Trigger").ToString());
					ipcObj.SetAttribute("DefaultValue", item.TryGetMember("DefaultValue").ToString());
					controlInit.AppendChild(ipcObj);
				}
			}

			ObservableCollection<IGeneralObject> outputParameters = obj.TryGetMember("OutputParameters") as ObservableCollection<IGeneralObject>;
			if(outputParameters!=null && outputParameters.Count>0)
			{
				foreach(IGeneralObject item in outputParameters)
				{
					XmlElement opcObj = doc.CreateElement("OutputParameter");
					opcObj.SetAttribute("Id", item.TryGetMember("Id").ToString());
					opcObj.SetAttribute("ParameterId", item.TryGetMember("ParameterId").ToString());
					opcObj.SetAttribute("Name", item.TryGetMember("Name").ToString());
					opcObj.SetAttribute("Type", item.TryGetMember("Type").ToString());
					opcObj.SetAttribute("TypeName", item.TryGetMember("TypeName").ToString());
					opcObj.SetAttribute("Index", item.TryGetMember("Index").ToString());
					controlInit.AppendChild(opcObj);
				}
			}	
			elementNode = objElement;
		}

		/// <summary>
		/// The module item named by CopyObjectId must already be in the editor's ItemCollection, so
		/// it has to be loaded before this item.
		/// </summary>
		public static void LoadXml(IGeneralObject obj, XmlNode node, IGeneralObject editor)
		{		
			ObservableCollection<FrameworkElement> itemCollection = 
							editor.TryGetMember("ItemCollection") as ObservableCollection<FrameworkElement>;
			XmlNode controlInit = node.SelectSingleNode("ControlInit");
            XmlNode displayInfo = node.SelectSingleNode("DisplayInfo");

			obj.TrySetMember("Id", new Guid(node.Attributes["Id"].Value));
			obj.TrySetMember("Name", node.Attributes["Name"].Value);
			obj.TrySetMember("ControlType", node.Attributes["ControlType"].Value);
			obj.TrySetMember("Property", node.Attributes["Property"].Value);

			Guid moduleId = new Guid(controlInit.Attributes["CopyObjectId"].Value);
			obj.TrySetMember("CopyObjectId", moduleId);
			
			FrameworkElement moduleView =  itemCollection.FirstOrDefault(x=>(Guid)(x.DataContext as IGeneralObject).TryGetMember("Id") == moduleId);
			IGeneralObject moduleObj = moduleView.DataContext as IGeneralObject;
			obj.TrySetMember("ModuleObject", moduleObj);

			Guid methodId = new Guid(controlInit.Attributes["MethodId"].Value);
			obj.TrySetMember("MethodId", methodId);

			ObservableCollection<IGeneralObject>  methodList = moduleObj.TryGetMember("MethodList") as ObservableCollection<IGeneralObject>;
			IGeneralObject methodObj;
			methodObj = methodList.FirstOrDefault(x=>(Guid)x.TryGetMember("Id") == methodId);
			// Both MethodName and Name are taken from the method's current Name, so the Name read
			// from the node above is overwritten.
			obj.TrySetMember("MethodName",methodObj.TryGetMember("Name").ToString());
			obj.TrySetMember("Name", methodObj.TryGetMember("Name").ToString());
			
			ObservableCollection<IGeneralObject> inputParameters = methodObj.TryGetMember("InputParameters") as ObservableCollection<IGeneralObject>;
			if(inputParameters!=null && inputParameters.Count>0)
			{
				ObservableCollection<IGeneralObject> ipcList = new ObservableCollection<IGeneralObject>();
				IGeneralObject ipcObj;
				XmlNode ipcNode;
				// The list follows the method's current definition: each parameter is matched to a
				// saved InputParameter by ParameterId, a saved entry for a parameter the method no
				// longer has is dropped, and a parameter with no saved entry gets a new Guid,
				// Trigger false and an empty DefaultValue.
				foreach(IGeneralObject item in inputParameters)
				{
					Guid ipId = (Guid)item.TryGetMember("Id");
					ipcObj = new GeneralObject();
					// The XPath compares the ParameterId attribute with the Guid's default
					// ToString form, which is how GetXmlNode wrote it.
					ipcNode = controlInit.SelectSingleNode("InputParameter[@ParameterId = '" + ipId.ToString() + "']");
					if(ipcNode==null)
					{
						ipcObj.InitMember("Id", Guid.NewGuid());
						ipcObj.InitMember("Trigger", false);
						ipcObj.InitMember("DefaultValue", "");
					}else
					{
						ipcObj.InitMember("Id", new Guid(ipcNode.Attributes["Id"].Value));
						ipcObj.InitMember("Trigger", Convert.ToBoolean(ipcNode.Attributes["Trigger"].Value));
						ipcObj.InitMember("DefaultValue", ipcNode.Attributes["DefaultValue"].Value);
					}
					ipcObj.InitMember("ParameterId", ipId);
					ipcObj.InitMember("Name", item.TryGetMember("Name").ToString());
					ipcObj.InitMember("Type", item.TryGetMember("Type").ToString());
					ipcObj.InitMember("TypeName", item.TryGetMember("TypeName").ToString());
					
					ipcList.Add(ipcObj);
				}
				obj.TrySetMember("InputParameters", ipcList);
			}

			ObservableCollection<IGeneralObject> outputParameters = methodObj.TryGetMember("OutputParameters") as ObservableCollection<IGeneralObject>;
			if(outputParameters!=null && outputParameters.Count>0)
			{
				ObservableCollection<IGeneralObject> opcList = new ObservableCollection<IGeneralObject>();
				IGeneralObject opcObj;
				XmlNode opcNode;
				int i=0;
				foreach(IGeneralObject item in outputParameters)
				{
					Guid ipId = (Guid)item.TryGetMember("Id");
					opcObj = new GeneralObject();
					opcNode = controlInit.SelectSingleNode("OutputParameter[@ParameterId = '" + ipId.ToString() + "']");
					// An output with no saved entry takes its position as Index; if the method now
					// has outputs A and B and only A was saved with Index 0, A keeps its Id and
					// Index 0 while B gets a new Id and Index 1.
					if(opcNode==null)
					{
						opcObj.InitMember("Id", Guid.NewGuid());
						opcObj.InitMember("Index", i);
					}else
					{
						opcObj.InitMember("Id", new Guid(opcNode.Attributes["Id"].Value));
						opcObj.InitMember("Index", Convert.ToInt32(opcNode.Attributes["Index"].Value));
					}
					opcObj.InitMember("ParameterId", ipId);
					opcObj.InitMember("Name", item.TryGetMember("Name").ToString());
					opcObj.InitMember("Type", item.TryGetMember("Type").ToString());
					opcObj.InitMember("TypeName", item.TryGetMember("TypeName").ToString());
					
					opcList.Add(opcObj);
					i++;
				}
				obj.TrySetMember("OutputParameters", opcList);
			}
            // Editor is set last here but right away in Init; DeleteResultControl returns without
            // doing anything when it is missing.
            obj.TrySetMember("Editor", editor);
		}

		public static void FindField(IGeneralObject obj, Guid id, out object result)
		{
			// Checks the item's own Id, then each input parameter object, then each output
			// parameter object, and returns the first match or null.
			if((Guid)obj.TryGetMember("Id") == id)
			{
				result = obj;
				return;
			}

            ObservableCollection<IGeneralObject> ipcList = obj.TryGetMember("InputParameters") as ObservableCollection<IGeneralObject>;
			IGeneralObject item;
            // Init and LoadXml leave a list unset when the method has no such parameters.
            if(ipcList != null)
            foreach(IGeneralObject ipcObj in ipcList)
			{
				item = ipcObj;
				if((Guid)item.TryGetMember("Id") == id)
				{
					result = item;
					return;
				}
			}

            ObservableCollection<IGeneralObject> opcList = obj.TryGetMember("OutputParameters") as ObservableCollection<IGeneralObject>;
            if(opcList != null)
            foreach(IGeneralObject opcObj in opcList)
			{
				item = opcObj;
				if((Guid)item.TryGetMember("Id") == id)
				{
					result = item;
					return;
				}
			}
			result = null;
		}
	}
}
