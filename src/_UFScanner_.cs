/*
 * Declares the native entry points of UFScanner.dll so managed code can call them through platform
 * invoke: library setup, scanner lookup, capture, image export, template work, encryption and
 * on-device operations. Each method is a static extern with no managed body and returns an int
 * status code; other results come back through out or ref parameters or through arrays and
 * pointers the caller supplies. The IntPtr scanner handles returned by the lookup calls are the
 * first argument of most later calls, so those handles are the state the groups share. Callbacks
 * are passed as delegate types declared on _UFScanner, and status codes can be turned into text
 * with UFS_GetErrorString.
 */
using System;
using System.Runtime.InteropServices;

namespace Brirono {
	/// <summary>
	/// With no access modifier the class is internal, so these public static externs can be called
	/// only from inside this assembly, and no instance is ever needed.
	/// </summary>
	class _UFScanner_ {
		/// <summary>
		/// DllImport resolves the library and the named export on the first call to each method, so
		/// a missing DLL or export shows up as an exception at that call rather than when the class
		/// loads.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_Init();
		[DllImport("UFScanner.dll")]
		public static extern int UFS_Update();
		[DllImport("UFScanner.dll")]
		public static extern int UFS_Uninit();

		/// <summary>
		/// The runtime turns the delegate into a native function pointer but does not keep the
		/// delegate alive, so the caller must hold a reference to it for as long as the library may
		/// call back.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_SetScannerCallback(_UFScanner.UFS_SCANNER_PROC ScannerProc, IntPtr pParam);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_RemoveScannerCallback();

		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetScannerNumber(out int nScannerNumber);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetScannerHandle(int nScannerIndex, out IntPtr hScanner);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetScannerHandleByID([In]byte[] szScannerID, out IntPtr hScanner);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetScannerIndex(IntPtr hScanner, out int nScannerIndex);
		/// <summary>
		/// Unlike the byte[] parameters nearby, this takes a raw pointer, so the caller allocates
		/// unmanaged memory large enough for the ID and frees it afterwards.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetScannerID(IntPtr hScanner, IntPtr szScannerID);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetCompanyID(IntPtr hScanner, [In, Out]byte[] szCompanyID);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetScannerType(IntPtr hScanner, out int nScannerType);

		/// <summary>
		/// One untyped pointer serves every nParam, so the caller must allocate and read or write
		/// the value behind pValue in the layout that parameter expects.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetParameter(IntPtr hScanner, int nParam, IntPtr pValue);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_SetParameter(IntPtr hScanner, int nParam, IntPtr pValue);

		[DllImport("UFScanner.dll")]
		public static extern int UFS_IsSensorOn(IntPtr hScanner, out int bSensorOn);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_IsFingerOn(IntPtr hScanner, out int bFingerOn);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_CaptureSingleImage(IntPtr hScanner);
		/// <summary>
		/// Both capture starters take the same delegate type; the delegate must stay referenced
		/// until capturing ends, which UFS_IsCapturing can check and UFS_AbortCapturing can force.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_StartCapturing(IntPtr hScanner, _UFScanner.UFS_CAPTURE_PROC CaptureProc, IntPtr pParam);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_StartAutoCapture(IntPtr hScanner, _UFScanner.UFS_CAPTURE_PROC CaptureProc, IntPtr pParam);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_IsCapturing(IntPtr hScanner, out int bCapturing);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_AbortCapturing(IntPtr hScanner);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_Extract(IntPtr hScanner, [Out]byte[] Template, out int TemplateSize, out int nEnrollQuality);
		/// <summary>
		/// Unlike UFS_Extract, this passes nBufferSize, so the native side knows the capacity of
		/// Template; with the plain version the array must already be large enough.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_ExtractEx(IntPtr hScanner, int nBufferSize, [Out]byte[] Template, out int TemplateSize, out int nEnrollQuality);

		[DllImport("UFScanner.dll")]
		public static extern int UFS_SetEncryptionKey(IntPtr hScanner, [In]byte[] pKey);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_SetEncryptionKeyEx(IntPtr hScanner, int nAESBlockMode, [In]byte[] pKey, [In]byte[] pInitialVector);
		/// <summary>
		/// Arrays without [In] or [Out] are marshaled as in-only by default, but a byte[] is
		/// blittable and pinned for the call, so bytes written to pTemplateOutput are still visible
		/// afterwards.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_EncryptTemplate(IntPtr hScanner, byte[] pTemplateInput, int nTemplateInputSize, byte[] pTemplateOutput, ref int pnTemplateOutputSize /* should be input and output */);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_DecryptTemplate(IntPtr hScanner, byte[] pTemplateInput, int nTemplateInputSize, byte[] pTemplateOutput, ref int pnTemplateOutputSize /* should be input and output */);
		
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetCaptureImageBufferInfo(IntPtr hScanner, out int nWidth, out int nHeight, out int nResolution);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetCaptureImageBuffer(IntPtr hScanner, [Out]byte[] ImageData);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetCaptureImageBufferToBMPImageBuffer(IntPtr hScanner, [Out]byte[] ImageData, out int nImageDataLength);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetCaptureImageBufferTo19794_4ImageBuffer(IntPtr hScanner, [Out]byte[] ImageData, out int nImageDataLength);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetCaptureImageBufferTo19794_4ImageBufferEx( IntPtr hScanner, byte[] inputImage, int inputImageLength, int inputImageWidth, int inputImageHeight, int fingerPosition, int compressionMode, int version, [Out]byte[] ImageData, out int nImageDataLength);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetCaptureImageBufferToWSQImageBuffer( IntPtr hScanner, float ratio, [Out]byte[] wsqData, out int wsqDataLen);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetCaptureImageBufferToWSQImageBufferVar( IntPtr hScanner, float ratio, [Out]byte[] ImageData, out int wsqDataLen, int nImageWidth, int nImageHeight);
		/// <summary>
		/// hDC is a raw device-context handle and bCore is passed as an int flag; the int return is
		/// the only result.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_DrawCaptureImageBuffer(IntPtr hScanner, IntPtr hDC, int nLeft, int nTop, int nRight, int nBottom, int bCore);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_SaveCaptureImageBufferTo38104(IntPtr hScanner, [In]byte[] szFileName);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_SaveCaptureImageBufferToBMP(IntPtr hScanner, [In]byte[] szFileName);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_SaveCaptureImageBufferTo19794_4(IntPtr hScanner, [In]byte[] szFileName);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_ClearCaptureImageBuffer(IntPtr hScanner);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_SaveCaptureImageBufferToWSQ( IntPtr hScanner, float ratio, [In]byte[] szFileName);

		[DllImport("UFScanner.dll")]
		public static extern int UFS_SetTemplateType( IntPtr hScanner, int nTemplateType);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetTemplateType(IntPtr hScanner, IntPtr pTemplateType);

		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetFeatureNumber( IntPtr hScanner, [In]byte[] Template, int TemplateSize, out int nFeatureNumber);

		/// <summary>
		/// CharSet.Ansi matters only for string parameters, and none is declared here, so the
		/// caller decodes the bytes written into szErrorString.
		/// </summary>
		[DllImport("UFScanner.dll", CharSet=CharSet.Ansi)]
		public static extern int UFS_GetErrorString( UFS_STATUS res, [In, Out]byte[] szErrorString);
		/// <summary>
		/// With this overload the caller supplies unmanaged memory and reads the text with a
		/// Marshal string helper such as PtrToStringAnsi.
		/// </summary>
		[DllImport("UFScanner.dll", CharSet=CharSet.Ansi)]
		public static extern int UFS_GetErrorString( UFS_STATUS res, IntPtr szErrorString);

		[DllImport("UFScanner.dll")]
		public static extern int UFS_DrawFeatureBuffer(IntPtr hScanner, IntPtr hDC, int nLeft, int nTop, int nRight, int nBottom, int bCore);

		/// <summary>
		/// Here each IntPtr entry points to its own template buffer, so the caller pins or
		/// allocates each buffer and keeps it valid until the call returns.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_SelectTemplate(IntPtr hScanner, IntPtr[] ppTemplateInput, int[] pnTemplateInputSize, int nTemplateInputNum, IntPtr[] ppTemplateOutput, int[] pnTemplateOutputSize, int nTemplateOutputNum);
		/// <summary>
		/// A byte[,] reaches native code as one contiguous block in row order; for example,
		/// byte[3,1024] arrives as 3072 bytes with row 1 starting at offset 1024, unlike the
		/// pointer table of the IntPtr[] overload.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_SelectTemplate(IntPtr hScanner, byte[,] ppTemplateInput, int[] pnTemplateInputSize, int nTemplateInputNum, byte[,] ppTemplateOutput, int[] pnTemplateOutputSize, int nTemplateOutputNum);
		/// <summary>
		/// Matches the UFS_SelectTemplate overload above, with nBufferSize added so the native side
		/// is told the size of the template buffers.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_SelectTemplateEx(IntPtr hScanner, int nBufferSize, IntPtr[] ppTemplateInput, int[] pnTemplateInputSize, int nTemplateInputNum, IntPtr[] ppTemplateOutput, int[] pnTemplateOutputSize, int nTemplateOutputNum);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_SelectTemplateEx(IntPtr hScanner, int nBufferSize, byte[,] ppTemplateInput, int[] pnTemplateInputSize, int nTemplateInputNum, byte[,] ppTemplateOutput, int[] pnTemplateOutputSize, int nTemplateOutputNum);

		[DllImport("UFScanner.dll")]
		public static extern int UFS_SaveCaptureImageBufferToWSQVar( IntPtr hScanner, float ratio, [In]byte[] szFileName, int nWidth, int nHeight);

		[DllImport("UFScanner.dll")]
		public static extern int UFS_DecompressWSQBMP( IntPtr hScanner, byte[] wsqFile, byte[] bmpFile);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_DecompressWSQBMPMem( IntPtr hScanner, byte[] wsqBuffer, int wsqBufferLen, byte[] bmpBuffer, out int bmpBufferLen);

		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetFPQuality(IntPtr hScanner, byte[] pFPImage, int nWidth, int nHeight, out int pnFPQuality);

		/// <summary>
		/// Single-element int[] arrays act as length slots the native side can read and overwrite,
		/// since the pinned array contents are visible in both directions.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_EnrollUI(IntPtr hScanner,int nTimeout,int nOptions,byte[] pUF_FIR_Buf,int[] pUF_FIR_Buf_Len,byte[] pISO_FIR_Buf,int[] pISO_FIR_Buf_Len,byte[] pImages_Path,byte[] pImages_buf,int[] pImages_Buf_Len);
		/// <summary>
		/// Width, height and quality come back through out ints, while pImage_buf must already be
		/// allocated by the caller.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_CaptureSingleUI(IntPtr hScanner,int nTimeout,int nOptions,byte[] pImage_buf,out int nImage_width,out int nImage_height,byte[] pImages_Path,out int nFingerQ);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_CaptureSingleUIEx(IntPtr hScanner,int nTimeout,int nOptions,byte[] pCapture_buf,int[] pnCaptured_Buf_Len,out int nFingerQ);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_VerifyUI(IntPtr hScanner,int nTimeout,int nOptions,int nFPTemplateType,byte[] pFIR_Buf,int[] pFIR_Buf_Len,byte[] pImage_Name,out int nFingerIndex);

		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetLFDResult(IntPtr hScanner, out int bIsFakeFinger);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetLFDScore(IntPtr hScanner, byte[] pRAWImg, int nWidth, int nHeight, out int nScore);

		#region // On device related function

		/// <summary>
		/// The on-device group takes the same IntPtr handles as the host-side calls above.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_CaptureSingleImageOnDevice(IntPtr hScanner);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_ExtractOnDevice(IntPtr hScanner, [Out]byte[] pTemplate, out int pnTemplateSize, out int pnEnrollQuality);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_ExtractBySendedDataOnDevice( IntPtr hScanner );

		/// <summary>
		/// The key crosses over as a bare pointer with no length, and mode is a plain int that
		/// UFS_GetSecureDataMode reads back.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_SetSecureDataMode(IntPtr hScanner,[In]byte[] pKey,int mode);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetSecureDataMode(IntPtr hScanner, out int mode);

		[DllImport("UFScanner.dll")]
		public static extern int UFS_EncryptImage(IntPtr hScanner,byte[] imageInput, int imageInputSize, byte[] imageOutput, out int imageOutputSize);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_DecryptImage(IntPtr hScanner,byte[] imageInput, int imageInputSize, byte[] imageOutput, out int imageOutputSize);

		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetCaptureImageBufferFromDevice(IntPtr hScanner, [Out]byte[] pImageData);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetCaptureImageBufferToBMPImageBufferFromDevice(IntPtr hScanner, [Out]byte[] pImageData, out int pImageDataLength);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetCaptureImageBufferTo19794_4ImageBufferFromDevice(IntPtr hScanner,[Out]byte[] pImageData, out int pImageDataLength);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetCaptureImageBufferToWSQImageBufferFromDevice(IntPtr hScanner,float ratio, [Out]byte[] wsqData,out int wsqDataLen);

		[DllImport("UFScanner.dll")]
		public static extern int UFS_SetDeviceTemplateType(IntPtr hScanner, int nTemplateType);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetDeviceTemplateType(IntPtr hScanner, out int nTemplateType);

		[DllImport("UFScanner.dll")]
		public static extern int UFS_GetLFDLastScoreFromDevice(IntPtr hScanner, out int pnScore);
		/// <summary>
		/// Int32 is the same type as int, so this out parameter works like the other out int flags.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_VerifyWithCaptureOnDevice(IntPtr hScanner, out Int32 bVerifySucceed);
		[DllImport("UFScanner.dll")]
		public static extern int UFS_SendTemplateToDevice( IntPtr hScanner, byte[] templateBuffer, int templateBufferSize, int templateType );
		/// <summary>
		/// imageSize is passed apart from width and height, so the caller states the byte length of
		/// imageBuffer directly.
		/// </summary>
		[DllImport("UFScanner.dll")]
		public static extern int UFS_SendImageToDevice( IntPtr hScanner, byte[] imageBuffer, int width, int height, int imageFormat, int imageSize );
		#endregion

    }
}
