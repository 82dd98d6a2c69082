/*
 * Gives each native object a size only, so pointer casts and sizeof match the layouts that the
 * calling code reads by offset. Each Proc_ struct is the 700-byte ProcVirtual part followed by its
 * parameter block. That block starts at byte 700 or 704, so a kind's size is that start plus the
 * size of its _Param struct. ProcModule adds its own fields after the same 700 bytes.
 */
using System.Runtime.InteropServices;

// The native objects that Module1 reads at fixed 32-bit byte offsets: each is only its size.
namespace cv
{
	/// <summary>
	/// In the shown code, rows sit at byte 8, cols at 12, the data pointer at 16 and a pointer to
	/// the row step at 44.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 56)] internal struct Mat { }
}

/// <summary>
/// Read as a 4-byte proc pointer followed by a 4-byte output index.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Connection { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct StrToAnsi { }
/// <summary>
/// Four bytes, one pointer-sized handle to a managed Form.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct gcroot_Form { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct gcroot_FormModuleCodeWin { }
/// <summary>
/// Common head of every proc: its name as a C string at byte 4, a modified flag at byte 260 and
/// output Mat pointers from byte 508.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 700)] internal struct ProcVirtual { }
[StructLayout(LayoutKind.Sequential, Size = 700)] internal struct ProcStandardOut { }
[StructLayout(LayoutKind.Sequential, Size = 700)] internal struct ProcThrough { }
/// <summary>
/// After the shared 700 bytes: the input proxy pointer at 700, thirty 4-byte proc slots from 708 to
/// 828, the proc count at 828 and the code window handle at 836.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 840)] internal struct ProcModule { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct bilateralFilter_Param { }
/// <summary>
/// 704 + 24 for bilateralFilter_Param gives 728.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 728)] internal struct Proc_bilateralFilter { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CameraCapture_Param { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CLAHE_Param { }
[StructLayout(LayoutKind.Sequential, Size = 720)] internal struct Proc_CLAHE { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct convertTo_Param { }
[StructLayout(LayoutKind.Sequential, Size = 736)] internal struct Proc_convertTo { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct cvtColor_Param { }
/// <summary>
/// 700 + 8 for cvtColor_Param gives 708.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 708)] internal struct Proc_cvtColor { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct dft_Param { }
[StructLayout(LayoutKind.Sequential, Size = 724)] internal struct Proc_dft { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct divide_Param { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct multiply_Param { }
[StructLayout(LayoutKind.Sequential, Size = 720)] internal struct Proc_divide { }
[StructLayout(LayoutKind.Sequential, Size = 720)] internal struct Proc_multiply { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct fastNlMeans_Param { }
[StructLayout(LayoutKind.Sequential, Size = 716)] internal struct Proc_fastNlMeansDenoising { }
[StructLayout(LayoutKind.Sequential, Size = 112)] internal struct filter5x5_Param { }
[StructLayout(LayoutKind.Sequential, Size = 812)] internal struct Proc_filter5x5 { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct FrameBuffer_Param { }
[StructLayout(LayoutKind.Sequential, Size = 716)] internal struct Proc_FrameBuffer { }
[StructLayout(LayoutKind.Sequential, Size = 264)] internal struct imread_Param { }
[StructLayout(LayoutKind.Sequential, Size = 264)] internal struct VideoFile_Param { }
/// <summary>
/// 700 + 264 for imread_Param gives 964.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 964)] internal struct Proc_imread { }
[StructLayout(LayoutKind.Sequential, Size = 208)] internal struct Mat5x5_Param { }
[StructLayout(LayoutKind.Sequential, Size = 912)] internal struct Proc_Mat5x5 { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct medianBlur_Param { }
[StructLayout(LayoutKind.Sequential, Size = 708)] internal struct Proc_medianBlur { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct resize_Param { }
[StructLayout(LayoutKind.Sequential, Size = 736)] internal struct Proc_resize { }
[StructLayout(LayoutKind.Sequential, Size = 272)] internal struct VideoWriter_Param { }
/// <summary>
/// 704 + 272 for VideoWriter_Param gives 976, the largest kind here.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 976)] internal struct Proc_VideoWriter { }
/// <summary>
/// Kinds whose size is exactly 700 carry no parameter block.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 700)] internal struct Proc_add { }
[StructLayout(LayoutKind.Sequential, Size = 700)] internal struct Proc_equalizeHist { }
[StructLayout(LayoutKind.Sequential, Size = 700)] internal struct Proc_imshow { }
[StructLayout(LayoutKind.Sequential, Size = 700)] internal struct Proc_imwrite { }
[StructLayout(LayoutKind.Sequential, Size = 700)] internal struct Proc_merge { }
[StructLayout(LayoutKind.Sequential, Size = 700)] internal struct Proc_split { }
[StructLayout(LayoutKind.Sequential, Size = 700)] internal struct Proc_subtract { }
