/*
 * Runs one pass through the processing API. Every object is allocated with Module1.@new and then
 * built in place by a constructor call. Fields are read at fixed byte offsets that match the
 * struct sizes in Types.cs. A module owns two procs, and GetConnection indices join each proc to
 * its source. The type codes then flow from cvtColor into split.
 */
using System;
using System.Drawing;
using System.IO;

// Builds a composite module that converts colour and splits the channels, checks its types,
// draws the four wire routes into wires.png and opens the module's code window.
internal static unsafe class Example
{
	private static void Main(string[] args)
	{
		// The module has one input and one output. cvtColor takes one input and gives one output,
		// while split gives three outputs, so splitTypes needs three entries.
		ProcModule* module = Module1.ProcModuleCtor((ProcModule*)Module1.@new((uint)sizeof(ProcModule)), 1, 1);
		Proc_cvtColor* cvtColor = (Proc_cvtColor*)Module1.ProcVirtualCtor((ProcVirtual*)Module1.@new((uint)sizeof(Proc_cvtColor)), 1, 1, null);
		// The parameter block starts at byte 700, right after the 700-byte ProcVirtual part: 700 +
		// 8 gives the 708 bytes of Proc_cvtColor.
		Module1.InitCvtColorParam((cvtColor_Param*)((byte*)cvtColor + 700));
		Proc_split* split = (Proc_split*)Module1.ProcVirtualCtor((ProcVirtual*)Module1.@new((uint)sizeof(Proc_split)), 1, 3, null);
		Module1.ProcModuleAddProc(module, (ProcVirtual*)cvtColor);
		Module1.ProcModuleAddProc(module, (ProcVirtual*)split);
		Connection con;
		// Index -100 names the module's input proxy, output 0. Index 0 names the first added proc,
		// cvtColor, output 0, so split reads cvtColor's result.
		Module1.ProcVirtualSetInput((ProcVirtual*)cvtColor, 0, Module1.ProcModuleGetConnection(module, &con, -100));
		Module1.ProcVirtualSetInput((ProcVirtual*)split, 0, Module1.ProcModuleGetConnection(module, &con, 0));

		// 16 is an OpenCV type code: depth 0 with three channels.
		int inType = 16, colourType;
		int* splitTypes = stackalloc int[3];
		Module1.CvtColorCheckType(cvtColor, &inType, &colourType);
		Module1.SplitCheckType(split, &colourType, splitTypes);
		Console.WriteLine($"cvtColor: {inType} -> {colourType}; split: {splitTypes[0]}, {splitTypes[1]}, {splitTypes[2]}");

		// Sixteen longs give room for sixteen 8-byte Connection entries.
		long* connections = stackalloc long[16];
		Console.WriteLine("connections: " + Module1.ProcModuleCollectConnections(module, (Connection*)connections));

		using (Bitmap bitmap = new Bitmap(360, 300))
		{
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.White);
				Module1.AutoWire(180, 30, 20, 60, g, 16);
				Module1.AutoWire(220, 20, 260, 150, g, 21);
				Module1.AutoWire(20, 280, 60, 160, g, 5);
				Module1.AutoWire(200, 200, 330, 210, g, 6);
			}
			string file = Path.Combine(args.Length > 0 ? args[0] : ".", "wires.png");
			bitmap.Save(file);
			Console.WriteLine("wrote " + file);
		}

		Module1.ProcModuleShowCodeWindow(module);
		// Byte 836 holds the module's handle to its code window. Byte 828 holds its proc count,
		// which should drop from two to one after the removal.
		Console.WriteLine("code window visible: " + Module1.GetCodeWindow((gcroot_FormModuleCodeWin*)((byte*)module + 836)).Visible);
		Module1.ProcModuleRemoveLastProc(module);
		Console.WriteLine("procs left: " + *(int*)((byte*)module + 828));
	}
}
