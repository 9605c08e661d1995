using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using norvavia.LIB;
using Xunit;

// Channels, search paths and the error log are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace norvavia.Tests
{
    /// <summary>
    /// Writes schemas and packages the way the designer saves them.
    /// </summary>
    public static class Schema
    {
        public const string Mscorlib = ", mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
        public const string Projector = "norvavia.CSharp.Controls.Controls.Projector, norvavia.CSharp.Controls";
        public const string Method = "norvavia.CSharp.Controls.Controls.Method, norvavia.CSharp.Controls";
        public const string Constructor = "norvavia.CSharp.Controls.Controls.Constructor, norvavia.CSharp.Controls";
        public const string TypePrimitive = "norvavia.CSharp.Controls.Controls.TypePrimitive, norvavia.CSharp.Controls";

        public static string Xml(Guid id, string elements, string connections = "")
        {
            return "<Schema Id='" + id + "' Name='Main'><ObjectElements>" + elements + "</ObjectElements><Connections>" + connections + "</Connections></Schema>";
        }

        public static XmlDocument Doc(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        public static GeneralObject Build(string elements, string connections = "")
        {
            return new GeneralObject(Doc(Xml(Guid.NewGuid(), elements, connections)), "");
        }

        public static string Element(Guid id, string name, string controlType, string controlInit, string attributes = "")
        {
            return "<ObjectElement Id='" + id + "' Name='" + name + "' ControlType='" + controlType + "' " + attributes + "><ControlInit " + controlInit + "</ControlInit></ObjectElement>";
        }

        /// <summary>
        /// A public attribute holding a value of the mscorlib type, starting as null.
        /// </summary>
        public static string Attribute(Guid id, string name, string type)
        {
            return Element(id, name, TypePrimitive, "Type='" + type + Mscorlib + "' InitType='NULL' TrigerId='" + Guid.NewGuid() + "' TrigerDataId='" + Guid.NewGuid() + "'>", "Access='Public' Property='Attribute'");
        }

        /// <summary>
        /// A projector calling a static method whose parameters are mscorlib types; every
        /// parameter is a trigger.
        /// </summary>
        public static string Call(Guid id, string type, string function, Guid returnId, params object[] parameterIdsAndTypes)
        {
            string parameters = "";
            for (int i = 0; i < parameterIdsAndTypes.Length; i += 2)
                parameters += "<Parameter Id='" + parameterIdsAndTypes[i] + "' Type='" + parameterIdsAndTypes[i + 1] + "' DefaultValue='' Trigger='True' />";
            return Element(id, function, Projector, "Type='" + type + "' Function='" + function + "'><Return Id='" + returnId + "' />" + parameters);
        }

        public static string Connection(Guid from, Guid to)
        {
            return "<Connection From='" + from + "' To='" + to + "' />";
        }

        /// <summary>
        /// A package file holding the given entries, as name, content pairs.
        /// </summary>
        public static string Package(params string[] entries)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
                for (int i = 0; i < entries.Length; i += 2)
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entries[i]).Open()))
                        writer.Write(entries[i + 1]);
            return path;
        }

        public static string Application(string mainObject)
        {
            return "<Config Name='Test'><MAIN MainObject='" + mainObject + "' /></Config>";
        }

        /// <summary>
        /// Runs action and gives what it wrote to the error log.
        /// </summary>
        public static string ErrorLog(Action action)
        {
            TextWriter original = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try { action(); } finally { Console.SetError(original); }
            return log.ToString();
        }
    }
}
