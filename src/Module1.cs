/*
 * Models a graph of image-processing modules kept in raw memory at fixed byte offsets, and draws
 * the wires that link them on a form. Each module's base record holds a name, a modified flag, an
 * optional parameter form, input connections that each point at another module's output, and
 * output matrices with a reference count and a type code for each output. SetInput keeps those
 * counts in step, and the destructor disconnects every input before deleting the outputs. Each
 * kind's CheckType takes the input type codes, where the low three bits are the depth and the bits
 * above are the channel count minus one, and decides whether they are accepted and what the
 * outputs become. A container module holds child modules plus an input proxy and addresses their
 * outputs through packed indexes. The wire routines take a pen color from the depth and a line
 * count from the channels.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

internal static unsafe partial class Module1
{
	[DllImport("libstdc++.so.6", EntryPoint = "_ZdlPvj")]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void delete(void* p, uint size);

	/// <summary>
	/// Allocates raw native memory; the caller zeroes or constructs it, as ProcModuleCtor does
	/// through ProcVirtualCtor.
	/// </summary>
	[DllImport("libstdc++.so.6", EntryPoint = "_Znwj")]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* @new(uint size);

	/// <summary>
	/// Drops the matrix's data but leaves the header in place, so the same header can be filled
	/// again.
	/// </summary>
	[DllImport("libopencv_core.so.406", EntryPoint = "_ZN2cv3Mat7releaseEv")]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void cv_Mat_release(cv.Mat* m);

	/// <summary>
	/// Frees memory that OpenCV allocated itself; used here for a matrix's separately allocated
	/// buffer.
	/// </summary>
	[DllImport("libopencv_core.so.406", EntryPoint = "_ZN2cv8fastFreeEPv", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void cv_fastFree(void* p);

	/// <summary>
	/// Destroys a matrix in place; bit 1 of flags also returns the header memory, which
	/// ProcVirtualDeleteOutput asks for with 1.
	/// </summary>
	internal static void* MatDeletingDtor(cv.Mat* c, uint flags)
	{
		// Release comes first because it still reads the header fields that the next steps free.
		cv_Mat_release(c);
		void* stepBuffer = *(void**)((byte*)c + 44);
		// The pointer at offset 44 is freed only when it does not point at the inline storage at
		// offset 48, which belongs to the header itself.
		if (stepBuffer != (byte*)c + 48)
		{
			cv_fastFree(stepBuffer);
		}
		if ((flags & 1u) != 0u)
		{
			delete(c, (uint)sizeof(cv.Mat));
		}
		return c;
	}

	/// <summary>
	/// Copies the text into unmanaged ANSI memory whose pointer is the first field; every call must
	/// be paired with StrToAnsiDtor.
	/// </summary>
	internal static StrToAnsi* StrToAnsiCtor(StrToAnsi* c, string text)
	{
		*(void**)c = Marshal.StringToHGlobalAnsi(text).ToPointer();
		return c;
	}

	/// <summary>
	/// Frees the memory StrToAnsiCtor allocated, which leaves the pointer in the first field
	/// dangling.
	/// </summary>
	internal static void StrToAnsiDtor(StrToAnsi* c)
	{
		Marshal.FreeHGlobal(new IntPtr(*(void**)c));
	}

	/// <summary>
	/// Rewrites each backslash as a slash in place and returns the same pointer. For example, a
	/// path a\b\c becomes a/b/c.
	/// </summary>
	internal static sbyte* replaceBackSlash(sbyte* s)
	{
		// The scan stops at the terminator or after 1000 bytes, whichever comes first.
		for (int i = 0; i < 1000; i++)
		{
			sbyte ch = s[i];
			if (ch == 0)
			{
				break;
			}
			if (ch == (sbyte)'\\')
			{
				s[i] = (sbyte)'/';
			}
		}
		return s;
	}

	/// <summary>
	/// The first field holds a GCHandle turned into a pointer; turning it back gives the handle,
	/// and its Target is the form.
	/// </summary>
	[SecuritySafeCritical]
	internal static Form GetParamForm(gcroot_Form* c)
	{
		return (Form)((GCHandle)new IntPtr(*(void**)c)).Target;
	}

	/// <summary>
	/// Same handle recovery as GetParamForm, for the code window that ProcModuleCtor stores at
	/// offset 836.
	/// </summary>
	[SecuritySafeCritical]
	internal static Project1.FormModuleCodeWin GetCodeWindow(gcroot_FormModuleCodeWin* c)
	{
		return (Project1.FormModuleCodeWin)((GCHandle)new IntPtr(*(void**)c)).Target;
	}

	/// <summary>
	/// Zeroes the 700 bytes of the base object and sets the input count at offset 252 and the
	/// output count at 256. A parameter form is kept through a GCHandle at offset 244, with the
	/// flag at 248 set so that ProcVirtualToggleParamWindow shows it.
	/// </summary>
	[SecuritySafeCritical]
	internal static ProcVirtual* ProcVirtualCtor(ProcVirtual* c, int inputCount, int outputCount, Form paramForm)
	{
		// Zeroing first leaves the flag at 248 at 0 when no form is given, so ProcVirtualDtor and
		// ProcVirtualToggleParamWindow skip the handle. It also starts the modified flag at 260
		// cleared and every input unconnected.
		for (int i = 0; i < sizeof(ProcVirtual); i++)
		{
			*((byte*)c + i) = 0;
		}
		*(int*)((byte*)c + 252) = inputCount;
		*(int*)((byte*)c + 256) = outputCount;
		// Only a form that is present gets a handle, so each handle allocated here is freed once,
		// in ProcVirtualDtor.
		if (paramForm != null)
		{
			*(void**)((byte*)c + 244) = GCHandle.ToIntPtr(GCHandle.Alloc(paramForm)).ToPointer();
			*((byte*)c + 248) = 1;
		}
		return c;
	}

	/// <summary>
	/// Reads the flag at 260; SetName, AddProc, RemoveProc and MoveProc set it, and ProcVirtualLoad
	/// clears it.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ProcVirtualIsModified(ProcVirtual* c)
	{
		return *((byte*)c + 260) != 0;
	}

	/// <summary>
	/// Runs the base process, then drops the data of every output that is not null, up to the
	/// output count at 256.
	/// </summary>
	internal static void ProcStandardOutProcess(ProcStandardOut* c, cv.Mat** @out)
	{
		ProcVirtualProcess((ProcVirtual*)c, @out);
		int count = *(int*)((byte*)c + 256);
		for (int i = 0; i < count; i++)
		{
			cv.Mat* output = @out[i];
			if (output != null)
			{
				// Only the data goes; the header stays in the out array for later use.
				cv_Mat_release(output);
			}
		}
	}

	/// <summary>
	/// An empty connection has a null module and output 0; ProcVirtualDtor uses one to disconnect
	/// inputs.
	/// </summary>
	internal static Connection* ConnectionCtor(Connection* c)
	{
		*(int*)c = 0;
		*(int*)((byte*)c + 4) = 0;
		return c;
	}

	/// <summary>
	/// Returns null for an index at or past the output count, and otherwise the stored pointer,
	/// which may itself be null.
	/// </summary>
	internal static cv.Mat* ProcVirtualGetOutput(ProcVirtual* c, int index)
	{
		if (index >= *(int*)((byte*)c + 256))
		{
			return null;
		}
		return ((cv.Mat**)((byte*)c + 508))[index];
	}

	/// <summary>
	/// Destroys the output and frees its header, then clears the slot.
	/// </summary>
	internal static void ProcVirtualDeleteOutput(ProcVirtual* c, int index)
	{
		cv.Mat** outputs = (cv.Mat**)((byte*)c + 508);
		cv.Mat* output = outputs[index];
		if (output != null)
		{
			MatDeletingDtor(output, 1u);
		}
		// Clearing the slot means a later GetOutput returns null and a second delete of the same
		// index does nothing.
		outputs[index] = null;
	}

	/// <summary>
	/// Counts how many inputs anywhere are connected to this output; SetInput keeps it current.
	/// </summary>
	internal static void ProcVirtualAddRef(ProcVirtual* c, int index)
	{
		((int*)((byte*)c + 572))[index] += 1;
	}

	internal static void ProcVirtualRelease(ProcVirtual* c, int index)
	{
		((int*)((byte*)c + 572))[index] -= 1;
	}

	/// <summary>
	/// ProcModuleAppendConnections treats a count above 0 as an output in use.
	/// </summary>
	internal static int ProcVirtualRefCount(ProcVirtual* c, int index)
	{
		return ((int*)((byte*)c + 572))[index];
	}

	/// <summary>
	/// Stores the type that ProcModuleCheckType later copies out for this output.
	/// </summary>
	internal static void ProcVirtualSetOutputType(ProcVirtual* c, int index, int ctype)
	{
		((int*)((byte*)c + 636))[index] = ctype;
	}

	/// <summary>
	/// Input connections live at offset 264, one 8-byte Connection an input. The output the input
	/// used before is released and the new source output gains a reference.
	/// </summary>
	internal static void ProcVirtualSetInput(ProcVirtual* c, int index, Connection* source)
	{
		Connection* input = (Connection*)((byte*)c + 264 + index * 8);
		// The old source is released before the new one is copied in. Reconnecting to the same
		// output therefore leaves its count unchanged: it goes down by one, then up by one.
		if (*(void**)input != null)
		{
			ProcVirtualRelease(*(ProcVirtual**)input, *(int*)((byte*)input + 4));
		}
		*(void**)input = *(void**)source;
		*(int*)((byte*)input + 4) = *(int*)((byte*)source + 4);
		// An empty source adds no reference, which is how ProcVirtualDtor disconnects.
		if (*(void**)source != null)
		{
			ProcVirtualAddRef(*(ProcVirtual**)source, *(int*)((byte*)source + 4));
		}
	}

	/// <summary>
	/// Disconnects each input, which releases its source, deletes every output and frees the
	/// handle of the parameter form.
	/// </summary>
	[SecuritySafeCritical]
	internal static void ProcVirtualDtor(ProcVirtual* c)
	{
		// A zeroed connection, so each SetInput below only releases the earlier source.
		Connection none;
		ConnectionCtor(&none);
		// Inputs are disconnected before outputs are deleted, so the counts on other modules drop
		// even when this module's own outputs go first elsewhere.
		for (int i = 0; i < *(int*)((byte*)c + 252); i++)
		{
			ProcVirtualSetInput(c, i, &none);
		}
		for (int i = 0; i < *(int*)((byte*)c + 256); i++)
		{
			ProcVirtualDeleteOutput(c, i);
		}
		// The flag shows that a handle was allocated; without it, offset 244 is left alone.
		if (*((byte*)c + 248) != 0)
		{
			((GCHandle)new IntPtr(*(void**)((byte*)c + 244))).Free();
		}
	}

	/// <summary>
	/// The base kind accepts no input types and writes no output type.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ProcVirtualCheckType(ProcVirtual* c, int* inType, int* outType)
	{
		return false;
	}

	/// <summary>
	/// Flips the form between shown and hidden; a module without a form does nothing.
	/// </summary>
	internal static void ProcVirtualToggleParamWindow(ProcVirtual* c)
	{
		if (*((byte*)c + 248) != 0)
		{
			gcroot_Form* paramForm = (gcroot_Form*)((byte*)c + 244);
			if (!GetParamForm(paramForm).Visible)
			{
				GetParamForm(paramForm).Show();
			}
			else
			{
				GetParamForm(paramForm).Hide();
			}
		}
	}

	/// <summary>
	/// The base kind reports 1 and does no work of its own.
	/// </summary>
	internal static int ProcVirtualInitialize(ProcVirtual* c)
	{
		return 1;
	}

	/// <summary>
	/// Does nothing in the base kind; ProcStandardOutProcess and VideoWriterProcess call it first.
	/// </summary>
	internal static void ProcVirtualProcess(ProcVirtual* c, cv.Mat** @out)
	{
	}

	/// <summary>
	/// Copies bytes up to and including the terminator into the name field at offset 4, then marks
	/// the module modified.
	/// </summary>
	internal static void ProcVirtualSetName(ProcVirtual* c, sbyte* name)
	{
		sbyte* dest = (sbyte*)((byte*)c + 4);
		sbyte ch;
		// The do-while copies the terminator too, so the copied name is always terminated.
		do
		{
			ch = *name;
			*dest = ch;
			name++;
			dest++;
		} while (ch != 0);
		*((byte*)c + 260) = 1;
	}

	/// <summary>
	/// Writes the name as one line of the stream, whose first pointer is a GCHandle of a TextWriter.
	/// </summary>
	[SecuritySafeCritical]
	internal static void ProcVirtualSave(ProcVirtual* c, std.ostream* stream)
	{
		// The stream's first pointer field is turned back into a GCHandle, whose target is the
		// writer.
		TextWriter writer = (TextWriter)((GCHandle)new IntPtr(*(void**)stream)).Target;
		writer.WriteLine(new string((sbyte*)c + 4));
	}

	/// <summary>
	/// Reads one line as the name. Setting the name marks the module modified, so the flag is
	/// cleared afterwards: a module just loaded is unmodified.
	/// </summary>
	[SecuritySafeCritical]
	internal static void ProcVirtualLoad(ProcVirtual* c, std.istream* stream)
	{
		TextReader reader = (TextReader)((GCHandle)new IntPtr(*(void**)stream)).Target;
		StrToAnsi name;
		// ReadLine's text is copied into unmanaged memory, set as the name, and freed right after,
		// since SetName keeps its own copy.
		StrToAnsiCtor(&name, reader.ReadLine());
		ProcVirtualSetName(c, *(sbyte**)&name);
		StrToAnsiDtor(&name);
		*((byte*)c + 260) = 0;
	}

	/// <summary>
	/// Two connections are equal when both the module field and the output index match.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ConnectionEquals(Connection* c, Connection* con)
	{
		return *(int*)c == *(int*)con && *(int*)((byte*)c + 4) == *(int*)((byte*)con + 4);
	}

	/// <summary>
	/// Draws cn parallel lines from start to end, about 3 pixels apart and centred on the line
	/// between the points. The color comes from depth 0 to 6, and any other depth is gray.
	/// </summary>
	internal static void WireN(Graphics g, int depth, int cn, int SX, int SY, int EX, int EY)
	{
		Pen pen;
		int dx = SX - EX;
		int dy = SY - EY;
		// The +1 keeps the length at least 1, so equal points give steps of 0 instead of a
		// division by zero.
		int length = (int)(Math.Sqrt(dy * dy + dx * dx) + 1d);
		// The step is perpendicular to the wire. For example, from (0,0) to (100,0): dx is -100
		// and length is 101, so stepY is -300/101 = -2 and stepX is 0.
		int stepY = dx * 3 / length;
		int stepX = dy * -3 / length;
		switch (depth)
		{
		case 0:
			pen = new Pen(Color.Blue, 1f);
			break;
		case 1:
			pen = new Pen(Color.Purple, 1f);
			break;
		case 2:
			pen = new Pen(Color.Green, 1f);
			break;
		case 3:
			pen = new Pen(Color.YellowGreen, 1f);
			break;
		case 4:
			pen = new Pen(Color.Lime, 1f);
			break;
		case 5:
			pen = new Pen(Color.Orange, 1f);
			break;
		case 6:
			pen = new Pen(Color.Red, 1f);
			break;
		default:
			pen = new Pen(Color.Gray, 1f);
			break;
		}
		if (0 < cn)
		{
			// Half the lines are shifted back first so the group sits around the centre.
			// Continuing the example with cn 3: half is 1 and y1 is 2, so the lines fall at y 2, 0
			// and -2.
			int half = cn / 2;
			int offsetX = half * stepX;
			int offsetY = half * stepY;
			int x1 = SX - offsetX;
			int y1 = SY - offsetY;
			int x2 = EX - offsetX;
			int y2 = EY - offsetY;
			for (int line = cn; line > 0; line--)
			{
				g.DrawLine(pen, x1, y1, x2, y2);
				x2 += stepX;
				x1 += stepX;
				y2 += stepY;
				y1 += stepY;
			}
		}
		// Each call makes its own pen, so it is disposed here.
		pen.Dispose();
	}

	internal static void StraightWire(int startX, int startY, int endX, int endY, Graphics g, int clType)
	{
		// A negative type becomes 7: depth 7 draws gray, and channel bits 0 give a single line.
		// Type 16, for example, draws 3 blue lines.
		int type = clType >= 0 ? clType : 7;
		WireN(g, type & 7, (type >> 3 & 511) + 1, startX, startY, endX, endY);
	}

	/// <summary>
	/// Draws down from the start to a level 60 below the end, across, and back up to the end.
	/// </summary>
	internal static void CrankTopWire(int startX, int startY, int endX, int endY, Graphics g, int clType)
	{
		int midY = endY + 60;
		int type = clType >= 0 ? clType : 7;
		WireN(g, type & 7, (type >> 3 & 511) + 1, startX, startY, startX, midY);
		WireN(g, type & 7, (type >> 3 & 511) + 1, startX, midY, endX, midY);
		WireN(g, type & 7, (type >> 3 & 511) + 1, endX, midY, endX, endY);
	}

	/// <summary>
	/// Like CrankTopWire, but the horizontal run sits 60 above the end.
	/// </summary>
	internal static void CrankBottomWire(int startX, int startY, int endX, int endY, Graphics g, int clType)
	{
		int midY = endY - 60;
		int type = clType >= 0 ? clType : 7;
		WireN(g, type & 7, (type >> 3 & 511) + 1, startX, startY, startX, midY);
		WireN(g, type & 7, (type >> 3 & 511) + 1, startX, midY, endX, midY);
		WireN(g, type & 7, (type >> 3 & 511) + 1, endX, midY, endX, endY);
	}

	/// <summary>
	/// The horizontal run passes 60 below the lower of the two points, so it goes under both.
	/// </summary>
	internal static void UnderWire(int startX, int startY, int endX, int endY, Graphics g, int clType)
	{
		int bottom = startY <= endY ? endY : startY;
		int midY = bottom + 60;
		int type = clType >= 0 ? clType : 7;
		WireN(g, type & 7, (type >> 3 & 511) + 1, startX, startY, startX, midY);
		WireN(g, type & 7, (type >> 3 & 511) + 1, startX, midY, endX, midY);
		WireN(g, type & 7, (type >> 3 & 511) + 1, endX, midY, endX, endY);
	}

	/// <summary>
	/// Leaves the start going left by 10 pixels and enters the end from 10 pixels to its right. The
	/// middle is routed according to where the end lies.
	/// </summary>
	internal static void AutoWire(int startX, int startY, int endX, int endY, Graphics g, int clType)
	{
		int type = clType >= 0 ? clType : 7;
		WireN(g, type & 7, (type >> 3 & 511) + 1, startX, startY, startX - 10, startY);
		// When the end stub lies left of the start stub, a direct line joins them. For example,
		// start x 200 and end x 150 give 160 <= 190.
		if (endX + 10 <= startX - 10)
		{
			WireN(g, type & 7, (type >> 3 & 511) + 1, startX - 10, startY, endX + 10, endY);
		}
		else
		{
			// Otherwise, a vertical gap of 110 or more picks a crank, which puts the run between
			// the two levels. A smaller gap draws a direct line while the end is within 106 to the
			// right of the start, and goes under both points beyond that.
			int deltaY = endY - startY;
			if (deltaY >= 110)
			{
				CrankBottomWire(startX - 10, startY, endX + 10, endY, g, clType);
			}
			else if (deltaY <= -110)
			{
				CrankTopWire(startX - 10, startY, endX + 10, endY, g, clType);
			}
			else if (endX <= startX + 106)
			{
				WireN(g, type & 7, (type >> 3 & 511) + 1, startX - 10, startY, endX + 10, endY);
			}
			else
			{
				UnderWire(startX - 10, startY, endX + 10, endY, g, clType);
			}
		}
		WireN(g, type & 7, (type >> 3 & 511) + 1, endX + 10, endY, endX, endY);
	}

	/// <summary>
	/// Both inputs must be connected and have equal types; the output gets the same type.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AddCheckType(Proc_add* c, int* intype, int* outType)
	{
		int type = intype[0];
		if (type >= 0 && type == intype[1])
		{
			*outType = type;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sets the defaults of the four fields at offsets 0, 4, 8 and 16.
	/// </summary>
	internal static bilateralFilter_Param* InitBilateralFilterParam(bilateralFilter_Param* c)
	{
		*(int*)c = 5;
		*(int*)((byte*)c + 4) = 0;
		*(double*)((byte*)c + 8) = 50d;
		*(double*)((byte*)c + 16) = 50d;
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool BilateralFilterCheckType(Proc_bilateralFilter* c, int* intype, int* outType)
	{
		int type = *intype;
		// Accepts depths 0, 1 and 5 with 1 or 3 channels. Type 21, for example, has depth 5 and
		// channel bits 2, so 3 channels. Output equals input.
		switch (type)
		{
		case 0:
		case 1:
		case 5:
		case 16:
		case 17:
		case 21:
			*outType = type;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Zeroes both int fields.
	/// </summary>
	internal static CameraCapture_Param* InitCameraCaptureParam(CameraCapture_Param* c)
	{
		*(int*)c = 0;
		*(int*)((byte*)c + 4) = 0;
		return c;
	}

	/// <summary>
	/// Sets a double at 0 and two ints at 8 and 12 to their defaults.
	/// </summary>
	internal static CLAHE_Param* InitCLAHEParam(CLAHE_Param* c)
	{
		*(double*)c = 40d;
		*(int*)((byte*)c + 8) = 8;
		*(int*)((byte*)c + 12) = 8;
		return c;
	}

	/// <summary>
	/// Only type 0 is accepted: depth 0, one channel.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CLAHECheckType(Proc_CLAHE* c, int* intype, int* outType)
	{
		if (*intype != 0)
		{
			return false;
		}
		*outType = 0;
		return true;
	}

	/// <summary>
	/// The int at 24 starts at -1.
	/// </summary>
	internal static convertTo_Param* InitConvertToParam(convertTo_Param* c)
	{
		*(double*)c = 255d;
		*(double*)((byte*)c + 8) = 255d;
		*(double*)((byte*)c + 16) = 0d;
		*(int*)((byte*)c + 24) = -1;
		*(int*)((byte*)c + 28) = 0;
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ConvertToCheckType(Proc_convertTo* c, int* intype, int* outType)
	{
		int type = *intype;
		// Depth 7 is rejected. The output keeps the input channel bits and takes its depth from
		// the parameter at offset 728, or keeps the input depth when that parameter is negative.
		if ((type & 7) == 7)
		{
			return false;
		}
		// For example, input 16 (channel bits 2, depth 0) with a value of 5 here gives 2*8 + 5 =
		// 21. A value of -1 keeps 16.
		int rtype = *(int*)((byte*)c + 728);
		*outType = (type >> 3 & 511) * 8 + ((rtype < 0 ? type : rtype) & 7);
		return true;
	}

	/// <summary>
	/// Sets the int at 0 and clears the int at 4.
	/// </summary>
	internal static cvtColor_Param* InitCvtColorParam(cvtColor_Param* c)
	{
		*(int*)c = 36;
		*(int*)((byte*)c + 4) = 0;
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CvtColorCheckType(Proc_cvtColor* c, int* intype, int* outType)
	{
		int type = *intype;
		// Only the depth is checked (0, 2 or 5), so any channel count passes unchanged.
		switch (type & 7)
		{
		case 0:
		case 2:
		case 5:
			*outType = type;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Zeroes all six int fields.
	/// </summary>
	internal static dft_Param* InitDftParam(dft_Param* c)
	{
		*(int*)c = 0;
		*(int*)((byte*)c + 4) = 0;
		*(int*)((byte*)c + 8) = 0;
		*(int*)((byte*)c + 12) = 0;
		*(int*)((byte*)c + 16) = 0;
		*(int*)((byte*)c + 20) = 0;
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool DftCheckType(Proc_dft* c, int* intype, int* outType)
	{
		int type = *intype;
		if (type < 0)
		{
			return false;
		}
		int depth = type & 7;
		int channels = (type >> 3 & 511) + 1;
		// A nonzero int at 708 forces 2 output channels, and a nonzero int at 712 forces 1; the
		// second wins when both are set.
		if (*(int*)((byte*)c + 708) != 0)
		{
			channels = 2;
		}
		if (*(int*)((byte*)c + 712) != 0)
		{
			channels = 1;
		}
		// Only depths 5 and 6 pass. For example, type 5 with the 708 flag gives 2*8 + 5 - 8 = 13.
		switch (depth)
		{
		case 5:
		case 6:
			*outType = channels * 8 + (depth & 7) - 8;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both doubles start at 255.
	/// </summary>
	internal static divide_Param* InitDivideParam(divide_Param* c)
	{
		*(double*)c = 255d;
		*(double*)((byte*)c + 8) = 255d;
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool DivideCheckType(Proc_divide* c, int* intype, int* outType)
	{
		int type = intype[0];
		if (type >= 0 && type == intype[1])
		{
			*outType = type;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only type 0 is accepted, and the output is type 0 too.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EqualizeHistCheckType(Proc_equalizeHist* c, int* intype, int* outType)
	{
		if (*intype != 0)
		{
			return false;
		}
		*outType = 0;
		return true;
	}

	/// <summary>
	/// Saves through the base and always returns 0.
	/// </summary>
	internal static int EqualizeHistSave(Proc_equalizeHist* c, std.ostream* stream)
	{
		ProcVirtualSave((ProcVirtual*)c, stream);
		return 0;
	}

	/// <summary>
	/// Loads through the base and always returns 0.
	/// </summary>
	internal static int EqualizeHistLoad(Proc_equalizeHist* c, std.istream* stream)
	{
		ProcVirtualLoad((ProcVirtual*)c, stream);
		return 0;
	}

	/// <summary>
	/// Sets a float at 0 and ints at 4, 8 and 12 to their defaults.
	/// </summary>
	internal static fastNlMeans_Param* InitFastNlMeansParam(fastNlMeans_Param* c)
	{
		*(float*)c = 3f;
		*(int*)((byte*)c + 4) = 7;
		*(int*)((byte*)c + 8) = 21;
		*(int*)((byte*)c + 12) = 0;
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool FastNlMeansDenoisingCheckType(Proc_fastNlMeansDenoising* c, int* intype, int* outType)
	{
		int type = *intype;
		// Accepts depth 0 with 1, 2 or 3 channels, and passes the type through.
		switch (type)
		{
		case 0:
		case 8:
		case 16:
			*outType = type;
			return true;
		}
		return false;
	}

	/// <summary>
	/// The int at 0 starts at -1 and the 25 floats from offset 8 are zeroed. The float at 108,
	/// right after them, is set to 1.
	/// </summary>
	internal static filter5x5_Param* InitFilter5x5Param(filter5x5_Param* c)
	{
		*(int*)c = -1;
		float* kernel = (float*)((byte*)c + 8);
		for (int i = 0; i < 25; i++)
		{
			kernel[i] = 0f;
		}
		*(float*)((byte*)c + 108) = 1f;
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool Filter5x5CheckType(Proc_filter5x5* c, int* intype, int* outType)
	{
		int type = *intype;
		if (type < 0)
		{
			return false;
		}
		if ((type & 7) == 7)
		{
			return false;
		}
		*outType = type;
		return true;
	}

	/// <summary>
	/// Sets the first two ints to defaults and zeroes the next two.
	/// </summary>
	internal static FrameBuffer_Param* InitFrameBufferParam(FrameBuffer_Param* c)
	{
		*(int*)c = 150;
		*(int*)((byte*)c + 4) = 100;
		*(int*)((byte*)c + 8) = 0;
		*(int*)((byte*)c + 12) = 0;
		return c;
	}

	/// <summary>
	/// The output type is read from offset 708 whatever the input is.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool FrameBufferCheckType(Proc_FrameBuffer* c, int* intype, int* outType)
	{
		*outType = *(int*)((byte*)c + 708);
		return true;
	}

	/// <summary>
	/// The first byte becomes a terminator and the int at 260 starts at -1.
	/// </summary>
	internal static imread_Param* InitImreadParam(imread_Param* c)
	{
		*(sbyte*)c = 0;
		*(int*)((byte*)c + 260) = -1;
		return c;
	}

	/// <summary>
	/// Uses the shared standard-out processing unchanged.
	/// </summary>
	internal static void ImreadProcess(Proc_imread* c, cv.Mat** @out)
	{
		ProcStandardOutProcess((ProcStandardOut*)c, @out);
	}

	/// <summary>
	/// Any connected input is accepted, and no output type is written.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ImshowCheckType(Proc_imshow* c, int* intype, int* outType)
	{
		return *intype >= 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ImwriteCheckType(Proc_imwrite* c, int* intype, int* outType)
	{
		return *intype >= 0;
	}

	/// <summary>
	/// The int at 0 is cleared and the 25 doubles from offset 8 are zeroed.
	/// </summary>
	internal static Mat5x5_Param* InitMat5x5Param(Mat5x5_Param* c)
	{
		*(int*)c = 0;
		double* values = (double*)((byte*)c + 8);
		for (int i = 0; i < 25; i++)
		{
			values[i] = 0d;
		}
		return c;
	}

	/// <summary>
	/// Output is a single channel whose depth is the low three bits of the int at 704.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool Mat5x5CheckType(Proc_Mat5x5* c, int* intype, int* outType)
	{
		*outType = *(int*)((byte*)c + 704) & 7;
		return true;
	}

	/// <summary>
	/// The first int starts at 3 and the second at 0.
	/// </summary>
	internal static medianBlur_Param* InitMedianBlurParam(medianBlur_Param* c)
	{
		*(int*)c = 3;
		*(int*)((byte*)c + 4) = 0;
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool MedianBlurCheckType(Proc_medianBlur* c, int* intype, int* outType)
	{
		int type = *intype;
		// Accepts depths 0, 2 and 5 with 1, 3 or 4 channels; type 24, for example, is depth 0 with
		// 4 channels.
		switch (type)
		{
		case 0:
		case 2:
		case 5:
		case 16:
		case 18:
		case 21:
		case 24:
		case 26:
		case 29:
			*outType = type;
			return true;
		}
		return false;
	}

	/// <summary>
	/// The first input must be connected and sets the depth, and the channels of all connected
	/// inputs add up.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool MergeCheckType(Proc_merge* c, int* intype, int* outType)
	{
		int first = intype[0];
		if (first < 0)
		{
			return false;
		}
		int depth = first & 7;
		int channels = (first >> 3 & 511) + 1;
		int inputCount = *(int*)((byte*)c + 252);
		// For example, inputs 0 and 16 give 1 + 2 + 1 = 4 channels, so the output is 4*8 + 0 - 8 =
		// 24. A connected input with another depth fails the check.
		for (int i = 1; i < inputCount; i++)
		{
			int type = intype[i];
			if (type >= 0 && (type & 7) != depth)
			{
				return false;
			}
			// An unconnected input, whose type is negative, adds no channels.
			if (type >= 0)
			{
				channels = (type >> 3 & 511) + channels + 1;
			}
		}
		*outType = channels * 8 + (depth & 7) - 8;
		return true;
	}

	/// <summary>
	/// Both doubles start at 255.
	/// </summary>
	internal static multiply_Param* InitMultiplyParam(multiply_Param* c)
	{
		*(double*)c = 255d;
		*(double*)((byte*)c + 8) = 255d;
		return c;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool MultiplyCheckType(Proc_multiply* c, int* intype, int* outType)
	{
		int type = intype[0];
		if (type >= 0 && type == intype[1])
		{
			*outType = type;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both doubles at 8 and 16 start at 1; every int field is zeroed.
	/// </summary>
	internal static resize_Param* InitResizeParam(resize_Param* c)
	{
		*(int*)c = 0;
		*(int*)((byte*)c + 4) = 0;
		*(double*)((byte*)c + 8) = 1d;
		*(double*)((byte*)c + 16) = 1d;
		*(int*)((byte*)c + 24) = 0;
		*(int*)((byte*)c + 28) = 0;
		return c;
	}

	/// <summary>
	/// Any type whose depth is not 7 passes unchanged; a negative type has depth bits 7 and so
	/// fails.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ResizeCheckType(Proc_resize* c, int* intype, int* outType)
	{
		int type = *intype;
		if ((type & 7) == 7)
		{
			return false;
		}
		*outType = type;
		return true;
	}

	/// <summary>
	/// Writes one single-channel type for each output. Outputs past the input's channel count get
	/// type 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SplitCheckType(Proc_split* c, int* intype, int* outType)
	{
		int type = *intype;
		if (type < 0)
		{
			return false;
		}
		int channels = (type >> 3 & 511) + 1;
		int depth = type & 7;
		// The input must have no more channels than this module has outputs.
		if (channels > *(int*)((byte*)c + 256))
		{
			return false;
		}
		// For example, type 21 with 4 outputs gives 5, 5, 5 and 0.
		for (int i = 0; i < channels; i++)
		{
			outType[i] = depth & 7;
		}
		for (int i = channels; i < *(int*)((byte*)c + 256); i++)
		{
			outType[i] = 0;
		}
		return true;
	}

	/// <summary>
	/// Both inputs must be connected and have the same type.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SubtractCheckType(Proc_subtract* c, int* intype, int* outType)
	{
		int type = intype[0];
		if (type >= 0 && type == intype[1])
		{
			*outType = type;
			return true;
		}
		return false;
	}

	/// <summary>
	/// The first byte is a terminator and the int at 260 starts at 0.
	/// </summary>
	internal static VideoFile_Param* InitVideoFileParam(VideoFile_Param* c)
	{
		*(sbyte*)c = 0;
		*(int*)((byte*)c + 260) = 0;
		return c;
	}

	/// <summary>
	/// Also sets the double at 264.
	/// </summary>
	internal static VideoWriter_Param* InitVideoWriterParam(VideoWriter_Param* c)
	{
		*(sbyte*)c = 0;
		*(int*)((byte*)c + 260) = -1;
		*(double*)((byte*)c + 264) = 29.97;
		return c;
	}

	/// <summary>
	/// Only type 16 is accepted: depth 0 with 3 channels.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool VideoWriterCheckType(Proc_VideoWriter* c, int* intype, int* outType)
	{
		return *intype == 16;
	}

	/// <summary>
	/// Appends the frame at the output that input 0 is connected to, to the file named in the
	/// parameter at offset 704. No source or no frame writes nothing.
	/// </summary>
	internal static void VideoWriterWriteFrame(Proc_VideoWriter* c)
	{
		// Input 0's connection holds the source module at 264 and its output index at 268.
		ProcVirtual* source = *(ProcVirtual**)((byte*)c + 264);
		if (source == null)
		{
			return;
		}
		cv.Mat* frame = ProcVirtualGetOutput(source, *(int*)((byte*)c + 268));
		if (frame != null)
		{
			// The file name is rewritten in place with slashes before it is passed on.
			cv.VideoWriter.Append(new string(replaceBackSlash((sbyte*)c + 704)), frame);
		}
	}

	/// <summary>
	/// The base process runs before the frame is written.
	/// </summary>
	internal static void VideoWriterProcess(Proc_VideoWriter* c, cv.Mat** @out)
	{
		ProcVirtualProcess((ProcVirtual*)c, @out);
		VideoWriterWriteFrame(c);
	}

	/// <summary>
	/// The module's inputs are the outputs of an input proxy at offset 700, a ProcThrough that
	/// ProcModuleGetConnection reaches with -100 to -1. The code window is kept through a GCHandle
	/// at offset 836.
	/// </summary>
	[SecuritySafeCritical]
	internal static ProcModule* ProcModuleCtor(ProcModule* c, int inputCount, int outputCount)
	{
		// The proxy gets inputCount outputs, one for each module input. It is allocated with @new
		// at the size of ProcThrough.
		ProcVirtualCtor((ProcVirtual*)c, inputCount, outputCount, null);
		*(void**)((byte*)c + 700) = ProcVirtualCtor((ProcVirtual*)@new((uint)sizeof(ProcThrough)), inputCount, inputCount, null);
		*(int*)((byte*)c + 828) = 0;
		*(void**)((byte*)c + 836) = GCHandle.ToIntPtr(GCHandle.Alloc(new Project1.FormModuleCodeWin())).ToPointer();
		return c;
	}

	/// <summary>
	/// Up to 30 modules are held from offset 708, with their count at 828; a module past that is
	/// not added.
	/// </summary>
	internal static void ProcModuleAddProc(ProcModule* c, ProcVirtual* proc)
	{
		// Adding a module marks this module modified.
		int count = *(int*)((byte*)c + 828);
		if (count < 30)
		{
			((ProcVirtual**)((byte*)c + 708))[count] = proc;
			*(int*)((byte*)c + 828) = count + 1;
			*((byte*)c + 260) = 1;
		}
	}

	/// <summary>
	/// Destroys and frees the module at the index and moves the later ones down. An index out of
	/// range, such as -1 on an empty module, changes nothing.
	/// </summary>
	internal static void ProcModuleRemoveProc(ProcModule* c, int index)
	{
		int count = *(int*)((byte*)c + 828);
		if (index >= 0 && index < count)
		{
			ProcVirtual** procs = (ProcVirtual**)((byte*)c + 708);
			// The child is destroyed before its memory is freed, which disconnects its inputs and
			// deletes its outputs.
			ProcVirtualDtor(procs[index]);
			delete(procs[index], (uint)sizeof(ProcVirtual));
			// Shifting left keeps the list packed, with no gaps below the count.
			for (int i = index; i < count - 1; i++)
			{
				procs[i] = procs[i + 1];
			}
			*(int*)((byte*)c + 828) = count - 1;
			*((byte*)c + 260) = 1;
		}
	}

	/// <summary>
	/// Output types come from those stored by ProcVirtualSetOutputType, not from the inputs.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ProcModuleCheckType(ProcModule* c, int* inType, int* outType)
	{
		int* outputTypes = (int*)((byte*)c + 636);
		for (int i = 0; i < *(int*)((byte*)c + 256); i++)
		{
			outType[i] = outputTypes[i];
		}
		return true;
	}

	/// <summary>
	/// Removes the last module; with no modules the index is -1, and nothing happens.
	/// </summary>
	internal static void ProcModuleRemoveLastProc(ProcModule* c)
	{
		ProcModuleRemoveProc(c, *(int*)((byte*)c + 828) - 1);
	}

	/// <summary>
	/// Takes the module out at from, then opens a slot at to. For example, [A,B,C,D] moved from 0
	/// to 2 becomes [B,C,A,D].
	/// </summary>
	internal static void ProcModuleMoveProc(ProcModule* c, int from, int to)
	{
		int count = *(int*)((byte*)c + 828);
		if (from < count && from >= 0 && to < count && to >= 0)
		{
			ProcVirtual** procs = (ProcVirtual**)((byte*)c + 708);
			ProcVirtual* moved = procs[from];
			for (int i = from; i < count - 1; i++)
			{
				procs[i] = procs[i + 1];
			}
			for (int i = count - 1; i > to; i--)
			{
				procs[i] = procs[i - 1];
			}
			procs[to] = moved;
			*((byte*)c + 260) = 1;
		}
	}

	/// <summary>
	/// Decodes a packed index. From -100 to -1 it selects proxy output index+100. At 0 or above it
	/// selects module index/100 and output index%100; for example, 205 gives module 2, output 5.
	/// </summary>
	internal static Connection* ProcModuleGetConnection(ProcModule* c, Connection* result, int index)
	{
		*(int*)((byte*)result + 4) = 0;
		*(void**)result = null;
		// An index below -100, or a module index past the count, leaves the result null with
		// output 0.
		if (index >= -100)
		{
			if (index < 0)
			{
				*(void**)result = *(void**)((byte*)c + 700);
				*(int*)((byte*)result + 4) = index + 100;
			}
			else
			{
				int procIndex = index / 100;
				if (procIndex < *(int*)((byte*)c + 828))
				{
					*(void**)result = ((void**)((byte*)c + 708))[procIndex];
					*(int*)((byte*)result + 4) = index - procIndex * 100;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Appends a connection for each output of proc that something uses, after the entries
	/// already in con up to the first one with no module, and returns how many it appended.
	/// </summary>
	internal static int ProcModuleAppendConnections(ProcModule* c, ProcVirtual* proc, Connection* con)
	{
		// The first null module marks where the earlier entries end.
		int next = 0;
		while (*(void**)((byte*)con + next * 8) != null)
		{
			next++;
		}
		int added = 0;
		for (int i = 0; i < *(int*)((byte*)proc + 256); i++)
		{
			if (ProcVirtualRefCount(proc, i) > 0)
			{
				*(void**)((byte*)con + (next + added) * 8) = proc;
				*(int*)((byte*)con + (next + added) * 8 + 4) = i;
				added++;
			}
		}
		return added;
	}

	/// <summary>
	/// Clears 16 entries, then appends the used proxy outputs and each module's used outputs from
	/// the last module to the first. It returns the total appended.
	/// </summary>
	internal static int ProcModuleCollectConnections(ProcModule* c, Connection* con)
	{
		for (int i = 0; i < 16; i++)
		{
			*(void**)((byte*)con + i * 8) = null;
		}
		int total = ProcModuleAppendConnections(c, *(ProcVirtual**)((byte*)c + 700), con);
		ProcVirtual** procs = (ProcVirtual**)((byte*)c + 708);
		for (int i = *(int*)((byte*)c + 828) - 1; i >= 0; i--)
		{
			total = ProcModuleAppendConnections(c, procs[i], con) + total;
		}
		return total;
	}

	internal static void ProcModuleShowCodeWindow(ProcModule* c)
	{
		gcroot_FormModuleCodeWin* codeWindow = (gcroot_FormModuleCodeWin*)((byte*)c + 836);
		// BringToFront raises the window even when it is already shown.
		GetCodeWindow(codeWindow).Show();
		GetCodeWindow(codeWindow).BringToFront();
	}

	/// <summary>
	/// Uses the base destructor unchanged.
	/// </summary>
	internal static void ProcThroughDtor(ProcThrough* c)
	{
		ProcVirtualDtor((ProcVirtual*)c);
	}

	/// <summary>
	/// Each output takes the type of the input at the same position, up to the output count.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ProcThroughCheckType(ProcThrough* c, int* inType, int* outType)
	{
		for (int i = 0; i < *(int*)((byte*)c + 256); i++)
		{
			outType[i] = inType[i];
		}
		return true;
	}

	/// <summary>
	/// Does no work.
	/// </summary>
	internal static void ProcThroughProcess(ProcThrough* c, cv.Mat** @in, cv.Mat** @out)
	{
	}
}
