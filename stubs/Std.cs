using System.Runtime.InteropServices;

// Stand-ins for the C++ standard streams that the save and load functions take: the first
// pointer of each is a GCHandle of a TextWriter (ostream) or a TextReader (istream).
namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ostream { }
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct istream { }
}
