/*
 * Enumerates three resource path kinds, numbered 0 to 2 by declaration order.
 */
using System.IO;
using System.IO.Compression;
using System.Resources;
using System.Xml.Serialization;

namespace norvavia.LIB
{
    public enum ResourcePathType
    {
        AssemblyResource,
        norvaviaPackage,
        Directory
    }
}
