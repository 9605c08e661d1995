using System;
using System.Linq;
using norvavia.LIB;
using norvavia.LIB.Class;

namespace PackageHost
{
    /// <summary>
    /// Starts a norvavia program package the way the runtime does: builds its Main object, sets
    /// Main's members from Name=Value arguments and prints Main's attributes with their values.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: PackageHost <package> [Name=Value ...]");
                return 1;
            }
            IGeneralObject main = new ProgramModule(args[0]).TryGetMember("Main") as IGeneralObject;
            foreach (string[] pair in args.Skip(1).Select(x => x.Split(new[] { '=' }, 2)))
                main.TrySetMember(pair[0], pair.Length > 1 ? pair[1] : "");
            foreach (string name in main.GetAttributeNames())
            {
                object value = main.TryGetMember(name);
                Array array = value as Array;
                Console.WriteLine(name + ": " + (array == null ? value : string.Join(" ", array.Cast<object>())));
            }
            return 0;
        }
    }
}
