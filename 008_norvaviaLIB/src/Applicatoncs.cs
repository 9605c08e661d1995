using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml;
using norvavia.LIB.Class;

namespace norvavia.LIB {
	/// <summary>
	/// Process-wide runtime state: the places assemblies and schemas are looked up in, and the
	/// compiled modules started from packages embedded in assemblies.
	/// </summary>
	public static class Applicatoncs {
		/// <summary>
		/// Kind of a search path.
		/// </summary>
		public enum AssemblyPathType {
			/// <summary>
			/// A norvavia package file
			/// </summary>
			norvavia
		}

		private static List<KeyValuePair<string, AssemblyPathType>> searchPaths = new List<KeyValuePair<string, AssemblyPathType>>();
		private static List<ProgramModule> loadedModules = new List<ProgramModule>();

		static Applicatoncs() {
			AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => GetAssembly(new AssemblyName(args.Name).Name);
		}

		public static void AddAssemblySearchPath(string path, AssemblyPathType type) {
			searchPaths.Add(new KeyValuePair<string, AssemblyPathType>(path, type));
		}

		public static bool SearchPathContaines(string path, AssemblyPathType type) {
			return searchPaths.Contains(new KeyValuePair<string, AssemblyPathType>(path, type));
		}

		/// <summary>
		/// A loaded assembly of that simple name, else "name.dll" from a package on the search path,
		/// else null.
		/// </summary>
		public static Assembly GetAssembly(string name) {
			Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => string.Equals(x.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
			if (loaded != null)
				return loaded;
			foreach (var path in searchPaths.ToArray()) {
				using (ZipArchive archive = new ZipArchive(File.OpenRead(path.Key), ZipArchiveMode.Read)) {
					ZipArchiveEntry entry = archive.Entries.FirstOrDefault(x => string.Equals(x.Name, name + ".dll", StringComparison.OrdinalIgnoreCase));
					if (entry == null)
						continue;
					using (Stream stream = entry.Open())
					using (MemoryStream bytes = new MemoryStream()) {
						stream.CopyTo(bytes);
						return Assembly.Load(bytes.ToArray());
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The schema document in a package on the search path whose Schema Id is id, else null.
		/// </summary>
		public static XmlDocument GetSchemaById(Guid id) {
			foreach (var path in searchPaths.ToArray()) {
				List<string> entryNames;
				using (ZipArchive archive = new ZipArchive(File.OpenRead(path.Key), ZipArchiveMode.Read))
					entryNames = archive.Entries.Where(x => x.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).Select(x => x.FullName).ToList();
				foreach (string entryName in entryNames) {
					XmlDocument doc = LocalFile_Service.ZipReadSchema(path.Key, entryName);
					XmlAttribute schemaId = doc.SelectSingleNode("Schema/@Id") as XmlAttribute;
					if (schemaId != null && new Guid(schemaId.Value) == id)
						return doc;
				}
			}
			return null;
		}

		/// <summary>
		/// Starts the package embedded in assembly under resourceName and keeps it alive for the
		/// life of the process.
		/// </summary>
		public static void LoadNorvaviaDll(string resourceName, Assembly assembly) {
			string packagePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + resourceName);
			using (Stream resource = assembly.GetManifestResourceStream(resourceName))
			using (FileStream file = File.Create(packagePath))
				resource.CopyTo(file);
			loadedModules.Add(new ProgramModule(packagePath));
		}
	}
}
