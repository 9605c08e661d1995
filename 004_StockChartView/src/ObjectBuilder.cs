using System;
using norvavia.LIB.Class;
using norvavia.LIB;
using System.Runtime.Remoting;
using System.Reflection;
using System.Linq;
using System.IO;
using System.IO.Compression;
namespace StockChartView
{
    class norvaviaDLL {
        static norvaviaDLL()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            var assembly = assemblies.FirstOrDefault(x => x.GetName().Name.ToLower() == "norvavia.lib");
            
            // Hook the resolver only when norvavia.lib is not already in the AppDomain.
            if(assembly == null)
                AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver;
            LoadmoddsDLL();
        }

        private static Assembly AssemblyResolver (object sender, ResolveEventArgs args)
        {
            var commaPos = args.Name.IndexOf(",");
            // Strip version and culture from the full name, e.g. "norvavia.LIB, Version=..." becomes
            // "norvavia.LIB".
            var assemblyName = commaPos == -1 ? args.Name : args.Name.Substring (0, commaPos);
            if (assemblyName.ToLower() != "norvavia.lib") return null;
            var assembly = GetAssembly(assemblyName);
            // The handler removes itself after the first request for norvavia.lib, whether or not the
            // entry was found.
            AppDomain.CurrentDomain.AssemblyResolve -= AssemblyResolver;
            return assembly;
        }

        private static Assembly GetAssembly(string assemblyName)
        {
            using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("StockChartView.modcs"))
            using (var archive = new ZipArchive(s, ZipArchiveMode.Read))
            {
                var entry = archive.Entries.FirstOrDefault(x => x.Name.ToLower().Equals(assemblyName.ToLower() + ".dll"));
                if (entry == null) return null;
                using (var stream = new BinaryReader(entry.Open()))
                using (var ms = new MemoryStream())
                {
                    int read = 0;
                    var data = new byte[1024];
                    // Copies in 1024-byte chunks until Read returns 0.
                    do
                    {
                        read = stream.Read(data, 0, data.Length);
                        ms.Write(data, 0, read);
                    } while (read > 0);

                    return Assembly.Load(ms.ToArray());
                }
            }
        }

        private static void LoadmoddsDLL()
        {
            Applicatoncs.LoadNorvaviaDll ("StockChartView.modcs", Assembly.GetExecutingAssembly());
        }

		#region norvaviaMEF DLL Bootstrap
        // IMPORTANT always include this method! 
		public static void Init()
		{
            
		}
		#endregion
    }
    public class ObjectBuilder
    {
        static ObjectBuilder()
        {
            // Calling the empty Init forces norvaviaDLL's static constructor to run first, so the
            // resolver is hooked and the library loaded before norvavia.LIB types are used.
            norvaviaDLL.Init();
        }
        public static object CreateStockChartView ()
        {
            object[] extraParams = new object[0];
            var view = BroadcastService.GetFirstReply("aabdf62f-9576-40d8-a012-e2bde292a884", extraParams);
            return view;
            
        }
    }
}
