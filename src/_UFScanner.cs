/*
 * Exposes one static method per native scanner call, and on every call reads
 * Environment.Is64BitProcess to choose which of the two library classes receives the arguments.
 * The arguments pass through unchanged and the callee's Int32 result is returned as is. The class
 * has no fields and caches nothing, so any shared state lives only in the selected library. A
 * process never changes bitness while it runs, so every call in one process reaches the same
 * library, and a handle or callback obtained through one wrapper is later used by that same
 * library. Out and ref parameters are bound straight to the callee's, so whichever branch runs
 * assigns them.
 */
using System;

namespace Brirono
{
    /*
     * UFScanner Library API, for either process: each call is handed on to the
     * 64-bit library (_UFScanner_x64) in a 64-bit process, else to the 32-bit one (_UFScanner_).
     */
    internal class _UFScanner
    {
        // Scanner insertion/removing callback of the native library.
        public delegate Int32 UFS_SCANNER_PROC(IntPtr szScannerID, Int32 bSensorOn, IntPtr pParam);

        // Capture callback of the native library.
        public delegate Int32 UFS_CAPTURE_PROC(IntPtr hScanner, Int32 bFingerOn, IntPtr pImage, Int32 nWidth, Int32 nHeight, Int32 nResolution, IntPtr pParam);

        /// <summary>
        /// The result stays a raw Int32; no mapping to UFS_STATUS is done anywhere in this class,
        /// so callers convert it themselves.
        /// </summary>
        public static Int32 UFS_Init()
        {
            // In a 32-bit process Is64BitProcess is false, so this returns whatever
            // _UFScanner_.UFS_Init() returns; in a 64-bit process the x64 class answers instead.
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_Init() : _UFScanner_.UFS_Init();
        }

        /// <summary>
        /// Takes no arguments, so its whole effect lies inside the selected library; the wrapper
        /// adds no locking or throttling of its own.
        /// </summary>
        public static Int32 UFS_Update()
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_Update() : _UFScanner_.UFS_Update();
        }

        /// <summary>
        /// This class keeps no flag for whether Init succeeded, so nothing here stops Uninit before
        /// Init or a second Uninit in a row.
        /// </summary>
        public static Int32 UFS_Uninit()
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_Uninit() : _UFScanner_.UFS_Uninit();
        }

        /// <summary>
        /// Neither the delegate nor pParam is stored by the wrapper; both go straight to the
        /// selected library, so anything that must keep the delegate reachable has to hold it
        /// outside this class.
        /// </summary>
        public static Int32 UFS_SetScannerCallback(_UFScanner.UFS_SCANNER_PROC ScannerProc, IntPtr pParam)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SetScannerCallback(ScannerProc, pParam) : _UFScanner_.UFS_SetScannerCallback(ScannerProc, pParam);
        }

        /// <summary>
        /// Takes no delegate, so which callback it removes is known only to the selected library's
        /// state.
        /// </summary>
        public static Int32 UFS_RemoveScannerCallback()
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_RemoveScannerCallback() : _UFScanner_.UFS_RemoveScannerCallback();
        }

        /// <summary>
        /// nScannerNumber is handed on as out, so the C# rule that an out parameter is assigned
        /// before return is met by whichever branch runs.
        /// </summary>
        public static Int32 UFS_GetScannerNumber(out Int32 nScannerNumber)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetScannerNumber(out nScannerNumber) : _UFScanner_.UFS_GetScannerNumber(out nScannerNumber);
        }

        /// <summary>
        /// nScannerIndex is not checked here against the count from UFS_GetScannerNumber; the index
        /// goes on exactly as given.
        /// </summary>
        public static Int32 UFS_GetScannerHandle(Int32 nScannerIndex, out IntPtr hScanner)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetScannerHandle(nScannerIndex, out hScanner) : _UFScanner_.UFS_GetScannerHandle(nScannerIndex, out hScanner);
        }

        /// <summary>
        /// The ID arrives as a byte array rather than a string, so any text encoding and terminator
        /// are the caller's job before this call; the array reference is forwarded untouched.
        /// </summary>
        public static Int32 UFS_GetScannerHandleByID(byte[] szScannerID, out IntPtr hScanner)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetScannerHandleByID(szScannerID, out hScanner) : _UFScanner_.UFS_GetScannerHandleByID(szScannerID, out hScanner);
        }

        /// <summary>
        /// Unlike UFS_GetScannerHandleByID, the ID comes back through a raw IntPtr, so the caller
        /// supplies and later reads the memory it points to, and no size travels with it.
        /// </summary>
        public static Int32 UFS_GetScannerID(IntPtr hScanner, IntPtr szScannerID)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetScannerID(hScanner, szScannerID) : _UFScanner_.UFS_GetScannerID(hScanner, szScannerID);
        }

        /// <summary>
        /// No length is passed alongside szCompanyID, so its size is fixed by the caller
        /// beforehand.
        /// </summary>
        public static Int32 UFS_GetCompanyID(IntPtr hScanner, byte[] szCompanyID)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetCompanyID(hScanner, szCompanyID) : _UFScanner_.UFS_GetCompanyID(hScanner, szCompanyID);
        }

        /// <summary>
        /// The type comes back as a plain Int32; turning it into any enum is left to callers.
        /// </summary>
        public static Int32 UFS_GetScannerType(IntPtr hScanner, out Int32 nScannerType)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetScannerType(hScanner, out nScannerType) : _UFScanner_.UFS_GetScannerType(hScanner, out nScannerType);
        }

        /// <summary>
        /// nParam picks the value and pValue points at caller memory; this wrapper knows neither
        /// the type nor the width stored there, so those are settled between caller and library.
        /// </summary>
        public static Int32 UFS_GetParameter(IntPtr hScanner, Int32 nParam, IntPtr pValue)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetParameter(hScanner, nParam, pValue) : _UFScanner_.UFS_GetParameter(hScanner, nParam, pValue);
        }

        /// <summary>
        /// Same shape as UFS_GetParameter, with pValue read instead of written; both branches take
        /// the three arguments in the same order.
        /// </summary>
        public static Int32 UFS_SetParameter(IntPtr hScanner, Int32 nParam, IntPtr pValue)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SetParameter(hScanner, nParam, pValue) : _UFScanner_.UFS_SetParameter(hScanner, nParam, pValue);
        }

        /// <summary>
        /// The flag is an Int32 rather than a bool, so the caller decides how to turn it into a
        /// bool.
        /// </summary>
        public static Int32 UFS_IsSensorOn(IntPtr hScanner, out Int32 bSensorOn)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_IsSensorOn(hScanner, out bSensorOn) : _UFScanner_.UFS_IsSensorOn(hScanner, out bSensorOn);
        }

        /// <summary>
        /// Same out-flag shape as UFS_IsSensorOn, with the flag assigned by whichever branch runs.
        /// </summary>
        public static Int32 UFS_IsFingerOn(IntPtr hScanner, out Int32 bFingerOn)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_IsFingerOn(hScanner, out bFingerOn) : _UFScanner_.UFS_IsFingerOn(hScanner, out bFingerOn);
        }

        /// <summary>
        /// Takes only the handle, so what is captured, and into which buffer, lives in the
        /// library's state for that handle.
        /// </summary>
        public static Int32 UFS_CaptureSingleImage(IntPtr hScanner)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_CaptureSingleImage(hScanner) : _UFScanner_.UFS_CaptureSingleImage(hScanner);
        }

        /// <summary>
        /// Uses the same delegate type as UFS_StartAutoCapture; the wrapper stores neither the
        /// delegate nor pParam, so holding the delegate for as long as the library may call it is
        /// up to the caller.
        /// </summary>
        public static Int32 UFS_StartCapturing(IntPtr hScanner, _UFScanner.UFS_CAPTURE_PROC CaptureProc, IntPtr pParam)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_StartCapturing(hScanner, CaptureProc, pParam) : _UFScanner_.UFS_StartCapturing(hScanner, CaptureProc, pParam);
        }

        /// <summary>
        /// Handled exactly as UFS_StartCapturing, differing only in which library entry point is
        /// reached.
        /// </summary>
        public static Int32 UFS_StartAutoCapture(IntPtr hScanner, _UFScanner.UFS_CAPTURE_PROC CaptureProc, IntPtr pParam)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_StartAutoCapture(hScanner, CaptureProc, pParam) : _UFScanner_.UFS_StartAutoCapture(hScanner, CaptureProc, pParam);
        }

        /// <summary>
        /// bCapturing is bound to the callee's out parameter, so it is always assigned when this
        /// returns normally.
        /// </summary>
        public static Int32 UFS_IsCapturing(IntPtr hScanner, out Int32 bCapturing)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_IsCapturing(hScanner, out bCapturing) : _UFScanner_.UFS_IsCapturing(hScanner, out bCapturing);
        }

        /// <summary>
        /// Handle-only call; there is no local capture state to reset, so repeated calls simply
        /// reach the library again.
        /// </summary>
        public static Int32 UFS_AbortCapturing(IntPtr hScanner)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_AbortCapturing(hScanner) : _UFScanner_.UFS_AbortCapturing(hScanner);
        }

        /// <summary>
        /// Template goes on without any size argument, so its length is whatever the caller
        /// allocated; the size and quality come back through the two outs.
        /// </summary>
        public static Int32 UFS_Extract(IntPtr hScanner, byte[] Template, out Int32 TemplateSize, out Int32 nEnrollQuality)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_Extract(hScanner, Template, out TemplateSize, out nEnrollQuality) : _UFScanner_.UFS_Extract(hScanner, Template, out TemplateSize, out nEnrollQuality);
        }

        /// <summary>
        /// nBufferSize is not compared with Template.Length here; both values reach the library
        /// exactly as given.
        /// </summary>
        public static Int32 UFS_ExtractEx(IntPtr hScanner, Int32 nBufferSize, byte[] Template, out Int32 TemplateSize, out Int32 nEnrollQuality)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_ExtractEx(hScanner, nBufferSize, Template, out TemplateSize, out nEnrollQuality) : _UFScanner_.UFS_ExtractEx(hScanner, nBufferSize, Template, out TemplateSize, out nEnrollQuality);
        }

        /// <summary>
        /// The key array is forwarded with no length argument and no check of its size.
        /// </summary>
        public static Int32 UFS_SetEncryptionKey(IntPtr hScanner, byte[] pKey)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SetEncryptionKey(hScanner, pKey) : _UFScanner_.UFS_SetEncryptionKey(hScanner, pKey);
        }

        /// <summary>
        /// The key and the initial vector are separate arrays with no lengths beside them;
        /// nAESBlockMode goes through as a plain Int32.
        /// </summary>
        public static Int32 UFS_SetEncryptionKeyEx(IntPtr hScanner, Int32 nAESBlockMode, byte[] pKey, byte[] pInitialVector)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SetEncryptionKeyEx(hScanner, nAESBlockMode, pKey, pInitialVector) : _UFScanner_.UFS_SetEncryptionKeyEx(hScanner, nAESBlockMode, pKey, pInitialVector);
        }

        /// <summary>
        /// pnTemplateOutputSize is ref rather than out, so C# requires the caller to assign it
        /// before the call, and the value the library leaves in it is the one the caller reads
        /// afterwards.
        /// </summary>
        public static Int32 UFS_EncryptTemplate(IntPtr hScanner, byte[] pTemplateInput, Int32 nTemplateInputSize, byte[] pTemplateOutput, ref Int32 pnTemplateOutputSize)
        {
            // Five arguments pass in the same order on both branches; changing one branch alone
            // would give the two libraries different values.
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_EncryptTemplate(hScanner, pTemplateInput, nTemplateInputSize, pTemplateOutput, ref pnTemplateOutputSize) : _UFScanner_.UFS_EncryptTemplate(hScanner, pTemplateInput, nTemplateInputSize, pTemplateOutput, ref pnTemplateOutputSize);
        }

        /// <summary>
        /// Mirrors UFS_EncryptTemplate, including the ref output size that must be set before the
        /// call.
        /// </summary>
        public static Int32 UFS_DecryptTemplate(IntPtr hScanner, byte[] pTemplateInput, Int32 nTemplateInputSize, byte[] pTemplateOutput, ref Int32 pnTemplateOutputSize)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_DecryptTemplate(hScanner, pTemplateInput, nTemplateInputSize, pTemplateOutput, ref pnTemplateOutputSize) : _UFScanner_.UFS_DecryptTemplate(hScanner, pTemplateInput, nTemplateInputSize, pTemplateOutput, ref pnTemplateOutputSize);
        }

        /// <summary>
        /// Three outs come back together; no buffer is touched by this call, only sizes are
        /// reported.
        /// </summary>
        public static Int32 UFS_GetCaptureImageBufferInfo(IntPtr hScanner, out Int32 nWidth, out Int32 nHeight, out Int32 nResolution)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetCaptureImageBufferInfo(hScanner, out nWidth, out nHeight, out nResolution) : _UFScanner_.UFS_GetCaptureImageBufferInfo(hScanner, out nWidth, out nHeight, out nResolution);
        }

        /// <summary>
        /// No length accompanies ImageData, so its size depends wholly on the caller's allocation.
        /// </summary>
        public static Int32 UFS_GetCaptureImageBuffer(IntPtr hScanner, byte[] ImageData)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetCaptureImageBuffer(hScanner, ImageData) : _UFScanner_.UFS_GetCaptureImageBuffer(hScanner, ImageData);
        }

        /// <summary>
        /// The array is filled by the library and nImageDataLength reports a count, which the
        /// caller can check against ImageData.Length; no check is made here.
        /// </summary>
        public static Int32 UFS_GetCaptureImageBufferToBMPImageBuffer(IntPtr hScanner, byte[] ImageData, out Int32 nImageDataLength)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetCaptureImageBufferToBMPImageBuffer(hScanner, ImageData, out nImageDataLength) : _UFScanner_.UFS_GetCaptureImageBufferToBMPImageBuffer(hScanner, ImageData, out nImageDataLength);
        }

        /// <summary>
        /// Same array-plus-out-length shape as the BMP variant.
        /// </summary>
        public static Int32 UFS_GetCaptureImageBufferTo19794_4ImageBuffer(IntPtr hScanner, byte[] ImageData, out Int32 nImageDataLength)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetCaptureImageBufferTo19794_4ImageBuffer(hScanner, ImageData, out nImageDataLength) : _UFScanner_.UFS_GetCaptureImageBufferTo19794_4ImageBuffer(hScanner, ImageData, out nImageDataLength);
        }

        /// <summary>
        /// Ten arguments go in identical order on both branches, ending with the output array and
        /// its out length; keeping the two branch lists in step matters more here than anywhere
        /// else because several adjacent Int32 arguments would still compile if swapped.
        /// </summary>
        public static Int32 UFS_GetCaptureImageBufferTo19794_4ImageBufferEx(IntPtr hScanner, byte[] inputImage, Int32 inputImageLength, Int32 inputImageWidth, Int32 inputImageHeight, Int32 fingerPosition, Int32 compressionMode, Int32 version, byte[] ImageData, out Int32 nImageDataLength)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetCaptureImageBufferTo19794_4ImageBufferEx(hScanner, inputImage, inputImageLength, inputImageWidth, inputImageHeight, fingerPosition, compressionMode, version, ImageData, out nImageDataLength) : _UFScanner_.UFS_GetCaptureImageBufferTo19794_4ImageBufferEx(hScanner, inputImage, inputImageLength, inputImageWidth, inputImageHeight, fingerPosition, compressionMode, version, ImageData, out nImageDataLength);
        }

        /// <summary>
        /// ratio is a float forwarded unchanged; no range is enforced in this wrapper.
        /// </summary>
        public static Int32 UFS_GetCaptureImageBufferToWSQImageBuffer(IntPtr hScanner, float ratio, byte[] wsqData, out Int32 wsqDataLen)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetCaptureImageBufferToWSQImageBuffer(hScanner, ratio, wsqData, out wsqDataLen) : _UFScanner_.UFS_GetCaptureImageBufferToWSQImageBuffer(hScanner, ratio, wsqData, out wsqDataLen);
        }

        /// <summary>
        /// Here the out length sits before the width and height, unlike most signatures in this
        /// class, and both branches keep that order.
        /// </summary>
        public static Int32 UFS_GetCaptureImageBufferToWSQImageBufferVar(IntPtr hScanner, float ratio, byte[] ImageData, out Int32 wsqDataLen, Int32 nImageWidth, Int32 nImageHeight)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetCaptureImageBufferToWSQImageBufferVar(hScanner, ratio, ImageData, out wsqDataLen, nImageWidth, nImageHeight) : _UFScanner_.UFS_GetCaptureImageBufferToWSQImageBufferVar(hScanner, ratio, ImageData, out wsqDataLen, nImageWidth, nImageHeight);
        }

        /// <summary>
        /// hDC is a raw IntPtr device context; the four Int32 edges and bCore pass through without
        /// any check that left is below right or top below bottom.
        /// </summary>
        public static Int32 UFS_DrawCaptureImageBuffer(IntPtr hScanner, IntPtr hDC, Int32 nLeft, Int32 nTop, Int32 nRight, Int32 nBottom, Int32 bCore)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_DrawCaptureImageBuffer(hScanner, hDC, nLeft, nTop, nRight, nBottom, bCore) : _UFScanner_.UFS_DrawCaptureImageBuffer(hScanner, hDC, nLeft, nTop, nRight, nBottom, bCore);
        }

        /// <summary>
        /// File names are byte arrays, so path encoding and the terminator are prepared by the
        /// caller before any of the Save methods here.
        /// </summary>
        public static Int32 UFS_SaveCaptureImageBufferTo38104(IntPtr hScanner, byte[] szFileName)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SaveCaptureImageBufferTo38104(hScanner, szFileName) : _UFScanner_.UFS_SaveCaptureImageBufferTo38104(hScanner, szFileName);
        }

        /// <summary>
        /// The example program calls this through its scanner object after a capture reports OK;
        /// the wrapper itself does not check that a capture happened.
        /// </summary>
        public static Int32 UFS_SaveCaptureImageBufferToBMP(IntPtr hScanner, byte[] szFileName)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SaveCaptureImageBufferToBMP(hScanner, szFileName) : _UFScanner_.UFS_SaveCaptureImageBufferToBMP(hScanner, szFileName);
        }

        /// <summary>
        /// Same file-name convention as the other Save methods in this class.
        /// </summary>
        public static Int32 UFS_SaveCaptureImageBufferTo19794_4(IntPtr hScanner, byte[] szFileName)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SaveCaptureImageBufferTo19794_4(hScanner, szFileName) : _UFScanner_.UFS_SaveCaptureImageBufferTo19794_4(hScanner, szFileName);
        }

        /// <summary>
        /// Handle-only call, forwarded unchanged.
        /// </summary>
        public static Int32 UFS_ClearCaptureImageBuffer(IntPtr hScanner)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_ClearCaptureImageBuffer(hScanner) : _UFScanner_.UFS_ClearCaptureImageBuffer(hScanner);
        }

        /// <summary>
        /// ratio comes before the file name here, the same order used by the in-memory WSQ method.
        /// </summary>
        public static Int32 UFS_SaveCaptureImageBufferToWSQ(IntPtr hScanner, float ratio, byte[] szFileName)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SaveCaptureImageBufferToWSQ(hScanner, ratio, szFileName) : _UFScanner_.UFS_SaveCaptureImageBufferToWSQ(hScanner, ratio, szFileName);
        }

        /// <summary>
        /// The template type is taken by value as an Int32.
        /// </summary>
        public static Int32 UFS_SetTemplateType(IntPtr hScanner, Int32 nTemplateType)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SetTemplateType(hScanner, nTemplateType) : _UFScanner_.UFS_SetTemplateType(hScanner, nTemplateType);
        }

        /// <summary>
        /// Unlike UFS_GetDeviceTemplateType, which uses out Int32, this takes a raw IntPtr, so the
        /// caller provides the memory the type is written to.
        /// </summary>
        public static Int32 UFS_GetTemplateType(IntPtr hScanner, IntPtr pTemplateType)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetTemplateType(hScanner, pTemplateType) : _UFScanner_.UFS_GetTemplateType(hScanner, pTemplateType);
        }

        /// <summary>
        /// TemplateSize is passed explicitly next to Template, and the feature count comes back
        /// through an out.
        /// </summary>
        public static Int32 UFS_GetFeatureNumber(IntPtr hScanner, byte[] Template, Int32 TemplateSize, out Int32 nFeatureNumber)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetFeatureNumber(hScanner, Template, TemplateSize, out nFeatureNumber) : _UFScanner_.UFS_GetFeatureNumber(hScanner, Template, TemplateSize, out nFeatureNumber);
        }

        /// <summary>
        /// This is one of the few methods typed with UFS_STATUS; the enum value goes on unchanged,
        /// and the text lands in caller memory behind szErrorString.
        /// </summary>
        public static Int32 UFS_GetErrorString(UFS_STATUS res, IntPtr szErrorString)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetErrorString(res, szErrorString) : _UFScanner_.UFS_GetErrorString(res, szErrorString);
        }

        /// <summary>
        /// Same argument layout as UFS_DrawCaptureImageBuffer.
        /// </summary>
        public static Int32 UFS_DrawFeatureBuffer(IntPtr hScanner, IntPtr hDC, Int32 nLeft, Int32 nTop, Int32 nRight, Int32 nBottom, Int32 bCore)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_DrawFeatureBuffer(hScanner, hDC, nLeft, nTop, nRight, nBottom, bCore) : _UFScanner_.UFS_DrawFeatureBuffer(hScanner, hDC, nLeft, nTop, nRight, nBottom, bCore);
        }

        /// <summary>
        /// The input and output sides each take an array of pointers, an array of sizes and a
        /// count; no count is compared with an array length here.
        /// </summary>
        public static Int32 UFS_SelectTemplate(IntPtr hScanner, IntPtr[] ppTemplateInput, Int32[] pnTemplateInputSize, Int32 nTemplateInputNum, IntPtr[] ppTemplateOutput, Int32[] pnTemplateOutputSize, Int32 nTemplateOutputNum)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SelectTemplate(hScanner, ppTemplateInput, pnTemplateInputSize, nTemplateInputNum, ppTemplateOutput, pnTemplateOutputSize, nTemplateOutputNum) : _UFScanner_.UFS_SelectTemplate(hScanner, ppTemplateInput, pnTemplateInputSize, nTemplateInputNum, ppTemplateOutput, pnTemplateOutputSize, nTemplateOutputNum);
        }

        /// <summary>
        /// Adds nBufferSize in front of the UFS_SelectTemplate arguments; everything else is
        /// forwarded in the same order.
        /// </summary>
        public static Int32 UFS_SelectTemplateEx(IntPtr hScanner, Int32 nBufferSize, IntPtr[] ppTemplateInput, Int32[] pnTemplateInputSize, Int32 nTemplateInputNum, IntPtr[] ppTemplateOutput, Int32[] pnTemplateOutputSize, Int32 nTemplateOutputNum)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SelectTemplateEx(hScanner, nBufferSize, ppTemplateInput, pnTemplateInputSize, nTemplateInputNum, ppTemplateOutput, pnTemplateOutputSize, nTemplateOutputNum) : _UFScanner_.UFS_SelectTemplateEx(hScanner, nBufferSize, ppTemplateInput, pnTemplateInputSize, nTemplateInputNum, ppTemplateOutput, pnTemplateOutputSize, nTemplateOutputNum);
        }

        /// <summary>
        /// Width and height follow the file name, unlike
        /// UFS_GetCaptureImageBufferToWSQImageBufferVar, where the out length comes first.
        /// </summary>
        public static Int32 UFS_SaveCaptureImageBufferToWSQVar(IntPtr hScanner, float ratio, byte[] szFileName, Int32 nWidth, Int32 nHeight)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SaveCaptureImageBufferToWSQVar(hScanner, ratio, szFileName, nWidth, nHeight) : _UFScanner_.UFS_SaveCaptureImageBufferToWSQVar(hScanner, ratio, szFileName, nWidth, nHeight);
        }

        /// <summary>
        /// Both file names are byte arrays prepared by the caller.
        /// </summary>
        public static Int32 UFS_DecompressWSQBMP(IntPtr hScanner, byte[] wsqFile, byte[] bmpFile)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_DecompressWSQBMP(hScanner, wsqFile, bmpFile) : _UFScanner_.UFS_DecompressWSQBMP(hScanner, wsqFile, bmpFile);
        }

        /// <summary>
        /// The input length is passed explicitly, while the output length comes back through an
        /// out.
        /// </summary>
        public static Int32 UFS_DecompressWSQBMPMem(IntPtr hScanner, byte[] wsqBuffer, Int32 wsqBufferLen, byte[] bmpBuffer, out Int32 bmpBufferLen)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_DecompressWSQBMPMem(hScanner, wsqBuffer, wsqBufferLen, bmpBuffer, out bmpBufferLen) : _UFScanner_.UFS_DecompressWSQBMPMem(hScanner, wsqBuffer, wsqBufferLen, bmpBuffer, out bmpBufferLen);
        }

        /// <summary>
        /// The image, its width and height go in, and the quality comes back through an out; the
        /// wrapper does not check that the array matches the given width and height.
        /// </summary>
        public static Int32 UFS_GetFPQuality(IntPtr hScanner, byte[] pFPImage, Int32 nWidth, Int32 nHeight, out Int32 pnFPQuality)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetFPQuality(hScanner, pFPImage, nWidth, nHeight, out pnFPQuality) : _UFScanner_.UFS_GetFPQuality(hScanner, pFPImage, nWidth, nHeight, out pnFPQuality);
        }

        /// <summary>
        /// Lengths travel as Int32 arrays rather than as ref or out, so the caller allocates them
        /// and reads them back after the call.
        /// </summary>
        public static Int32 UFS_EnrollUI(IntPtr hScanner, Int32 nTimeout, Int32 nOptions, byte[] pUF_FIR_Buf, Int32[] pUF_FIR_Buf_Len, byte[] pISO_FIR_Buf, Int32[] pISO_FIR_Buf_Len, byte[] pImages_Path, byte[] pImages_buf, Int32[] pImages_Buf_Len)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_EnrollUI(hScanner, nTimeout, nOptions, pUF_FIR_Buf, pUF_FIR_Buf_Len, pISO_FIR_Buf, pISO_FIR_Buf_Len, pImages_Path, pImages_buf, pImages_Buf_Len) : _UFScanner_.UFS_EnrollUI(hScanner, nTimeout, nOptions, pUF_FIR_Buf, pUF_FIR_Buf_Len, pISO_FIR_Buf, pISO_FIR_Buf_Len, pImages_Path, pImages_buf, pImages_Buf_Len);
        }

        /// <summary>
        /// Width, height and quality come back as outs, while the image buffer and the path are
        /// caller arrays.
        /// </summary>
        public static Int32 UFS_CaptureSingleUI(IntPtr hScanner, Int32 nTimeout, Int32 nOptions, byte[] pImage_buf, out Int32 nImage_width, out Int32 nImage_height, byte[] pImages_Path, out Int32 nFingerQ)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_CaptureSingleUI(hScanner, nTimeout, nOptions, pImage_buf, out nImage_width, out nImage_height, pImages_Path, out nFingerQ) : _UFScanner_.UFS_CaptureSingleUI(hScanner, nTimeout, nOptions, pImage_buf, out nImage_width, out nImage_height, pImages_Path, out nFingerQ);
        }

        /// <summary>
        /// The captured length comes back in an Int32 array rather than an out, following the
        /// UFS_EnrollUI convention.
        /// </summary>
        public static Int32 UFS_CaptureSingleUIEx(IntPtr hScanner, Int32 nTimeout, Int32 nOptions, byte[] pCapture_buf, Int32[] pnCaptured_Buf_Len, out Int32 nFingerQ)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_CaptureSingleUIEx(hScanner, nTimeout, nOptions, pCapture_buf, pnCaptured_Buf_Len, out nFingerQ) : _UFScanner_.UFS_CaptureSingleUIEx(hScanner, nTimeout, nOptions, pCapture_buf, pnCaptured_Buf_Len, out nFingerQ);
        }

        /// <summary>
        /// The template type is passed by value and the finger index comes back through an out.
        /// </summary>
        public static Int32 UFS_VerifyUI(IntPtr hScanner, Int32 nTimeout, Int32 nOptions, Int32 nFPTemplateType, byte[] pFIR_Buf, Int32[] pFIR_Buf_Len, byte[] pImage_Name, out Int32 nFingerIndex)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_VerifyUI(hScanner, nTimeout, nOptions, nFPTemplateType, pFIR_Buf, pFIR_Buf_Len, pImage_Name, out nFingerIndex) : _UFScanner_.UFS_VerifyUI(hScanner, nTimeout, nOptions, nFPTemplateType, pFIR_Buf, pFIR_Buf_Len, pImage_Name, out nFingerIndex);
        }

        /// <summary>
        /// Reports one Int32 flag through an out; nothing is cached for a later call.
        /// </summary>
        public static Int32 UFS_GetLFDResult(IntPtr hScanner, out Int32 bIsFakeFinger)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetLFDResult(hScanner, out bIsFakeFinger) : _UFScanner_.UFS_GetLFDResult(hScanner, out bIsFakeFinger);
        }

        /// <summary>
        /// Takes a raw image with its dimensions and returns a score through an out, with no size
        /// check here.
        /// </summary>
        public static Int32 UFS_GetLFDScore(IntPtr hScanner, byte[] pRAWImg, Int32 nWidth, Int32 nHeight, out Int32 nScore)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetLFDScore(hScanner, pRAWImg, nWidth, nHeight, out nScore) : _UFScanner_.UFS_GetLFDScore(hScanner, pRAWImg, nWidth, nHeight, out nScore);
        }

        /// <summary>
        /// Handle-only call, forwarded unchanged like UFS_CaptureSingleImage.
        /// </summary>
        public static Int32 UFS_CaptureSingleImageOnDevice(IntPtr hScanner)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_CaptureSingleImageOnDevice(hScanner) : _UFScanner_.UFS_CaptureSingleImageOnDevice(hScanner);
        }

        /// <summary>
        /// Same buffer-plus-outs shape as UFS_Extract.
        /// </summary>
        public static Int32 UFS_ExtractOnDevice(IntPtr hScanner, byte[] pTemplate, out Int32 pnTemplateSize, out Int32 pnEnrollQuality)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_ExtractOnDevice(hScanner, pTemplate, out pnTemplateSize, out pnEnrollQuality) : _UFScanner_.UFS_ExtractOnDevice(hScanner, pTemplate, out pnTemplateSize, out pnEnrollQuality);
        }

        /// <summary>
        /// Takes only the handle; no data is supplied through this wrapper.
        /// </summary>
        public static Int32 UFS_ExtractBySendedDataOnDevice(IntPtr hScanner)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_ExtractBySendedDataOnDevice(hScanner) : _UFScanner_.UFS_ExtractBySendedDataOnDevice(hScanner);
        }

        /// <summary>
        /// The key array and the Int32 mode go straight through, with no check on the key length.
        /// </summary>
        public static Int32 UFS_SetSecureDataMode(IntPtr hScanner, byte[] pKey, Int32 mode)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SetSecureDataMode(hScanner, pKey, mode) : _UFScanner_.UFS_SetSecureDataMode(hScanner, pKey, mode);
        }

        /// <summary>
        /// The mode comes back through an out as a plain Int32.
        /// </summary>
        public static Int32 UFS_GetSecureDataMode(IntPtr hScanner, out Int32 mode)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetSecureDataMode(hScanner, out mode) : _UFScanner_.UFS_GetSecureDataMode(hScanner, out mode);
        }

        /// <summary>
        /// Unlike the template versions, the output size here is an out, so the caller need not set
        /// it beforehand.
        /// </summary>
        public static Int32 UFS_EncryptImage(IntPtr hScanner, byte[] imageInput, Int32 imageInputSize, byte[] imageOutput, out Int32 imageOutputSize)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_EncryptImage(hScanner, imageInput, imageInputSize, imageOutput, out imageOutputSize) : _UFScanner_.UFS_EncryptImage(hScanner, imageInput, imageInputSize, imageOutput, out imageOutputSize);
        }

        /// <summary>
        /// Mirrors UFS_EncryptImage, with the same out output size.
        /// </summary>
        public static Int32 UFS_DecryptImage(IntPtr hScanner, byte[] imageInput, Int32 imageInputSize, byte[] imageOutput, out Int32 imageOutputSize)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_DecryptImage(hScanner, imageInput, imageInputSize, imageOutput, out imageOutputSize) : _UFScanner_.UFS_DecryptImage(hScanner, imageInput, imageInputSize, imageOutput, out imageOutputSize);
        }

        /// <summary>
        /// Same shape as UFS_GetCaptureImageBuffer: a caller-sized array with no length beside it.
        /// </summary>
        public static Int32 UFS_GetCaptureImageBufferFromDevice(IntPtr hScanner, byte[] pImageData)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetCaptureImageBufferFromDevice(hScanner, pImageData) : _UFScanner_.UFS_GetCaptureImageBufferFromDevice(hScanner, pImageData);
        }

        /// <summary>
        /// Array plus out length, as in the non-device BMP variant.
        /// </summary>
        public static Int32 UFS_GetCaptureImageBufferToBMPImageBufferFromDevice(IntPtr hScanner, byte[] pImageData, out Int32 pImageDataLength)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetCaptureImageBufferToBMPImageBufferFromDevice(hScanner, pImageData, out pImageDataLength) : _UFScanner_.UFS_GetCaptureImageBufferToBMPImageBufferFromDevice(hScanner, pImageData, out pImageDataLength);
        }

        /// <summary>
        /// Array plus out length, as in the non-device 19794_4 variant.
        /// </summary>
        public static Int32 UFS_GetCaptureImageBufferTo19794_4ImageBufferFromDevice(IntPtr hScanner, byte[] pImageData, out Int32 pImageDataLength)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetCaptureImageBufferTo19794_4ImageBufferFromDevice(hScanner, pImageData, out pImageDataLength) : _UFScanner_.UFS_GetCaptureImageBufferTo19794_4ImageBufferFromDevice(hScanner, pImageData, out pImageDataLength);
        }

        /// <summary>
        /// ratio, the array and the out length follow the order of the non-device WSQ method.
        /// </summary>
        public static Int32 UFS_GetCaptureImageBufferToWSQImageBufferFromDevice(IntPtr hScanner, float ratio, byte[] wsqData, out Int32 wsqDataLen)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetCaptureImageBufferToWSQImageBufferFromDevice(hScanner, ratio, wsqData, out wsqDataLen) : _UFScanner_.UFS_GetCaptureImageBufferToWSQImageBufferFromDevice(hScanner, ratio, wsqData, out wsqDataLen);
        }

        /// <summary>
        /// The template type is taken by value, like UFS_SetTemplateType.
        /// </summary>
        public static Int32 UFS_SetDeviceTemplateType(IntPtr hScanner, Int32 nTemplateType)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SetDeviceTemplateType(hScanner, nTemplateType) : _UFScanner_.UFS_SetDeviceTemplateType(hScanner, nTemplateType);
        }

        /// <summary>
        /// The type comes back through an out, unlike UFS_GetTemplateType's raw pointer.
        /// </summary>
        public static Int32 UFS_GetDeviceTemplateType(IntPtr hScanner, out Int32 nTemplateType)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetDeviceTemplateType(hScanner, out nTemplateType) : _UFScanner_.UFS_GetDeviceTemplateType(hScanner, out nTemplateType);
        }

        /// <summary>
        /// The score comes back through an out.
        /// </summary>
        public static Int32 UFS_GetLFDLastScoreFromDevice(IntPtr hScanner, out Int32 pnScore)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_GetLFDLastScoreFromDevice(hScanner, out pnScore) : _UFScanner_.UFS_GetLFDLastScoreFromDevice(hScanner, out pnScore);
        }

        /// <summary>
        /// The result flag comes back as an Int32 out, separate from the status code the method
        /// returns.
        /// </summary>
        public static Int32 UFS_VerifyWithCaptureOnDevice(IntPtr hScanner, out Int32 bVerifySucceed)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_VerifyWithCaptureOnDevice(hScanner, out bVerifySucceed) : _UFScanner_.UFS_VerifyWithCaptureOnDevice(hScanner, out bVerifySucceed);
        }

        /// <summary>
        /// The buffer size and the template type go through as given, with no comparison against
        /// templateBuffer.Length.
        /// </summary>
        public static Int32 UFS_SendTemplateToDevice(IntPtr hScanner, byte[] templateBuffer, Int32 templateBufferSize, Int32 templateType)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SendTemplateToDevice(hScanner, templateBuffer, templateBufferSize, templateType) : _UFScanner_.UFS_SendTemplateToDevice(hScanner, templateBuffer, templateBufferSize, templateType);
        }

        /// <summary>
        /// The last four Int32 arguments are positional, and both branches keep the order width,
        /// height, imageFormat, imageSize.
        /// </summary>
        public static Int32 UFS_SendImageToDevice(IntPtr hScanner, byte[] imageBuffer, Int32 width, Int32 height, Int32 imageFormat, Int32 imageSize)
        {
            return Environment.Is64BitProcess ? _UFScanner_x64.UFS_SendImageToDevice(hScanner, imageBuffer, width, height, imageFormat, imageSize) : _UFScanner_.UFS_SendImageToDevice(hScanner, imageBuffer, width, height, imageFormat, imageSize);
        }
    }
}
