using System.Runtime.InteropServices;

// Stand-ins for the C++ standard streams that the save and load functions take: the first
// pointer of each is a GCHandle of a TextWriter (db, the output stream) or a TextReader (ej, the
// input stream).
namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct db { }
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ej { }
}
