/*
 * Checks each kind's type rule and its parameter defaults on shared scratch memory. One 1000-byte
 * proc, C, with two inputs and three outputs, is cast to every Proc_ kind in turn. Each test
 * therefore writes only the parameter fields the rule under test reads, at C plus the block start
 * plus the field offset. Types fills In and resets all sixteen Out entries, and R reads only
 * Out[0]. Type codes follow OpenCV: depth plus 8 times (channels - 1), so 21 is depth 5 with three
 * channels. The statics are shared, and xUnit runs the tests of one class one at a time.
 */
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class TypeRules
{
	/// <summary>
	/// Filler for Out, far from any type code used here, so an entry no rule wrote stands out.
	/// </summary>
	const int No = -1000;
	static readonly byte* C = (byte*)Module1.ProcVirtualCtor((ProcVirtual*)Module1.@new(1000), 2, 3, null);
	/// <summary>
	/// 64 bytes each, room for sixteen ints.
	/// </summary>
	static readonly int* In = (int*)Marshal.AllocHGlobal(64), Out = (int*)Marshal.AllocHGlobal(64);
	/// <summary>
	/// 272 bytes cover the largest parameter block, VideoWriter_Param.
	/// </summary>
	static readonly byte* Block = (byte*)Marshal.AllocHGlobal(272);

	static int* Types(params int[] types)
	{
		for (int i = 0; i < types.Length; i++)
		{
			In[i] = types[i];
		}
		for (int i = 0; i < 16; i++)
		{
			Out[i] = No;
		}
		return In;
	}

	// The output type when the rule accepts the input types, No when it rejects them.
	static int R(bool accepted) => accepted ? *Out : No;

	static void Set(int at, int value) => *(int*)(C + at) = value;

	[Fact]
	public void EachKindAcceptsAndRejectsAsWritten()
	{
		// The four arithmetic kinds accept two equal types and pass that type on; unequal types
		// and a pair of -1 fail.
		Assert.Equal(16, R(Module1.AddCheckType((Proc_add*)C, Types(16, 16), Out)));
		Assert.Equal(No, R(Module1.AddCheckType((Proc_add*)C, Types(16, 0), Out)));
		Assert.Equal(No, R(Module1.AddCheckType((Proc_add*)C, Types(-1, -1), Out)));
		Assert.Equal(5, R(Module1.SubtractCheckType((Proc_subtract*)C, Types(5, 5), Out)));
		Assert.Equal(No, R(Module1.SubtractCheckType((Proc_subtract*)C, Types(5, 0), Out)));
		Assert.Equal(5, R(Module1.MultiplyCheckType((Proc_multiply*)C, Types(5, 5), Out)));
		Assert.Equal(No, R(Module1.MultiplyCheckType((Proc_multiply*)C, Types(5, 0), Out)));
		Assert.Equal(5, R(Module1.DivideCheckType((Proc_divide*)C, Types(5, 5), Out)));
		Assert.Equal(No, R(Module1.DivideCheckType((Proc_divide*)C, Types(5, 0), Out)));
		// bilateralFilter accepts 21 but not 2; CLAHE and equalizeHist accept the single-channel
		// 8-bit 0 but not 16.
		Assert.Equal(21, R(Module1.BilateralFilterCheckType((Proc_bilateralFilter*)C, Types(21), Out)));
		Assert.Equal(No, R(Module1.BilateralFilterCheckType((Proc_bilateralFilter*)C, Types(2), Out)));
		Assert.Equal(0, R(Module1.CLAHECheckType((Proc_CLAHE*)C, Types(0), Out)));
		Assert.Equal(No, R(Module1.CLAHECheckType((Proc_CLAHE*)C, Types(16), Out)));
		Assert.Equal(0, R(Module1.EqualizeHistCheckType((Proc_equalizeHist*)C, Types(0), Out)));
		Assert.Equal(No, R(Module1.EqualizeHistCheckType((Proc_equalizeHist*)C, Types(16), Out)));
		// Byte 728 is convertTo's target type, field 24 of the block at 704. Target 5 turns 16
		// (depth 0, three channels) into 21, keeping the channels, while 15 (depth 7) fails.
		Set(728, 5);
		Assert.Equal(21, R(Module1.ConvertToCheckType((Proc_convertTo*)C, Types(16), Out)));
		Assert.Equal(No, R(Module1.ConvertToCheckType((Proc_convertTo*)C, Types(15), Out)));
		// The default target type, -1, keeps the input depth.
		Module1.InitConvertToParam((convertTo_Param*)(C + 704));
		Assert.Equal(16, R(Module1.ConvertToCheckType((Proc_convertTo*)C, Types(16), Out)));
		// cvtColor maps 18 to itself and rejects 17. fastNlMeans accepts 8 (two 8-bit channels)
		// but not 24 (four channels).
		Assert.Equal(18, R(Module1.CvtColorCheckType((Proc_cvtColor*)C, Types(18), Out)));
		Assert.Equal(No, R(Module1.CvtColorCheckType((Proc_cvtColor*)C, Types(17), Out)));
		Assert.Equal(8, R(Module1.FastNlMeansDenoisingCheckType((Proc_fastNlMeansDenoising*)C, Types(8), Out)));
		Assert.Equal(No, R(Module1.FastNlMeansDenoisingCheckType((Proc_fastNlMeansDenoising*)C, Types(24), Out)));
		Assert.Equal(21, R(Module1.Filter5x5CheckType((Proc_filter5x5*)C, Types(21), Out)));
		Assert.Equal(No, R(Module1.Filter5x5CheckType((Proc_filter5x5*)C, Types(15), Out)));
		Assert.Equal(No, R(Module1.Filter5x5CheckType((Proc_filter5x5*)C, Types(-8), Out)));
		Assert.Equal(29, R(Module1.MedianBlurCheckType((Proc_medianBlur*)C, Types(29), Out)));
		Assert.Equal(No, R(Module1.MedianBlurCheckType((Proc_medianBlur*)C, Types(1), Out)));
		Assert.Equal(16, R(Module1.ResizeCheckType((Proc_resize*)C, Types(16), Out)));
		Assert.Equal(No, R(Module1.ResizeCheckType((Proc_resize*)C, Types(23), Out)));
		// With 13 in the first int of the Mat5x5 block, an input of 0 yields 5.
		Set(704, 13);
		Assert.Equal(5, R(Module1.Mat5x5CheckType((Proc_Mat5x5*)C, Types(0), Out)));
		// FrameBuffer reports the int at byte 708, offset 8 of its block at 700.
		Set(708, 16);
		Assert.Equal(16, R(Module1.FrameBufferCheckType((Proc_FrameBuffer*)C, Types(0), Out)));
		// Sink kinds only accept or reject: imshow and imwrite accept 0 but not -1, and the video
		// writer accepts 16 but not 0.
		Assert.True(Module1.ImshowCheckType((Proc_imshow*)C, Types(0), Out));
		Assert.False(Module1.ImshowCheckType((Proc_imshow*)C, Types(-1), Out));
		Assert.True(Module1.ImwriteCheckType((Proc_imwrite*)C, Types(0), Out));
		Assert.False(Module1.ImwriteCheckType((Proc_imwrite*)C, Types(-1), Out));
		Assert.True(Module1.VideoWriterCheckType((Proc_VideoWriter*)C, Types(16), Out));
		Assert.False(Module1.VideoWriterCheckType((Proc_VideoWriter*)C, Types(0), Out));
	}

	[Fact]
	public void DftFlagsSetTheChannels()
	{
		// Bytes 708 and 712 are the first two ints of the dft block at 700. With both 0, 13 (two
		// float channels) passes unchanged, while 8 and -1 fail. With 708 set to 1, 6 becomes the
		// two-channel 14 (6 + 8). With 712 also set, 13 becomes the single-channel 5.
		Set(708, 0);
		Set(712, 0);
		Assert.Equal(13, R(Module1.DftCheckType((Proc_dft*)C, Types(13), Out)));
		Assert.Equal(No, R(Module1.DftCheckType((Proc_dft*)C, Types(8), Out)));
		Assert.Equal(No, R(Module1.DftCheckType((Proc_dft*)C, Types(-1), Out)));
		Set(708, 1);
		Assert.Equal(14, R(Module1.DftCheckType((Proc_dft*)C, Types(6), Out)));
		Set(712, 1);
		Assert.Equal(5, R(Module1.DftCheckType((Proc_dft*)C, Types(13), Out)));
	}

	[Fact]
	public void MergeSumsChannelsAndSplitSpreadsThem()
	{
		// C has two inputs and three outputs.
		Assert.Equal(40, R(Module1.MergeCheckType((Proc_merge*)C, Types(16, 16), Out)));
		// Two 16s (three channels each) give 40, depth 0 with six channels; mixed depths fail. A
		// second input of -1 gives 0, but a first input of -1 fails.
		Assert.Equal(No, R(Module1.MergeCheckType((Proc_merge*)C, Types(16, 21), Out)));
		Assert.Equal(0, R(Module1.MergeCheckType((Proc_merge*)C, Types(0, -1), Out)));
		Assert.Equal(No, R(Module1.MergeCheckType((Proc_merge*)C, Types(-1, 0), Out)));
		// Splitting 13 gives depth 5 on each of its two channels and 0 on the third output. 24
		// (four channels, against three outputs) and -1 fail.
		Assert.True(Module1.SplitCheckType((Proc_split*)C, Types(13), Out));
		Assert.Equal(new[] { 5, 5, 0 }, new[] { Out[0], Out[1], Out[2] });
		Assert.False(Module1.SplitCheckType((Proc_split*)C, Types(24), Out));
		Assert.False(Module1.SplitCheckType((Proc_split*)C, Types(-1), Out));
		// A composite module gives the output types it holds.
		((int*)(C + 636))[0] = 5;
		((int*)(C + 636))[2] = 16;
		// Byte 636 starts the module's int array of output types; index 1 is not written here and
		// should read 0.
		Assert.True(Module1.ProcModuleCheckType((ProcModule*)C, Types(0), Out));
		Assert.Equal(new[] { 5, 0, 16 }, new[] { Out[0], Out[1], Out[2] });
	}

	/// <summary>
	/// Fills the block with 0xFF so a field the init leaves untouched reads as -1 or NaN instead of
	/// 0.
	/// </summary>
	static byte* Fresh()
	{
		for (int i = 0; i < 272; i++)
		{
			Block[i] = 0xFF;
		}
		return Block;
	}

	static int I(int at) => *(int*)(Block + at);
	static double D(int at) => *(double*)(Block + at);

	[Fact]
	public void ParameterDefaults()
	{
		Module1.InitBilateralFilterParam((bilateralFilter_Param*)Fresh());
		Assert.Equal((5, 0, 50d, 50d), (I(0), I(4), D(8), D(16)));
		Module1.InitCameraCaptureParam((CameraCapture_Param*)Fresh());
		Assert.Equal((0, 0), (I(0), I(4)));
		Module1.InitCLAHEParam((CLAHE_Param*)Fresh());
		Assert.Equal((40d, 8, 8), (D(0), I(8), I(12)));
		Module1.InitConvertToParam((convertTo_Param*)Fresh());
		Assert.Equal((255d, 255d, 0d, -1, 0), (D(0), D(8), D(16), I(24), I(28)));
		Module1.InitCvtColorParam((cvtColor_Param*)Fresh());
		Assert.Equal((36, 0), (I(0), I(4)));
		Module1.InitDftParam((dft_Param*)Fresh());
		Assert.All(Enumerable.Range(0, 6), i => Assert.Equal(0, I(i * 4)));
		Module1.InitDivideParam((divide_Param*)Fresh());
		Assert.Equal((255d, 255d), (D(0), D(8)));
		Module1.InitMultiplyParam((multiply_Param*)Fresh());
		Assert.Equal((255d, 255d), (D(0), D(8)));
		Module1.InitFastNlMeansParam((fastNlMeans_Param*)Fresh());
		Assert.Equal((3f, 7, 21, 0), (*(float*)Block, I(4), I(8), I(12)));
		Module1.InitFilter5x5Param((filter5x5_Param*)Fresh());
		Assert.Equal((-1, 1f), (I(0), *(float*)(Block + 108)));
		// filter5x5 keeps an int at 0, 25 floats from byte 8 up to 108, and one more float at 108.
		Assert.All(Enumerable.Range(0, 25), i => Assert.Equal(0f, *(float*)(Block + 8 + i * 4)));
		Module1.InitFrameBufferParam((FrameBuffer_Param*)Fresh());
		Assert.Equal((150, 100, 0, 0), (I(0), I(4), I(8), I(12)));
		Module1.InitImreadParam((imread_Param*)Fresh());
		// imread, VideoFile and VideoWriter hold a file name in the bytes before 260 and an int at
		// 260; VideoWriter adds a double at 264.
		Assert.Equal((0, -1), (Block[0], I(260)));
		Module1.InitMat5x5Param((Mat5x5_Param*)Fresh());
		Assert.Equal(0, I(0));
		// Mat5x5 keeps an int at 0 and 25 doubles from byte 8, all 0.
		Assert.All(Enumerable.Range(0, 25), i => Assert.Equal(0d, D(8 + i * 8)));
		Module1.InitMedianBlurParam((medianBlur_Param*)Fresh());
		Assert.Equal((3, 0), (I(0), I(4)));
		Module1.InitResizeParam((resize_Param*)Fresh());
		Assert.Equal((0, 0, 1d, 1d, 0, 0), (I(0), I(4), D(8), D(16), I(24), I(28)));
		Module1.InitVideoFileParam((VideoFile_Param*)Fresh());
		Assert.Equal((0, 0), (Block[0], I(260)));
		Module1.InitVideoWriterParam((VideoWriter_Param*)Fresh());
		Assert.Equal((0, -1, 29.97), (Block[0], I(260), D(264)));
	}
}
