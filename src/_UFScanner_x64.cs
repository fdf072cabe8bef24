using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Brirono
{
    /*
     * 1. UFScanner Library API
     */
    internal class _UFScanner_x64
    {
        /* 1.1 Base library(Initialization or uninitialization) */
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_Init();

        /// <summary>
        /// The library is loaded at the first call of any extern here, not at startup. A missing or
        /// unloadable x64\UFScanner.dll therefore shows up at that call as DllNotFoundException or
        /// BadImageFormatException. Every function returns an Int32 that can be cast to UFS_STATUS.
        /// A code not listed there still casts without error but has no name.
        /// </summary>
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_Update();

        /// <summary>
        /// A delegate handed to UFS_SetScannerCallback, UFS_StartCapturing or UFS_StartAutoCapture
        /// is turned into a native function pointer that lives only as long as the managed
        /// delegate. Keep a reference to it until the callback is removed or capture is aborted.
        /// Otherwise the garbage collector may reclaim it while native code can still call it.
        /// </summary>
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_Uninit();

        /* 1.2 Scanner Manager */
        // Set scanner insertion/removing callback function.
        // ScannerProc: callback function when a scanner device plugged or unpluged.
        // pParam: a pointer that is used as a user parameter to the UFS_SCANNER_PROC function.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SetScannerCallback(_UFScanner.UFS_SCANNER_PROC ScannerProc, IntPtr pParam);

        // Remove scanner insertion/removing callback function.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_RemoveScannerCallback();

        // Get current scanner number which is inserted.
        // nScannerNumber:  If success, returns current scanner number which are inserted.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetScannerNumber(out Int32 nScannerNumber);

        // Get a scanner handle with index.
        // nScannerIndex:   The index of scanner, must be less then current scanner number.
        // hScanner:        If success, returns the scanner handle.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetScannerHandle(Int32 nScannerIndex, out IntPtr hScanner);

        // Same with UFS_GetScannerHandle.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetScannerHandleByID(byte[] szScannerID, out IntPtr hScanner);

        // Get the index of scanner handle.
        // UFS_GetScannerIndex is the inverse function of UFS_GetScannerHandle.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetScannerIndex(IntPtr hScanner, out Int32 nScannerIndex);

        /* 1.3 Scanner information */
        // Get the scanner identifier.
        // szScannerID:     The unique identifier of the scanner.
        //                  The length of szScannerID should be at least UFS_SCANNER_ID_MAX_LENGTH bytes.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetScannerID(IntPtr hScanner, IntPtr szScannerID);

        // Obtain the company ID for this Biomini Device.
        // szCompanyID:     The unique identifier of the scanner.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetCompanyID(IntPtr hScanner, byte[] szCompanyID);

        // Get the scanner type.
        // nScannerType:    The integer value represents the scanner type.
        //                      1001 : SFR200
        //                      1002 : SFR300
        //                      1003 : SFR300v2
        //                      1004 : SFR500
        //                      1005 : SFR600
        //                      1006 : SFR410
        //                      1007 : SFR550
        //                      1008 : SFR700
        //                      1010 : BMSS (BFR200)
        //                      1011 : BMS2S (BFR210)
        //                      1012 : BMS3
        //                      1013 : BMS2WH
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetScannerType(IntPtr hScanner, out Int32 nScannerType);

        /* 1.4 Scanner Control */
        // Get the control parameter of scanner.
        // nParam:  One of UFS_PARAM_* describes whick parameter will be gathered.
        //          The parameters are described in 2.3. Scanner Parameters.
        // pValue:  Gathered value.
        //          The type of pValue is described in each UFS_PARAM_*.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetParameter(IntPtr hScanner, Int32 nParam, IntPtr pValue);

        // Set the control parameter of scanner.
        // nParam:  One of UFS_PARAM_* describes whick parameter will be gathered.
        //          The parameters are described in 2.3. Scanner Parameters.
        // pValue:  Parameter value to set.
        // The type of pValue is described in each UFS_PARAM_*.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SetParameter(IntPtr hScanner, Int32 nParam, IntPtr pValue);

        /* 1.5 Scanner Capture */
        // Check the sensor and return whether the sensor is on.
        // bSensorOn:   The result value. If the sensor is on, bSensorOn == 1. Otherwise bSensorOn == 0.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_IsSensorOn(IntPtr hScanner, out Int32 bSensorOn);

        // Check if the finger is on the sensor.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_IsFingerOn(IntPtr hScanner, out Int32 bFingerOn);

        // Capture a fingerprint image on the scanner and return.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_CaptureSingleImage(IntPtr hScanner);

        // Start capturing.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_StartCapturing(IntPtr hScanner, _UFScanner.UFS_CAPTURE_PROC CaptureProc, IntPtr pParam);

        // Start automatic capturing.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_StartAutoCapture(IntPtr hScanner, _UFScanner.UFS_CAPTURE_PROC CaptureProc, IntPtr pParam);

        // Check whether the scanner is capturing.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_IsCapturing(IntPtr hScanner, out Int32 bCapturing);

        // Stop capturing.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_AbortCapturing(IntPtr hScanner);

        // Extract the template.
        // Template:    the template buffer.
        // TemplateSize:    returns the size of Template.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_Extract(IntPtr hScanner, byte[] Template, out Int32 TemplateSize, out Int32 nEnrollQuality);

        // Extract the template.
        //
        // UFS_Extract object is retired. You should use UFS_ExtractEx to extract
        // 384 byte template (nBuffer = UFS_TEMPLATE_SIZE) or 512 byte template (nBuffer = UFS_TEMPLATE_SIZE * 2)
        //
        // nBufferSize :    Select the size of template buffer. 
        //                  should be (1) UFS_TEMPLATE_SIZE(UFS_TEMPLATE_SIZE is defined in UFS_Define.h. At least 384) or (2) UFS_TEMPLATE_SIZE * 2
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_ExtractEx(IntPtr hScanner, Int32 nBufferSize, byte[] Template, out Int32 TemplateSize, out Int32 nEnrollQuality);

        // Specifies the encryption key used in the encryption and decryption of the template.
        // UFS_SetEncryptionKey object is retired. You should use UFS_SetEncryptionKeyEx.
        // AES_CIPHER_MODEs were supported in UFScanner SDK v3.9.6 or later, but some AES_CIPHER_MODEs are not recommended.
        // If the pKey is NULL, no encryption is applied. In this case, the key size should be 32bytes.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SetEncryptionKey(IntPtr hScanner, byte[] pKey);

        // Specifies the encryption key used in the encryption and decryption mode, and template.
        // AES_CIPHER_MODEs were supported in UFScanner SDK v3.9.6 or later, but some AES_CIPHER_MODEs are not recommended.
        // If the pKey is NULL, the default encryption key is used. In this case, the default key length is set to 16byte.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SetEncryptionKeyEx(IntPtr hScanner, Int32 nAESBlockMode, byte[] pKey, byte[] pInitialVector);

        // Encryption template.
        // AES_CIPHER_MODEs were supported in UFScanner SDK v3.9.6 or later, but some AES_CIPHER_MODEs are not recommended.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_EncryptTemplate(IntPtr hScanner, byte[] pTemplateInput, Int32 nTemplateInputSize, byte[] pTemplateOutput, ref Int32 pnTemplateOutputSize);

        // Decryption template.
        // AES_CIPHER_MODEs were supported in UFScanner SDK v3.9.6 or later, but some AES_CIPHER_MODEs are not recommended.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_DecryptTemplate(IntPtr hScanner, byte[] pTemplateInput, Int32 nTemplateInputSize, byte[] pTemplateOutput, ref Int32 pnTemplateOutputSize);

        // Get the information of the captured image.
        // If this length is -1, nWidth, nHeight ,and nResolution are invalid.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetCaptureImageBufferInfo(IntPtr hScanner, out Int32 nWidth, out Int32 nHeight, out Int32 nResolution);

        // Get the raw captured image data.
        // ImageData buffer's x and y size should be UFScannerCaptureEventArgs.CaptureImageSize.Width and UFScannerCaptureEventArgs.CaptureImageSize.Height
        // ImageData returns captured raw BMP image data.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetCaptureImageBuffer(IntPtr hScanner, byte[] ImageData);

        // Get the raw captured BMP image file buffer.
        //
        // ImageData buffer's x and y size should be UFScannerCaptureEventArgs.CaptureImageSize.Width and UFScannerCaptureEventArgs.CaptureImageSize.Height
        // ImageData returns captured BMP image data.
        // nImageDataLength returns ImageData length.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetCaptureImageBufferToBMPImageBuffer(IntPtr hScanner, byte[] ImageData, out Int32 nImageDataLength);

        // Get ISO 19794-4:2005 compressed image file buffer.
        //
        // ImageData buffer's x and y size should be UFScannerCaptureEventArgs.CaptureImageSize
        // ImageData returns captured compressed image data.
        // nImageDataLength returns ImageData length.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetCaptureImageBufferTo19794_4ImageBuffer(IntPtr hScanner, byte[] ImageData, out Int32 nImageDataLength);

        // Get ISO 19794-4 compressed image file buffer.
        //
        // ImageData buffer's x and y size should be inputImageWidth and inputImageHeight
        // ImageData returns captured compressed image data.
        // nImageDataLength returns ImageData length.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetCaptureImageBufferTo19794_4ImageBufferEx(IntPtr hScanner, byte[] inputImage, Int32 inputImageLength, Int32 inputImageWidth, Int32 inputImageHeight, Int32 fingerPosition, Int32 compressionMode, Int32 version, byte[] ImageData, out Int32 nImageDataLength);

        // Save the captured image to memory with WSQ format.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetCaptureImageBufferToWSQImageBuffer(IntPtr hScanner, float ratio, byte[] wsqData, out Int32 wsqDataLen);

        // Save the captured image to memory with WSQ format.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetCaptureImageBufferToWSQImageBufferVar(IntPtr hScanner, float ratio, byte[] ImageData, out Int32 wsqDataLen, Int32 nImageWidth, Int32 nImageHeight);

        // Draw the captured image with specified rectangle.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_DrawCaptureImageBuffer(IntPtr hScanner, IntPtr hDC, Int32 nLeft, Int32 nTop, Int32 nRight, Int32 nBottom, Int32 bCore);

        // Save the captured image to a file which is a part of ISO/IEC 19794-4 template.
        // szFileName: file name.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SaveCaptureImageBufferTo38104(IntPtr hScanner, byte[] szFileName);

        // Save the captured image to a file which is in BMP format.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SaveCaptureImageBufferToBMP(IntPtr hScanner, byte[] szFileName);

        // Save the captured image to a file which is in ISO/IEC 19794-4 format that can be recognized by other applications.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SaveCaptureImageBufferTo19794_4(IntPtr hScanner, byte[] szFileName);

        // Clear the captured image.
        // This will cause UFS_GetCaptureImageBufferInfo failure if you clear a captured image.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_ClearCaptureImageBuffer(IntPtr hScanner);

        // Save the captured image to a file with WSQ format.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SaveCaptureImageBufferToWSQ(IntPtr hScanner, float ratio, byte[] szFileName);

        // Set the template type.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SetTemplateType(IntPtr hScanner, Int32 nTemplateType);

        // Get the template type.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetTemplateType(IntPtr hScanner, IntPtr pTemplateType);

        // Get the feature number of current template.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetFeatureNumber(IntPtr hScanner, byte[] Template, Int32 TemplateSize, out Int32 nFeatureNumber);

        // Get the error message with UFS_STATUS value.
        // UFScanner v3.9.6 or later supports this function.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetErrorString(UFS_STATUS res, byte[] szErrorString);
        /// <summary>
        /// Both overloads bind to the same native export, UFS_GetErrorString, and C# picks one by
        /// the type of the second argument. The byte[] form is pinned and passed as a bare pointer
        /// with no length, so it must already be long enough for the text written into it. In this
        /// IntPtr form the caller allocates the unmanaged memory, for example with
        /// Marshal.AllocHGlobal, reads the text back itself, and frees the memory afterwards. The
        /// pointer only has to stay valid for the duration of the call.
        /// </summary>
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetErrorString(UFS_STATUS res, IntPtr szErrorString);
        
        // Draw the feature points of the captured image.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_DrawFeatureBuffer(IntPtr hScanner, IntPtr hDC, Int32 nLeft, Int32 nTop, Int32 nRight, Int32 nBottom, Int32 bCore);

        // Select templates.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SelectTemplate(IntPtr hScanner, IntPtr[] ppTemplateInput, Int32[] pnTemplateInputSize, Int32 nTemplateInputNum, IntPtr[] ppTemplateOutput, Int32[] pnTemplateOutputSize, Int32 nTemplateOutputNum);

        /// <summary>
        /// A rectangular byte[,] is passed as one contiguous row-major block, not as an array of
        /// row pointers. The IntPtr[] overload above passes one separate pointer per template
        /// instead. With byte[3, 384], for example, the block is 1152 bytes and the third template
        /// starts at offset 768. The Int32[] size arrays are blittable, so they are pinned for the
        /// call, and values the native side writes into them are visible afterwards. Nothing here
        /// checks nTemplateInputNum or nTemplateOutputNum against the array lengths.
        /// </summary>
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SelectTemplate(IntPtr hScanner, byte[,] ppTemplateInput, Int32[] pnTemplateInputSize, Int32 nTemplateInputNum, byte[,] ppTemplateOutput, Int32[] pnTemplateOutputSize, Int32 nTemplateOutputNum);

        // Select templates.
        // If the size of the template is 512 bytes, you should use this function.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SelectTemplateEx(IntPtr hScanner, Int32 nBufferSize, IntPtr[] ppTemplateInput, Int32[] pnTemplateInputSize, Int32 nTemplateInputNum, IntPtr[] ppTemplateOutput, Int32[] pnTemplateOutputSize, Int32 nTemplateOutputNum);

        /// <summary>
        /// Same layout as the byte[,] form of UFS_SelectTemplate: each row is one fixed-width slot
        /// in a single contiguous block. The marshaler does not compare nBufferSize with
        /// GetLength(1), or the counts with GetLength(0). The native side receives only the
        /// pointers and the numbers passed.
        /// </summary>
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SelectTemplateEx(IntPtr hScanner, Int32 nBufferSize, byte[,] ppTemplateInput, Int32[] pnTemplateInputSize, Int32 nTemplateInputNum, byte[,] ppTemplateOutput, Int32[] pnTemplateOutputSize, Int32 nTemplateOutputNum);

        // Save the captured image to a file with WSQ format.
        // It sepecifies width and height of WSQ file.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SaveCaptureImageBufferToWSQVar(IntPtr hScanner, float ratio, byte[] szFileName, Int32 nWidth, Int32 nHeight);

        // Decompress WSQ file and save to BMP file.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_DecompressWSQBMP(IntPtr hScanner, byte[] wsqFile, byte[] bmpFile);
        // Decompress WSQ buffer and save to BMP buffer.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_DecompressWSQBMPMem(IntPtr hScanner, byte[] wsqBuffer, Int32 wsqBufferLen, byte[] bmpBuffer, out Int32 bmpBufferLen);

        // Verify quality of Fingerprint imageBuffer
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetFPQuality(IntPtr hScanner, byte[] pFPImage, Int32 nWidth, Int32 nHeight, out Int32 pnFPQuality);

        // Enroll fingerprint with UI in SDK
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_EnrollUI(IntPtr hScanner, Int32 nTimeout, Int32 nOptions,
            byte[] pUF_FIR_Buf, Int32[] pUF_FIR_Buf_Len,
            byte[] pISO_FIR_Buf, Int32[] pISO_FIR_Buf_Len,
            byte[] pImages_Path, byte[] pImages_buf, Int32[] pImages_Buf_Len);

        // Capture fingerprint image with UI in SDK
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_CaptureSingleUI(IntPtr hScanner, Int32 nTimeout, Int32 nOptions,
        byte[] pImage_buf, out Int32 nImage_width, out Int32 nImage_height, byte[] pImages_Path, out Int32 nFingerQ);
        
        /// <summary>
        /// pnCaptured_Buf_Len is an Int32[] rather than out Int32, so the caller supplies an array
        /// and reads element 0 after the call. Being blittable, it is pinned and native writes show
        /// up directly in it. pCapture_buf is passed as a pointer with no length of its own, so it
        /// must be allocated large enough before the call.
        /// </summary>
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_CaptureSingleUIEx(IntPtr hScanner, Int32 nTimeout, Int32 nOptions, byte[] pCapture_buf, Int32[] pnCaptured_Buf_Len, out Int32 nFingerQ);

        // Verify fingerprint with UI in SDK
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_VerifyUI(IntPtr hScanner, Int32 nTimeout, Int32 nOptions,
            Int32 nFPTemplateType, byte[] pFIR_Buf, Int32[] pFIR_Buf_Len, byte[] pImage_Name, out Int32 nFingerIndex);
        
        // Check Liveness result with capturing
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetLFDResult(IntPtr hScanner, out Int32 bIsFakeFinger);

        // Check Liveness score with input image
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetLFDScore(IntPtr hScanner, byte[] pRAWImg, Int32 nWidth, Int32 nHeight, out Int32 nScore);
        
        // Capture fingerprint image on device
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_CaptureSingleImageOnDevice(IntPtr hScanner);

        // Extract template on device
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_ExtractOnDevice(IntPtr hScanner, byte[] pTemplate, out Int32 pnTemplateSize, out Int32 pnEnrollQuality);

        // Extract template on device by sended data.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_ExtractBySendedDataOnDevice(IntPtr hScanner);

        // Set Secure mode
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SetSecureDataMode(IntPtr hScanner, byte[] pKey, Int32 mode);

        // Get Secure mode
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetSecureDataMode(IntPtr hScanner, out Int32 mode);

        // Encrypt Image data.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_EncryptImage(IntPtr hScanner, 
            byte[] imageInput, Int32 imageInputSize, 
            byte[] imageOutput, out Int32 imageOutputSize);

        // Decrypt Image data.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_DecryptImage(IntPtr hScanner,
            byte[] imageInput, Int32 imageInputSize,
            byte[] imageOutput, out Int32 imageOutputSize);

        // Get Image data.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetCaptureImageBufferFromDevice(IntPtr hScanner, byte[] pImageData);

        // Get BMP Image data.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetCaptureImageBufferToBMPImageBufferFromDevice(IntPtr hScanner, byte[] pImageData, out Int32 pImageDataLength);

        // Get ISO19794_4 Image data.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetCaptureImageBufferTo19794_4ImageBufferFromDevice(IntPtr hScanner, byte[] pImageData, out Int32 pImageDataLength);

        // Get WSQ Image data.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetCaptureImageBufferToWSQImageBufferFromDevice(IntPtr hScanner, float ratio, byte[] wsqData, out Int32 wsqDataLen);

        // Set template type
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SetDeviceTemplateType(IntPtr hScanner, Int32 nTemplateType);

        // Get template type
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetDeviceTemplateType(IntPtr hScanner, out Int32 nTemplateType);

        // Get liveness last score on device
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_GetLFDLastScoreFromDevice(IntPtr hScanner, out Int32 pnScore);


        // Verify template with captured image.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_VerifyWithCaptureOnDevice(IntPtr hScanner, out Int32 bVerifySucceed);

        // Send Template from System to Device. Using Flash region.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SendTemplateToDevice(IntPtr hScanner, byte[] templateBuffer, Int32 templateBufferSize, Int32 templateType);

        // Send Image from System to Device. Using image buffer.
        [DllImport(@"x64\UFScanner.dll")]
        public static extern Int32 UFS_SendImageToDevice(IntPtr hScanner, byte[] imageBuffer, Int32 width, Int32 height, Int32 imageFormat, Int32 imageSize);
    }
}
