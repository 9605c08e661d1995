using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;

namespace norvavia.LIB.Class {
	/// <summary>
	/// Reads entries of a norvavia package (a zip file). Every document read here remembers the
	/// package it came from, so files beside a schema can be read through any of its nodes.
	/// </summary>
	public static class LocalFile_Service {
		private static ConditionalWeakTable<XmlDocument, string> packageOfDocument = new ConditionalWeakTable<XmlDocument, string>();

		public static XmlDocument ZipReadXmlDocument(string packagePath, string entryName) {
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(ZipReadTextFile(packagePath, entryName));
			packageOfDocument.Add(doc, packagePath);
			return doc;
		}

		public static XmlDocument ZipReadSchema(string packagePath, string entryName) {
			return ZipReadXmlDocument(packagePath, entryName);
		}

		/// <summary>
		/// Reads a text entry of the package that node's document was read from.
		/// </summary>
		public static string ZipReadSchemaTextFile(XmlNode node, string entryName) {
			return ZipReadTextFile(GetPackagePath(node), entryName);
		}

		/// <summary>
		/// The package a document was read from, or null for a document read elsewhere.
		/// </summary>
		public static string GetPackagePath(XmlNode node) {
			string path;
			XmlDocument doc = node as XmlDocument ?? node.OwnerDocument;
			return packageOfDocument.TryGetValue(doc, out path) ? path : null;
		}

		/// <summary>
		/// Entry names match case-insensitively, with '\' and '/' taken alike.
		/// </summary>
		private static string ZipReadTextFile(string packagePath, string entryName) {
			string name = entryName.Replace('\\', '/');
			using (ZipArchive archive = new ZipArchive(File.OpenRead(packagePath), ZipArchiveMode.Read)) {
				ZipArchiveEntry entry = archive.Entries.FirstOrDefault(x => string.Equals(x.FullName.Replace('\\', '/'), name, StringComparison.OrdinalIgnoreCase));
				if (entry == null)
					throw new FileNotFoundException("Package " + packagePath + " has no entry " + entryName);
				using (StreamReader reader = new StreamReader(entry.Open()))
					return reader.ReadToEnd();
			}
		}
	}
}
