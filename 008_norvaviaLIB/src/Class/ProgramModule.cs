/*
 * Builds a program module from the archive at programPath. It registers that path as a norvavia
 * assembly search path if it is not already there, reads Application.moddc from it, and passes
 * each Config/AssemblyPreload name to Applicatoncs.GetAssembly. Then it stores the Config Name
 * attribute, an optional PreloadObject list and a Main object as members, each object built from a
 * schema read from the same archive.
 */
using System.Collections.Generic;

namespace norvavia.LIB.Class {
	public class ProgramModule : GeneralObject {
		/// <summary>
		/// Init program do for example add AssemblySearchPath
		/// </summary>
		public ProgramModule(string programPath) {
			// The check keeps the same path from being added twice when several modules share it.
			if (!Applicatoncs.SearchPathContaines(programPath, Applicatoncs.AssemblyPathType.norvavia))
				Applicatoncs.AddAssemblySearchPath(programPath, Applicatoncs.AssemblyPathType.norvavia);

			System.Xml.XmlDocument appFile = LocalFile_Service.ZipReadXmlDocument(programPath, "Application.moddc");

			System.Xml.XmlNodeList preload = appFile.SelectNodes("Config/AssemblyPreload");
			foreach (System.Xml.XmlNode node in preload) {
				Applicatoncs.GetAssembly(node.Attributes["Assembly"].Value);
			}

			InitMember("Name", appFile.SelectSingleNode("Config").Attributes["Name"].Value);

			System.Xml.XmlNodeList preloadOdbjects = appFile.SelectNodes("Config/PreloadObject");

			// The PreloadObject member is set only when at least one node exists; with none, it is
			// never initialised.
			if (preloadOdbjects != null && preloadOdbjects.Count != 0) {
				List<IGeneralObject> preloadObject = new List<IGeneralObject>();
				foreach (System.Xml.XmlNode node in preloadOdbjects) {
					var schema = LocalFile_Service.ZipReadSchema(programPath, node.Attributes["Path"].Value);
					preloadObject.Add(new GeneralObject(schema.SelectSingleNode("Schema"), ""));
				}
				InitMember("PreloadObject", preloadObject);
			}

			// Config/MAIN and its MainObject attribute are required; if either is missing, a
			// NullReferenceException is thrown.
			System.Xml.XmlNode main = appFile.SelectSingleNode("Config/MAIN");
			var mainObject = LocalFile_Service.ZipReadSchema(programPath, main.Attributes["MainObject"].Value);
			IGeneralObject newMain = new GeneralObject(mainObject.SelectSingleNode("Schema"), "");
			InitMember("Main", newMain);
		}
	}
}
