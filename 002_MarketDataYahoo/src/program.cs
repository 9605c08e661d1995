using System;
using System.IO;
using System.Linq;
using System.Reflection;

using System.IO.Compression;

namespace MarketDataYahoo
{
internal class norvaviaDLL
{
	static norvaviaDLL()
	{
		// The resolver is hooked only if no loaded assembly is already named norvavia.lib, so an
		// already loaded copy is reused rather than loaded again from the archive.
		Assembly a = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault<Assembly>(x => x.GetName().Name.ToLower() == "norvavia.lib");
		if (a == null) AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver;
		LoadmoddsDLL();
	}
	static Assembly AssemblyResolver(object sender, ResolveEventArgs args)
	{
		int numIndex = args.Name.IndexOf(",");
		string assemblyName = (numIndex == -1) ? args.Name : args.Name.Substring(0, numIndex); 
		// Returning null lets other resolvers handle every assembly except norvavia.lib.
		if (assemblyName.ToLower() != "norvavia.lib") return null;  
		Assembly assembly = GetAssembly(assemblyName);
		// Unhooks after the first matching request, so any later resolve for norvavia.lib falls
		// through to other handlers.
		AppDomain.CurrentDomain.AssemblyResolve -= AssemblyResolver;
		return assembly;
	}
	static Assembly GetAssembly(string assemblyName)
	{
		using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("MarketDataYahoo.modcs"))
		using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
		{
			var entry = archive.Entries.FirstOrDefault(x => x.Name.ToLower().Equals(assemblyName.ToLower() + ".dll"));
			if (entry == null) return null;
			using (BinaryReader reader = new BinaryReader(entry.Open()))
			using (MemoryStream target = new MemoryStream())
			{                   
				int read = 0;
				byte[] buffer = new byte[1024];
				// Copies in 1024-byte chunks until a read returns 0, since the entry stream's
				// length may not be known up front.
				do
				{
					read = reader.Read(buffer, 0, buffer.Length);
					target.Write(buffer, 0, read);
				} while (read > 0);
				return System.Reflection.Assembly.Load(target.ToArray());
			}
		}
	}
	static void LoadmoddsDLL()
	{
		norvavia.LIB.Applicatoncs.LoadNorvaviaDll("MarketDataYahoo.modcs", System.Reflection.Assembly.GetExecutingAssembly());
	}
	public static void Init(){}
}

    public class DataServer{    

        /// <summary>
        /// Touching norvaviaDLL here runs its static constructor, so the resolver is hooked before any
        /// norvavia.LIB type is used below.
        /// </summary>
        static DataServer(){ norvaviaDLL.Init();}
        
        public static void GetMarketData(string Symbol, DateTime StartDate, DateTime EndDate)
        {
            object dyndata;
            dyndata = norvavia.LIB.Class.BroadcastService.GetFirstReply("429fd98f-972b-41df-b259-6a45daf2a04b", new object[] { Symbol, StartDate, EndDate }); 
        }
        
}
}
