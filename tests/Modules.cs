/*
 * Exercises Module1's proc and module objects through raw memory. Helpers allocate each object
 * with Module1.@new, construct it in place and reach its fields by byte offsets. For a proc, the
 * output slots start at 508. For a module, the proc slots start at 708 and the count sits at 828.
 * Procs are joined through a module, whose GetConnection turns an index into a source, so most
 * tests build a module first. They then check reference counts, slot order, type results or
 * written files. Real Mats come from libopencv_core through P/Invoke.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Xunit;

public unsafe class Modules
{
	/// <summary>
	/// Binds the OpenCV constructors that build a Mat in memory the caller provides; the Mat helper
	/// supplies sizeof(cv.Mat) bytes for them.
	/// </summary>
	[DllImport("libopencv_core.so.406", EntryPoint = "_ZN2cv3MatC1Eiii")]
	static extern void MatCtor(cv.Mat* c, int rows, int cols, int type);

	[DllImport("libopencv_core.so.406", EntryPoint = "_ZN2cv3MatC1EiPKii")]
	static extern void MatCtor(cv.Mat* c, int dims, int* sizes, int type);

	static cv.Mat* Mat(int rows, int cols, int type)
	{
		cv.Mat* m = (cv.Mat*)Module1.@new((uint)sizeof(cv.Mat));
		MatCtor(m, rows, cols, type);
		return m;
	}

	/// <summary>
	/// 1000 bytes exceed every Proc_ struct in Types.cs (the largest is 976), so the same block can
	/// be cast to any kind.
	/// </summary>
	static ProcVirtual* Proc(int inputs, int outputs, Form form = null) =>
		Module1.ProcVirtualCtor((ProcVirtual*)Module1.@new(1000), inputs, outputs, form);

	/// <summary>
	/// Procs are added in argument order, so the first one is proc 0 in GetConnection indices.
	/// </summary>
	static ProcModule* Module(params IntPtr[] procs)
	{
		ProcModule* m = Module1.ProcModuleCtor((ProcModule*)Module1.@new((uint)sizeof(ProcModule)), 1, 1);
		foreach (IntPtr proc in procs)
		{
			Module1.ProcModuleAddProc(m, (ProcVirtual*)proc);
		}
		return m;
	}

	// Joins input 0 of proc to the output of the module that the index names.
	static void Join(ProcModule* m, void* proc, int index)
	{
		Connection con;
		Module1.ProcVirtualSetInput((ProcVirtual*)proc, 0, Module1.ProcModuleGetConnection(m, &con, index));
	}

	static cv.Mat** Outputs(void* proc) => (cv.Mat**)((byte*)proc + 508);
	static ProcVirtual** Procs(ProcModule* m) => (ProcVirtual**)((byte*)m + 708);
	static int Count(ProcModule* m) => *(int*)((byte*)m + 828);
	static IntPtr P(void* p) => (IntPtr)p;

	/// <summary>
	/// Returns a NUL-terminated ASCII copy in unmanaged memory, the form that the name and
	/// file-name fields hold.
	/// </summary>
	static sbyte* Ansi(string text)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(text + "\0");
		IntPtr s = Marshal.AllocHGlobal(bytes.Length);
		Marshal.Copy(bytes, 0, s, bytes.Length);
		return (sbyte*)s;
	}

	[Fact]
	public void OutputsAreDeletedCountedAndReleased()
	{
		ProcVirtual* a = Proc(0, 2);
		int* sizes = stackalloc int[] { 2, 3, 4 };
		// Output 0 gets a 2x3 Mat of type 16, and output 1 a three-dimensional 2x3x4 Mat. Slot 2,
		// past the two outputs, repeats output 0's pointer. After both deletes, all three slots
		// should read null.
		Outputs(a)[0] = Mat(2, 3, 16);
		Outputs(a)[1] = (cv.Mat*)Module1.@new((uint)sizeof(cv.Mat));
		MatCtor(Outputs(a)[1], 3, sizes, 0);
		Outputs(a)[2] = Outputs(a)[0];
		Module1.ProcVirtualDeleteOutput(a, 0);
		Module1.ProcVirtualDeleteOutput(a, 1);
		Assert.True(Module1.ProcVirtualGetOutput(a, 0) == null && Module1.ProcVirtualGetOutput(a, 1) == null);
		Assert.True(Module1.ProcVirtualGetOutput(a, 2) == null);
		// Joining an input takes a reference on the source output; joining it elsewhere gives it back.
		ProcVirtual* b = Proc(1, 0);
		ProcModule* m = Module(P(a), P(b));
		// Index 1 is proc 0 (a), output 1; index 0 is a's output 0.
		Join(m, b, 1);
		Assert.Equal((0, 1), (Module1.ProcVirtualRefCount(a, 0), Module1.ProcVirtualRefCount(a, 1)));
		Join(m, b, 0);
		Assert.Equal((1, 0), (Module1.ProcVirtualRefCount(a, 0), Module1.ProcVirtualRefCount(a, 1)));
		cv.Mat** handed = stackalloc cv.Mat*[2];
		handed[0] = Mat(2, 2, 0);
		handed[1] = null;
		// ImreadProcess should release the Mat handed in slot 0, so its data pointer at byte 16 of
		// the Mat becomes null.
		Module1.ImreadProcess((Proc_imread*)a, handed);
		Assert.True(*(void**)((byte*)handed[0] + 16) == null);
	}

	[Fact]
	public void SetNameMarksModified()
	{
		ProcVirtual* a = Proc(0, 0);
		Assert.False(Module1.ProcVirtualIsModified(a));
		Module1.ProcVirtualSetName(a, Ansi("blur"));
		Assert.Equal("blur", new string((sbyte*)a + 4));
		Assert.True(Module1.ProcVirtualIsModified(a));
	}

	[Fact]
	public void ParamWindowToggles()
	{
		Form form = new Form();
		ProcVirtual* a = Proc(0, 0, form);
		Module1.ProcVirtualToggleParamWindow(a);
		Assert.True(form.Visible);
		Module1.ProcVirtualToggleParamWindow(a);
		Assert.False(form.Visible);
		// A proc built without a form is toggled too; the test only needs this call not to throw.
		Module1.ProcVirtualToggleParamWindow(Proc(0, 0));
	}

	[Fact]
	public void MoveProc()
	{
		IntPtr[] abcd = { P(Proc(0, 0)), P(Proc(0, 0)), P(Proc(0, 0)), P(Proc(0, 0)) };
		ProcModule* m = Module(abcd);
		*((byte*)m + 260) = 0;
		// Target 4 and source -1 lie outside the four slots, so neither call changes the order or
		// the flag.
		Module1.ProcModuleMoveProc(m, 0, 4);
		Module1.ProcModuleMoveProc(m, -1, 0);
		Assert.False(Module1.ProcVirtualIsModified((ProcVirtual*)m));
		// Moving slot 0 to 2 shifts the procs between them down, so a b c d becomes b c a d;
		// moving 2 back to 0 undoes it.
		Module1.ProcModuleMoveProc(m, 0, 2);
		Assert.Equal(new[] { abcd[1], abcd[2], abcd[0], abcd[3] }, new[] { P(Procs(m)[0]), P(Procs(m)[1]), P(Procs(m)[2]), P(Procs(m)[3]) });
		Assert.True(Module1.ProcVirtualIsModified((ProcVirtual*)m));
		Module1.ProcModuleMoveProc(m, 2, 0);
		Assert.Equal(abcd, new[] { P(Procs(m)[0]), P(Procs(m)[1]), P(Procs(m)[2]), P(Procs(m)[3]) });
	}

	[Fact]
	public void RemoveLastProcReleasesItsSources()
	{
		ProcVirtual* a = Proc(0, 1);
		ProcVirtual* b = Proc(1, 1);
		ProcModule* m = Module(P(a), P(b));
		// Index 0 joins b's input to a's output 0, which gives that output one reference.
		Join(m, b, 0);
		Outputs(b)[0] = Mat(2, 2, 0);
		Module1.ProcModuleRemoveLastProc(m);
		Assert.Equal((1, 0), (Count(m), Module1.ProcVirtualRefCount(a, 0)));
		Assert.True(Procs(m)[0] == a);
		// Removing from a module with one proc and then with none leaves the count at 0.
		Module1.ProcModuleRemoveLastProc(m);
		Module1.ProcModuleRemoveLastProc(m);
		Assert.Equal(0, Count(m));
		// Slots 708 to 828 hold 120 bytes, thirty 4-byte pointers, so the 31st add should be
		// dropped.
		for (int i = 0; i < 31; i++)
		{
			Module1.ProcModuleAddProc(m, a);
		}
		Assert.Equal(30, Count(m));
	}

	[Fact]
	public void GetConnectionDecodesTheIndex()
	{
		ProcVirtual* a = Proc(0, 2);
		ProcModule* m = Module(P(Proc(0, 0)), P(a));
		void* proxy = *(void**)((byte*)m + 700);
		Connection con;
		// The index is 100 times the proc plus the output, rounded down. So -100 is the proxy (-1)
		// output 0, -1 is the proxy output 99 and 101 is proc 1 output 1. 200 (proc 2 of two) and
		// -101 (proc -2) give an empty connection.
		foreach (var (index, proc, output) in new[] { (-100, P(proxy), 0), (-1, P(proxy), 99), (101, P(a), 1), (200, IntPtr.Zero, 0), (-101, IntPtr.Zero, 0) })
		{
			Module1.ProcModuleGetConnection(m, &con, index);
			Assert.Equal((proc, output), (*(IntPtr*)&con, ((int*)&con)[1]));
		}
	}

	[Fact]
	public void CollectConnectionsTakesTheProxyThenProcsLastToFirst()
	{
		ProcVirtual* a = Proc(1, 2);
		ProcVirtual* b = Proc(1, 1);
		ProcVirtual* c = Proc(1, 1);
		ProcModule* m = Module(P(a), P(b), P(c));
		// a takes the proxy's output 0, b takes a's output 1 and c takes b's output 0, the last
		// through index 100.
		Join(m, a, -100);
		Join(m, b, 1);
		Join(m, c, 100);
		IntPtr* e = stackalloc IntPtr[32];
		Assert.Equal(3, Module1.ProcModuleCollectConnections(m, (Connection*)e));
		// The entries, in order, should be the proxy with output 0, b with 0 and a with 1, each
		// two IntPtr wide.
		Assert.Equal(new[] { *(IntPtr*)((byte*)m + 700), P(b), P(a) }, new[] { e[0], e[2], e[4] });
		Assert.Equal(new[] { 0, 0, 1, 0 }, new[] { (int)e[1], (int)e[3], (int)e[5], (int)e[6] });
	}

	[Fact]
	public void ShowCodeWindow()
	{
		ProcModule* m = Module();
		Module1.ProcModuleShowCodeWindow(m);
		Assert.True(Module1.GetCodeWindow((gcroot_FormModuleCodeWin*)((byte*)m + 836)).Visible);
	}

	[Fact]
	public void SaveThenLoadKeepsTheName()
	{
		ProcVirtual* a = Proc(1, 1);
		ProcVirtual* b = Proc(1, 1);
		Module1.ProcVirtualSetName(a, Ansi("equalize"));
		StringWriter text = new StringWriter();
		// Writer and reader are passed as GCHandle pointers stored where the stream object would
		// start.
		IntPtr writer = GCHandle.ToIntPtr(GCHandle.Alloc(text));
		Module1.EqualizeHistSave((Proc_equalizeHist*)a, (std.ostream*)&writer);
		IntPtr reader = GCHandle.ToIntPtr(GCHandle.Alloc(new StringReader(text.ToString())));
		Module1.EqualizeHistLoad((Proc_equalizeHist*)b, (std.istream*)&reader);
		Assert.Equal("equalize", new string((sbyte*)b + 4));
		// Loading should restore the name yet leave the proc unmodified.
		Assert.False(Module1.ProcVirtualIsModified(b));
	}

	[Fact]
	public void VideoWriterAppendsTheConnectedFrame()
	{
		string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		ProcVirtual* source = Proc(0, 1);
		Proc_VideoWriter* w = (Proc_VideoWriter*)Proc(1, 0);
		// The parameter block starts at byte 704, and the file name is then copied over its first
		// bytes.
		Module1.InitVideoWriterParam((VideoWriter_Param*)((byte*)w + 704));
		string name = dir + "\\frames.ppm";
		Buffer.MemoryCopy(Ansi(name), (byte*)w + 704, 264, name.Length + 1);
		Join(Module(P(source)), w, 0);
		// With the source output still empty, processing should write nothing, and the file must
		// not exist yet.
		Module1.VideoWriterProcess(w, null);
		string file = Path.Combine(dir, "frames.ppm");
		Assert.False(File.Exists(file));
		// One row of two pixels of type 16. Bytes 1 to 6 come out with each pixel reversed, 3 2 1
		// and 6 5 4, after the P6 header. Two calls append the image twice.
		cv.Mat* frame = Outputs(source)[0] = Mat(1, 2, 16);
		Marshal.Copy(new byte[] { 1, 2, 3, 4, 5, 6 }, 0, *(IntPtr*)((byte*)frame + 16), 6);
		Module1.VideoWriterProcess(w, null);
		Module1.VideoWriterProcess(w, null);
		byte[] image = Encoding.ASCII.GetBytes("P6\n2 1\n255\n").Concat(new byte[] { 3, 2, 1, 6, 5, 4 }).ToArray();
		Assert.Equal(image.Concat(image), File.ReadAllBytes(file));
	}

	[Fact]
	public void ReplaceBackSlashStopsAtTheEndOrAfter1000()
	{
		// Conversion stops at the first NUL, so the backslash after it at byte 4 stays. Of 1001
		// backslashes, only the first 1000 become slashes.
		sbyte* s = Ansi("a\\b\0\\");
		Assert.Equal("a/b", new string(Module1.replaceBackSlash(s)));
		Assert.Equal((sbyte)'\\', s[4]);
		string converted = new string(Module1.replaceBackSlash(Ansi(new string('\\', 1001))));
		Assert.Equal(new string('/', 1000) + "\\", converted);
	}

	[Fact]
	public void ConnectionsEqualOnBothFields()
	{
		// Both start as -1, so equality shows the constructor wrote both halves. The next check
		// changes only the output index; b = 1 then changes the pointer half.
		long a = -1, b = -1;
		Module1.ConnectionCtor((Connection*)&a);
		Module1.ConnectionCtor((Connection*)&b);
		Assert.True(Module1.ConnectionEquals((Connection*)&a, (Connection*)&b));
		((int*)&b)[1] = 1;
		Assert.False(Module1.ConnectionEquals((Connection*)&a, (Connection*)&b));
		b = 1;
		Assert.False(Module1.ConnectionEquals((Connection*)&a, (Connection*)&b));
	}

	[Fact]
	public void ProcThroughPassesTypesAndDestroysItsOutputs()
	{
		ProcVirtual* a = Proc(0, 1);
		ProcThrough* t = (ProcThrough*)Proc(2, 2);
		Join(Module(P(a)), t, 0);
		Outputs(t)[1] = Mat(2, 2, 0);
		// Types 16 and 5 should come back unchanged on the two outputs. Destroying t should then
		// drop its reference on a's output 0 and clear its output 1.
		int* types = stackalloc int[] { 16, 5 };
		int* result = stackalloc int[2];
		Assert.True(Module1.ProcThroughCheckType(t, types, result));
		Assert.Equal((16, 5), (result[0], result[1]));
		Module1.ProcThroughDtor(t);
		Assert.Equal(0, Module1.ProcVirtualRefCount(a, 0));
		Assert.True(Module1.ProcVirtualGetOutput((ProcVirtual*)t, 1) == null);
	}
}
