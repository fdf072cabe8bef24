using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Brirono
{
    /// <summary>
    /// Wraps the native _UFScanner functions for one scanner handle. Almost every member passes
    /// m_hScanner, which is IntPtr.Zero until a SetScanner overload succeeds. Native int results
    /// are cast straight to UFS_STATUS. Bitmaps built here are 8bpp grayscale, with widths padded
    /// to a multiple of 4.
    /// </summary>
    public class UFScanner
    {
		[DllImport("kernel32.dll")]
		static extern void RtlMoveMemory(IntPtr Destination, IntPtr Source, int Length);
        // 메모리 복사를 수행할 수 있는 Windows API 함수 선언

        // 이벤트, : 스캔 이미지를 이벤트로 전달
        public event UFS_CAPTURE_PROC CaptureEvent;

        private IntPtr m_hScanner;              // : 스캐너 핸들
        private string m_ScannerID;             // : 스캐너의 고유 ID
        private _UFScanner.UFS_CAPTURE_PROC m_CaptureProc;  // : 스캔 이벤트를 처리하는 함수 포인터
        
        private ColorPalette m_Palette;
        private Bitmap m_ImageFrame;            // : 이미지 프레임
        private Rectangle m_ImageFrameRect;     // : 이미지 프레임의 영역을 나타냄

        /*
        
        초기화 및 주요 멤버 변수 설명:
        m_hScanner는 스캐너 장치와 상호작용할 수 있는 핸들을 저장하는 IntPtr 타입 변수이다.
        m_ScannerID는 스캐너 장치의 고유 식별자를 저장한다.
        m_CaptureProc은 스캐너에서 스캔 이미지가 전달될 때 호출될 콜백 함수를 정의한다.
        m_Palette는 캡처된 이미지에 사용할 색상 팔레트를 정의한다.
        m_ImageFrame은 캡처 버퍼 크기로 생성되는 Bitmap 객체이다.
        m_ImageFrameRect는 이미지 프레임의 전체 크기와 위치를 나타내는 구조체이다.
        이 변수들은 Brirono.UFScanner 클래스의 주요 작동 부분을 관리하며, 스캐너 장치와 소프트웨어 간 상호 작용을 지원한다.
        */
        

        // 초기화: 색상 팔레트, 이미지 프레임 초기화 메서드
        private bool InitializeImageFrame()
        {
            // The delegate is kept in a field because StartCapturing and StartAutoCapture hand it
            // to native code as a function pointer, and a delegate held only by a local could be
            // garbage-collected while the scanner still calls it. It is assigned only here, so a
            // SetScanner overload must have reached InitializeImageFrame before capturing starts.
            m_CaptureProc = new _UFScanner.UFS_CAPTURE_PROC(CaptureProc);

            // ColorPalette has no public constructor, so a throwaway 1x1 indexed bitmap supplies a
            // 256-entry palette object. The bitmap is disposed right away, and only the palette is
            // kept.
            Bitmap dummyImage = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
            m_Palette = dummyImage.Palette;

            dummyImage.Dispose();

            for (int i = 0; i < 256; i++)
            {
                // Index i maps to gray level i, from 0 black to 255 white, so raw sensor bytes
                // display as grayscale without conversion. This one palette is reused by every
                // bitmap the class builds.
                m_Palette.Entries[i] = Color.FromArgb(i, i, i);
            }

            int width, height, resolution;

            // On failure, m_Palette and m_CaptureProc are already set but the frame is not
            // created. SetScanner turns false into UFS_STATUS.ERROR.
            if (_UFScanner.UFS_GetCaptureImageBufferInfo(m_hScanner, out width, out height, out resolution) != (int)UFS_STATUS.OK)
                return false;

            // Rows of an 8bpp bitmap are padded to a multiple of 4 bytes, so the width is rounded
            // up. Width 261 gives 261 % 4 = 1 and stride 261 + 3 = 264, while width 260 stays 260.
            int stride = (width % 4 == 0) ? width : width + (4 - width % 4);

            m_ImageFrameRect = new Rectangle(0, 0, stride, height);
            // The frame is created at the padded width, so padding columns are part of the image.
            m_ImageFrame = new Bitmap(stride, height, PixelFormat.Format8bppIndexed);
            // Bitmap.Palette returns a copy, so the filled palette only takes effect when assigned
            // back like this.
            m_ImageFrame.Palette = m_Palette;

            return true;
        }

        // : 스캐너의 고유 ID를 반환하는 속성
        public string ID { get { return m_ScannerID; } }
        // : 제조사 ID를 반환하는 속성
        public string CompanyID
        {
            get
            {
                string companyID = "";
                // The company ID is read into a 3-byte buffer. The regex then drops every
                // character other than ASCII letters, digits, space and hyphen, which removes NUL
                // and other non-printable bytes. If the native call does not return OK, the result
                // is an empty string.
                byte[] companyIDBytes = new byte[3];
                
                if (_UFScanner.UFS_GetCompanyID(m_hScanner, companyIDBytes) == (int)UFS_STATUS.OK)
                    companyID = System.Text.Encoding.UTF8.GetString(companyIDBytes);
                Regex rgx = new Regex("[^a-zA-Z0-9 -]");

                return rgx.Replace(companyID, "");
            }

        }

        // : 스캐너의 ID를 받아오는 메서드
        private string GetScannerID(IntPtr hScanner)
        {
            // 64 bytes are allocated for the ID. PtrToStringAnsi stops at the first NUL byte.
            IntPtr ID = Marshal.AllocHGlobal(64);
            _UFScanner.UFS_GetScannerID(hScanner, ID);
            string scannerID = Marshal.PtrToStringAnsi(ID);
            Marshal.FreeHGlobal(ID);
            return scannerID;
        }


        // : 스캐너의 타임아웃 설정
        public int Timeout
        {
            get
            {
                // Each accessor of this form allocates a 4-byte unmanaged int, passes its pointer
                // to the native call, and frees it before returning. Nothing is kept between
                // calls.
                IntPtr timeout = Marshal.AllocHGlobal(sizeof(int));
                _UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.TIMEOUT, timeout);
                int result = Marshal.ReadInt32(timeout);
                Marshal.FreeHGlobal(timeout);
                return result;
            }
            set
            {
                IntPtr timeout = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(timeout, value);
                _UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.TIMEOUT, timeout);
                Marshal.FreeHGlobal(timeout);
            }
        }

        // : 스캐너의 밝기 설정
        public int Brightness
        {
            get
            {
                IntPtr brightness = Marshal.AllocHGlobal(sizeof(int));
                _UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.BRIGHTNESS, brightness);
                int result = Marshal.ReadInt32(brightness);
                Marshal.FreeHGlobal(brightness);
                return result;
            }
            set
            {
                IntPtr brightness = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(brightness, value);
                _UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.BRIGHTNESS, brightness);
                Marshal.FreeHGlobal(brightness);
            }
        }

        // : 오염 체크 레벨 설정
        public int DirtyCheckLevelDev
        {
            get
            {
                // Getters of this form return 0 when the native call does not return OK.
                int result = 0;
                IntPtr ptr = Marshal.AllocHGlobal(sizeof(int));
                if (_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.DIRTY_CHECK_LEVEL, ptr) == (int)UFS_STATUS.OK)
                {
                    result = Marshal.ReadInt32(ptr);
                }
                Marshal.FreeHGlobal(ptr);
                return result;
            }
            set
            {
                IntPtr dirtyCheckLevelDev = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(dirtyCheckLevelDev, value);
                _UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.DIRTY_CHECK_LEVEL, dirtyCheckLevelDev);
                Marshal.FreeHGlobal(dirtyCheckLevelDev);
            }
        }

        // : LFD 감지 레벨 설정
        public int LFDLevelDev
        {
            get
            {
                int result = 0;
                IntPtr lfdLevelDev = Marshal.AllocHGlobal(sizeof(int));
                if (_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.LFD_LEVEL_DEV, lfdLevelDev) == (int)UFS_STATUS.OK)
                {
                    result = Marshal.ReadInt32(lfdLevelDev);
                }
                Marshal.FreeHGlobal(lfdLevelDev);
                return result;
            }
            set
            {
                IntPtr lfdLevelDev = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(lfdLevelDev, value);
                _UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.LFD_LEVEL_DEV, lfdLevelDev);
                Marshal.FreeHGlobal(lfdLevelDev);
            }
        }

        // : LFD 점수 레벨 설정
        public int LFDScoreDev
        {
            get
            {
                int result = 0;
                IntPtr lfdScoreDev = Marshal.AllocHGlobal(sizeof(int));
                if (_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.LFD_SCORE_DEV, lfdScoreDev) == (int)UFS_STATUS.OK)
                {
                    result = Marshal.ReadInt32(lfdScoreDev);
                }
                Marshal.FreeHGlobal(lfdScoreDev);
                return result;
            }
            set
            {
                IntPtr lfdScoreDev = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(lfdScoreDev, value);
                _UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.LFD_SCORE_DEV, lfdScoreDev);
                Marshal.FreeHGlobal(lfdScoreDev);
            }
        }

        // : 외부 트리거 설정
        public bool ExternalTrigger
        {
            get
            {
                int result = 0;
                IntPtr ptr = Marshal.AllocHGlobal(sizeof(int));
                if (_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.EXTERNAL_TRIGGER, ptr) == (int)UFS_STATUS.OK)
                {
                    result = Marshal.ReadInt32(ptr);
                }
                Marshal.FreeHGlobal(ptr);
                // Only exactly 1 reads as true. 0, a failed read (result stays 0) and any other
                // value all read as false. The setter writes 1 or 0.
                if (result != 1)
                    return false;
                return true;
            }
            set
            {
                IntPtr externalTrigger = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(externalTrigger, value ? 1 : 0);
                _UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.EXTERNAL_TRIGGER, externalTrigger);
                Marshal.FreeHGlobal(externalTrigger);
            }
        }

        // : 이미지 180도 회전 설정
        public bool ImageRotation180Dev
        {
            get
            {
                int result = 0;
                IntPtr ptr = Marshal.AllocHGlobal(sizeof(int));
                if (_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.IMAGE_ROTATION_180_DEV, ptr) == (int)UFS_STATUS.OK)
                {
                    result = Marshal.ReadInt32(ptr);
                }
                Marshal.FreeHGlobal(ptr);
                if (result != 1)
                    return false;
                return true;
            }
            set
            {
                IntPtr imageRotation180Dev = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(imageRotation180Dev, value ? 1 : 0);
                _UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.IMAGE_ROTATION_180_DEV, imageRotation180Dev);
                Marshal.FreeHGlobal(imageRotation180Dev);
            }
        }

        // : 지문 템플릿 크기 설정
        public int TemplateSizeDev
        {
            get
            {
                int result = 0;
                IntPtr ptr = Marshal.AllocHGlobal(sizeof(int));
                if (_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.TEMPLATE_SIZE_DEV, ptr) == (int)UFS_STATUS.OK)
                {
                    result = Marshal.ReadInt32(ptr);
                }
                Marshal.FreeHGlobal(ptr);
                return result;
            }
            set
            {
                IntPtr templateSizeDev = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(templateSizeDev, value);
                _UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.TEMPLATE_SIZE_DEV, templateSizeDev);
                Marshal.FreeHGlobal(templateSizeDev);
            }
        }

        // : 보안 레벨 설정
        public int SecurityLevelDev
        {
            get
            {
                int result = 0;
                IntPtr ptr = Marshal.AllocHGlobal(sizeof(int));
                if (_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.SECURITY_LEVEL_DEV, ptr) == (int)UFS_STATUS.OK)
                {
                    result = Marshal.ReadInt32(ptr);
                }
                Marshal.FreeHGlobal(ptr);
                return result;
            }
            set
            {
                IntPtr securityLevelDev = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(securityLevelDev, value);
                _UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.SECURITY_LEVEL_DEV, securityLevelDev);
                Marshal.FreeHGlobal(securityLevelDev);
            }
        }

        // : 지문 템플릿 타입 설정
        public int DeviceTemplateType
        {
            get
            {
                int templateType;
                _UFScanner.UFS_GetDeviceTemplateType(m_hScanner, out templateType);
                return templateType;
            }
            set
            {
                _UFScanner.UFS_SetDeviceTemplateType(m_hScanner, value);
            }
        }

        // : 위조 지문 감지 레벨 설정
        public int DetectFake
        {
            get
            {
                IntPtr detectFake = Marshal.AllocHGlobal(sizeof(int));
                _UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.DETECT_FAKE, detectFake);
                int result = Marshal.ReadInt32(detectFake);
                Marshal.FreeHGlobal(detectFake);
                return result;
            }
            set
            {
                IntPtr detectFake = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(detectFake, value);
                _UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.DETECT_FAKE, detectFake);
                Marshal.FreeHGlobal(detectFake);
            }
        }

        // : LFD 점수 설정
        public int LfdScore
        {
            get
            {
                IntPtr lfdScore = Marshal.AllocHGlobal(sizeof(int));
                _UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.LFD_SCORE, lfdScore);
                int result = Marshal.ReadInt32(lfdScore);
                Marshal.FreeHGlobal(lfdScore);
                return result;
            }
            set
            {
                IntPtr lfdScore = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(lfdScore, value);
                _UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.LFD_SCORE, lfdScore);
                Marshal.FreeHGlobal(lfdScore);
            }
        }

        // : LFD 타입 설정
        public int LFDType
        {
            get
            {
                IntPtr lfdType = Marshal.AllocHGlobal(sizeof(int));
                _UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.LFD_TYPE, lfdType);
                int result = Marshal.ReadInt32(lfdType);
                Marshal.FreeHGlobal(lfdType);
                return result;
            }
            set
            {
                IntPtr lfdType = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(lfdType, value);
                _UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.LFD_TYPE, lfdType);
                Marshal.FreeHGlobal(lfdType);
            }
        }

        // : LFD 파일 경로 설정
        public string LFDFile
        {
            get
            {
                // 1024-byte buffer for the path. PtrToStringAnsi reads up to the first NUL.
                IntPtr lfdFile = Marshal.AllocHGlobal(1024);
                _UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.LFD_FILE, lfdFile);
                string result = Marshal.PtrToStringAnsi(lfdFile);
                Marshal.FreeHGlobal(lfdFile);
                return result;
            }
            set
            {
                // The ANSI copy is freed as soon as SetParameter returns, so the pointer is valid
                // only during that call.
                IntPtr lfdFile = Marshal.StringToHGlobalAnsi(value);
                _UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.LFD_FILE, lfdFile);
                Marshal.FreeHGlobal(lfdFile);
            }
        }

        // : 스캐너의 센서 레벨 설정
        public int Sensitivity
        {
            get
            {
                IntPtr sensitivity = Marshal.AllocHGlobal(sizeof(int));
                _UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.SENSITIVITY, sensitivity);
                int result = Marshal.ReadInt32(sensitivity);
                Marshal.FreeHGlobal(sensitivity);
                return result;
            }
            set
            {
                IntPtr sensitivity = Marshal.AllocHGlobal(sizeof(int));
                Marshal.WriteInt32(sensitivity, value);
                _UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.SENSITIVITY, sensitivity);
                Marshal.FreeHGlobal(sensitivity);
            }
        }

        // : 스캐너의 시리얼 번호를 반환
        public string Serial
        {
            get
            {
                // 64-byte buffer, read as an ANSI string up to the first NUL.
                IntPtr serial = Marshal.AllocHGlobal(64);
                _UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.SERIAL, serial);
                string result = Marshal.PtrToStringAnsi(serial);
                Marshal.FreeHGlobal(serial);
                return result;
            }
        }

		// : SDK의 버전 정보를 반환
		public string SdkVersion
		{
			get
			{
				IntPtr version = Marshal.AllocHGlobal(64);
                _UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.VERSION, version);
				string strVersion = Marshal.PtrToStringAnsi(version);
				Marshal.FreeHGlobal(version);
				return strVersion;
			}
		}

		// : SDK의 저작권 정보를 반환
		public string SdkCopyright
		{
			get
			{
				IntPtr copyright = Marshal.AllocHGlobal(64);
                _UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.COPYRIGHT, copyright);
				string strCopyright = Marshal.PtrToStringAnsi(copyright);
				Marshal.FreeHGlobal(copyright);
				return strCopyright;
			}
		}
		
		// : 지문 체크 플래그 설정
        public bool FINGER_CHECK
		{
			get
			{
				IntPtr fingerCheck = Marshal.AllocHGlobal(sizeof(int));
				_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.FINGER_CHECK, fingerCheck);
				int result = Marshal.ReadInt32(fingerCheck);
				Marshal.FreeHGlobal(fingerCheck);
				if (result != 1)
					return false;
				return true;
			}
			set
			{
				IntPtr fingerCheck = Marshal.AllocHGlobal(sizeof(int));
				Marshal.WriteInt32(fingerCheck, value ? 1 : 0);
				_UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.FINGER_CHECK, fingerCheck);
				Marshal.FreeHGlobal(fingerCheck);
			}
		}
		
		// : 스캐너 감지 코어 설정
        public bool DetectCore
		{
			get
			{
				IntPtr detectCore = Marshal.AllocHGlobal(sizeof(int));
				_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.DETECT_CORE, detectCore);
				int result = Marshal.ReadInt32(detectCore);
				Marshal.FreeHGlobal(detectCore);
				if (result != 1)
					return false;
				return true;
			}
			set
			{
                IntPtr detectCore = Marshal.AllocHGlobal(sizeof(int));
				Marshal.WriteInt32(detectCore, value ? 1 : 0);
				_UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.DETECT_CORE, detectCore);
				Marshal.FreeHGlobal(detectCore);
			}
		}
		
		// : LFD 가짜 값 설정
        public int LfdFakeValue
		{
			get
			{
				IntPtr lfdFake = Marshal.AllocHGlobal(sizeof(int));
				_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.DETECT_FAKE, lfdFake);
				int result = Marshal.ReadInt32(lfdFake);
				Marshal.FreeHGlobal(lfdFake);
				return result;
			}
			set
			{
				IntPtr lfdFake = Marshal.AllocHGlobal(sizeof(int));
				Marshal.WriteInt32(lfdFake, value);
				_UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.DETECT_FAKE, lfdFake);
				Marshal.FreeHGlobal(lfdFake);
			}
		}
		
		// : LFD 레벨 설정
        public int LfdLevel
		{
			get
			{
				IntPtr lfdLevel = Marshal.AllocHGlobal(sizeof(int));
				_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.DETECT_FAKE, lfdLevel);
				int result = Marshal.ReadInt32(lfdLevel);
				Marshal.FreeHGlobal(lfdLevel);
				return result;
			}
			set
			{
				IntPtr lfdLevel = Marshal.AllocHGlobal(sizeof(int));
				Marshal.WriteInt32(lfdLevel, value);
				_UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.DETECT_FAKE, lfdLevel);
				Marshal.FreeHGlobal(lfdLevel);
			}
		}
		
		// : 템플릿 크기 설정
        public int TemplateSize
		{
			get
			{
				IntPtr templateSize = Marshal.AllocHGlobal(sizeof(int));
				_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.TEMPLATE_SIZE, templateSize);
				int result = Marshal.ReadInt32(templateSize);
				Marshal.FreeHGlobal(templateSize);
				return result;
			}
			set
			{
				IntPtr templateSize = Marshal.AllocHGlobal(sizeof(int));
				Marshal.WriteInt32(templateSize, value);
				_UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.TEMPLATE_SIZE, templateSize);
				Marshal.FreeHGlobal(templateSize);
			}
		}

		// : SIF 사용 설정
        public bool UseSIF
		{
			get
			{
				IntPtr useSif = Marshal.AllocHGlobal(sizeof(int));
				_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.USE_SIF, useSif);
				int result = Marshal.ReadInt32(useSif);
				Marshal.FreeHGlobal(useSif);
				if (result != 1)
					return false;
				return true;
			}
			set
			{
				IntPtr useSif = Marshal.AllocHGlobal(sizeof(int));
				Marshal.WriteInt32(useSif, value ? 1 : 0);
				_UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.USE_SIF, useSif);
				Marshal.FreeHGlobal(useSif);
			}
		}
		
		// : 언어 설정
        public string Language
		{
			get
			{
				// sizeof(char) is 2 in C#, so this allocates 12 bytes. The string is read as ANSI,
				// one byte per character, up to the first NUL.
				IntPtr language = Marshal.AllocHGlobal(sizeof(char) * 6);
				_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.LANGUAGE, language);
				string result = Marshal.PtrToStringAnsi(language);
				Marshal.FreeHGlobal(language);
				return result;
			}
			set
			{
				// Freed right after the native call returns, like LFDFile.
				IntPtr language = Marshal.StringToHGlobalAnsi(value);
				_UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.LANGUAGE, language);
				Marshal.FreeHGlobal(language);
			}
		}
		
		// : 지문 품질 모드 설정
        public int FPQualityMode
		{
			get
			{
				IntPtr fpQualityMode = Marshal.AllocHGlobal(sizeof(int));
				_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.FPQUALITY_MODE, fpQualityMode);
				int result = Marshal.ReadInt32(fpQualityMode);
				Marshal.FreeHGlobal(fpQualityMode);
				return result;
			}
			set
			{
				IntPtr fpQualityMode = Marshal.AllocHGlobal(sizeof(int));
				Marshal.WriteInt32(fpQualityMode, value);
				_UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.FPQUALITY_MODE, fpQualityMode);
				Marshal.FreeHGlobal(fpQualityMode);
			}
		}
		
		// : NFIQ2 파일 경로 설정
        public string NFIQ2File
		{
			get
			{
				// 1024-byte buffer, read up to the first NUL.
				IntPtr nfiq2File = Marshal.AllocHGlobal(1024);
				_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.NFIQ2_FILE, nfiq2File);
				string result = Marshal.PtrToStringAnsi(nfiq2File);
				Marshal.FreeHGlobal(nfiq2File);
				return result;
			}
			set
			{
				IntPtr nfiq2File = Marshal.StringToHGlobalAnsi(value);
				_UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.NFIQ2_FILE, nfiq2File);
				Marshal.FreeHGlobal(nfiq2File);
			}
		}
		
		// : 암호화 모드 설정
        public int EncryptionMode
		{
			get
			{
				IntPtr encryption = Marshal.AllocHGlobal(sizeof(int));
				_UFScanner.UFS_GetParameter(m_hScanner, (int)UFS_PARAM.ENCRYPTION_MODE, encryption);
				int result = Marshal.ReadInt32(encryption);
				Marshal.FreeHGlobal(encryption);
				return result;
			}
			set
			{
				IntPtr encryption = Marshal.AllocHGlobal(sizeof(int));
				Marshal.WriteInt32(encryption, value);
				_UFScanner.UFS_SetParameter(m_hScanner, (int)UFS_PARAM.ENCRYPTION_MODE, encryption);
				Marshal.FreeHGlobal(encryption);
			}
        }

        // : 템플릿 타입 설정
        public int nTemplateType
        {
            get
            {
                IntPtr templateType = Marshal.AllocHGlobal(sizeof(int));
                _UFScanner.UFS_GetTemplateType(m_hScanner, templateType);
                int result = Marshal.ReadInt32(templateType);
                Marshal.FreeHGlobal(templateType);
                return result;
            }
            set
            {
                _UFScanner.UFS_SetTemplateType(m_hScanner, value);
            }
        }

        // : 스캐너 타입 반환
        public UFS_SCANNER_TYPE ScannerType
        {
            get
            {
                int type;
                _UFScanner.UFS_GetScannerType(m_hScanner, out type);
                return (UFS_SCANNER_TYPE)type;
            }
        }

        // : 스캐너 센서 상태 확인
        public bool IsSensorOn
        {
            get
            {
                int bIsSensorON;
                bool res = false;
                if (_UFScanner.UFS_IsSensorOn(m_hScanner, out bIsSensorON) == (int)UFS_STATUS.OK)
                {
                    // Only exactly 1 counts as on. A failed query also yields false, so false does
                    // not separate "off" from "query failed".
                    if (bIsSensorON == 1)
                    {
                        res = true;
                    }
                }
                return res;
            }
        }

        // : 지문 센서의 지문 감지 상태 확인
        public bool IsFingerOn
        {
            get
            {
                int bIsFingerON;
                bool res = false;
                if (_UFScanner.UFS_IsFingerOn(m_hScanner, out bIsFingerON) == (int)UFS_STATUS.OK)
                {
                    // Same rule as IsSensorOn: only a successful query reporting 1 gives true.
                    if (bIsFingerON == 1)
                    {
                        res = true;
                    }
                }
                return res;
            }
        }

        // : 캡처 진행 여부 확인
        public bool IsCapturing
        {
            get
            {
                int bIsCapturing;
                bool res = false;
                if (_UFScanner.UFS_IsCapturing(m_hScanner, out bIsCapturing) == (int)UFS_STATUS.OK)
                {
                    // Same rule: a failed query reads as not capturing.
                    if (bIsCapturing == 1)
                    {
                        res = true;
                    }
                }
                return res;
            }
        }

        // : 스캐너 핸들 반환
        public IntPtr Handle
        {
            get
            { return m_hScanner; }
        }

        // UFScanner 클래스 생성자
        public UFScanner()
        {
            // IntPtr.Zero : 초기화 필요한 작동 요소 : 스캐너 핸들
            // Null Pointer로 초기화
            m_hScanner = IntPtr.Zero;
        }

        // : 스캐너 핸들을 초기화하는 메서드
        // 설정
        public UFS_STATUS SetScanner(int ScannerIndex)
        {
            // 인덱스로 스캐너 핸들을 획득
            int res = _UFScanner.UFS_GetScannerHandle(ScannerIndex, out m_hScanner);
            // On failure the handle is reset to IntPtr.Zero, so the object returns to its unset
            // state.
            if (res != (int)UFS_STATUS.OK) m_hScanner = IntPtr.Zero;
            else
            {
                // : 초기화에 필요한 작동 요소 
                if (!InitializeImageFrame()) 
                    return UFS_STATUS.ERROR;
                // Runs after InitializeImageFrame, and both run only after the handle is stored,
                // because both query the scanner through m_hScanner.
                m_ScannerID = GetScannerID(m_hScanner);
            }
            return (UFS_STATUS)res;
        }

        // : 별도의 ID로 스캐너를 초기화하는 메서드
        public UFS_STATUS SetScanner(string ScannerID)
        {
            // Encoding.ASCII turns non-ASCII characters into '?', so only a plain ASCII ID can
            // match.
            int res = _UFScanner.UFS_GetScannerHandleByID(System.Text.Encoding.ASCII.GetBytes(ScannerID), out m_hScanner);
            if (res != (int)UFS_STATUS.OK) m_hScanner = IntPtr.Zero;
            else
            {
                if (!InitializeImageFrame()) return UFS_STATUS.ERROR;
                m_ScannerID = GetScannerID(m_hScanner);
            }
            return (UFS_STATUS)res;
        }

		// : 별도의 스캐너 핸들로 스캐너를 초기화하는 메서드
        public UFS_STATUS SetScanner(IntPtr ScannerHandle)
        {
            int ret;
            // A caller-supplied handle is accepted only when the sensor query returns OK and
            // reports exactly 1. Both other outcomes clear m_hScanner and return ERROR.
            if (_UFScanner.UFS_IsSensorOn(ScannerHandle, out ret) != (int)UFS_STATUS.OK)
            {
                m_hScanner = IntPtr.Zero;
                return UFS_STATUS.ERROR;
            }
            else
            {
                if (ret != 1)
                {
                    m_hScanner = IntPtr.Zero;
                    return UFS_STATUS.ERROR;
                }
                else
                {
                    // Stored before InitializeImageFrame, which reads m_hScanner.
                    m_hScanner = ScannerHandle;
                    if (!InitializeImageFrame()) return UFS_STATUS.ERROR;
                    m_ScannerID = GetScannerID(m_hScanner);
                    return UFS_STATUS.OK;
                }
            }

        }

        public UFS_STATUS PackOptions(int securityLevel, int quality, int fingersToEnroll, int templatesPerFinger, out int options)
        {
            // Bits 0-3 hold securityLevel + 1, bits 4-11 quality, bits 12-15 fingersToEnroll and
            // bits 16-19 templatesPerFinger. Each value is masked, so out-of-range input wraps
            // silently. Example: securityLevel 3, quality 50, fingers 2 and templates 3 give 4 |
            // 800 | 8192 | 196608 = 205604 (0x32324). Only securityLevel -1 to 14 survives a round
            // trip; 15 becomes 16 & 0xf = 0 and unpacks as -1.
            options = ((securityLevel + 1) & 0xf) | ((quality & 0xff) << 4) | ((fingersToEnroll & 0xF) << 12) | ((templatesPerFinger & 0xF) << 16);
            return UFS_STATUS.OK;
        }

        public UFS_STATUS UnPackOptions(int options, out int securityLevel, out int quality, out int fingersToEnroll, out int templatesPerFinger)
        {
            // Exact inverse of PackOptions. A low nibble of 0 yields securityLevel -1, bits above
            // 19 are ignored, and 205604 unpacks to 3, 50, 2, 3.
            securityLevel = (options & 0xf) - 1; quality = (options >> 4) & 0xff; fingersToEnroll = (options >> 12) & 0xF; templatesPerFinger = (options >> 16) & 0xF;
            return UFS_STATUS.OK;
        }

        // 스캐너 콜백 함수 제거
        public UFS_STATUS RemoveScannerCallback()
        {
            return (UFS_STATUS)_UFScanner.UFS_RemoveScannerCallback();
        }

        // : 스캐너 핸들로 바로 단일 지문 이미지를 캡처
        public UFS_STATUS CaptureSingleImage()
        {
            return (UFS_STATUS)_UFScanner.UFS_CaptureSingleImage(m_hScanner);
        }

        // : 스캐너 핸들로 UI를 띄워 단일 지문 이미지를 캡처하고 Bitmap으로 반환함.
        public UFS_STATUS CaptureSingleUI(int timeOut, int options, out Bitmap capturedImage, string imagePath, out int quality)
        {
            // Both outputs are set first so they have defined values when buffer info fails and
            // that status is returned.
            capturedImage = null;
            quality = 0;

            int resolution;

            int width;
            int height;

            byte[] imageBytes;

            // 캡쳐 버퍼 정보를 획득: 캡쳐될 이미지가 지금까지의 프로그램 사이클에서 획득될 수 있는
            // 이미지 중 가장 큰(메모리 상에서) 사이즈를 획득한다.
            int res = _UFScanner.UFS_GetCaptureImageBufferInfo(m_hScanner, out width, out height, out resolution);

            if (res == (int)UFS_STATUS.OK)
            {
                // 이미지의 버퍼를 획득하고 capture 모드 작동
                imageBytes = new byte[width * height];

                byte[] imgDataToUse = null;
                // A null or empty path is passed to the native call as null.
                if (!string.IsNullOrEmpty(imagePath))
                {
                    imgDataToUse = System.Text.Encoding.ASCII.GetBytes(imagePath);
                }

                res = _UFScanner.UFS_CaptureSingleUI(m_hScanner, timeOut, options, imageBytes, out width, out height, imgDataToUse, out quality);

                // 캡처 된 회색 조의 픽셀 버퍼를 Bitmap으로 반환함..
                capturedImage = GetBitmap(imageBytes, width, height);
            }

            return (UFS_STATUS)res;
        }

        // 콜백 이미지를 지문 스캐너에서 생성하는 메서드
        // : captureEvent 를 호출하는 함수화..
        private int CaptureProc(IntPtr hScanner, int bFingerOn, IntPtr pImage, int nWidth, int nHeight, int nResolution, IntPtr pParam)
        {
            // The event is copied to a local so that the null check and the invocation see the
            // same handler list, even if a subscriber detaches on another thread.
            UFS_CAPTURE_PROC evHandler = this.CaptureEvent;
            System.Console.WriteLine("=========================================CaptureProc called...=========================================");  
            // With no subscriber, the native side gets 0 and no bitmap is built.
            if (evHandler != null)
            {
                System.Console.WriteLine("Valid callback.");
                UFScannerCaptureEventArgs e = new UFScannerCaptureEventArgs();
                // Same 4-byte rounding as InitializeImageFrame: nWidth 261 gives stride 264.
                int stride = (nWidth % 4 == 0) ? nWidth : nWidth + (4 - nWidth % 4);
                e.ImageFrame = new Bitmap(stride, nHeight, PixelFormat.Format8bppIndexed);
                e.ImageFrame.Palette = m_Palette;

                // : 대리자/이벤트를 통해 스캔 이미지를 처리함.
                BitmapData Imagedata = e.ImageFrame.LockBits(new Rectangle(0, 0, stride, nHeight), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);

                byte[] image = new byte[nWidth * nHeight];
                byte[] imageWithStride = new byte[stride * nHeight];
                
                // The native image is tightly packed at nWidth bytes per row with no padding. It
                // is copied out once and then re-laid row by row into the padded stride layout.
                Marshal.Copy(pImage, image, 0, nWidth * nHeight);
                for (int j = 0; j < nHeight; j++)
                {
                    for (int i = 0; i < nWidth; ++i)
                    {
                        imageWithStride[i + j * stride] = image[i + j * nWidth];
                    }
                    for (int i = nWidth; i < stride; ++i)
                    {
                        // Padding columns get 255, which the grayscale palette shows as white. For
                        // nWidth 261, columns 261-263 of every row are white.
                        imageWithStride[i + j * stride] = 255;
                    }
                }
                Marshal.Copy(imageWithStride, 0, Imagedata.Scan0, stride * nHeight);

                e.ImageFrame.UnlockBits(Imagedata);
                e.Resolution = nResolution;
                e.FingerOn = bFingerOn == 1;
                // Only a handler result of exactly 1 is passed back as 1; any other value becomes
                // 0. A new bitmap is built for every callback and is not disposed here, so the
                // handler receives it through e.ImageFrame.
                if (evHandler(this, e) == 1)
                {
                    System.Console.WriteLine("callback return 1");
                    return 1;
                }
                System.Console.WriteLine("callback return 1");
                return 0;
            }
            else
            {
                System.Console.WriteLine(@"[ERR]Invalid callback.");
                return 0;
            }
        }

        // 스캐너 시작 : WRAPPER 함수임.
        public UFS_STATUS StartCapturing()
        {
            // Passes m_CaptureProc, which is assigned only in InitializeImageFrame. IntPtr.Zero is
            // passed as the user parameter.
            return (UFS_STATUS)_UFScanner.UFS_StartCapturing(m_hScanner, m_CaptureProc, IntPtr.Zero);
        }

        public UFS_STATUS StartAutoCapture()
        {
            return (UFS_STATUS)_UFScanner.UFS_StartAutoCapture(m_hScanner, m_CaptureProc, IntPtr.Zero);
        }

        // 캡쳐링 중단 WRAPPER
        public UFS_STATUS AbortCapturing()
        {
            return (UFS_STATUS)_UFScanner.UFS_AbortCapturing(m_hScanner);
        }

        // 템플릿 추출 WRAPPER
        public UFS_STATUS Extract(byte[] Template, out int TemplateSize, out int EnrollQuality)
        {
            return (UFS_STATUS)_UFScanner.UFS_Extract(m_hScanner, Template, out TemplateSize, out EnrollQuality);
        }

        // 템플릿 추출 WRAPPER (버퍼 크기 지정)
        public UFS_STATUS ExtractEx(int nBufferSize, byte[] Template, out int TemplateSize, out int EnrollQuality)
        {
            return (UFS_STATUS)_UFScanner.UFS_ExtractEx(m_hScanner, nBufferSize, Template, out TemplateSize, out EnrollQuality);
        }
        
        public UFS_STATUS SetEncryptionKey(byte[] Key)
        {
            return (UFS_STATUS)_UFScanner.UFS_SetEncryptionKey(m_hScanner, Key);
        }

        public UFS_STATUS SetEncryptionKeyEx(int AESBlockMode, byte[] Key, byte[] InitialVector)
        {
            return (UFS_STATUS)_UFScanner.UFS_SetEncryptionKeyEx(m_hScanner, AESBlockMode, Key, InitialVector);
        }

        public UFS_STATUS EncryptTemplate(byte[] TemplateInput, int TemplateInputSize, byte[] TemplateOutput, ref int TemplateOutputSize)
        {
            return (UFS_STATUS)_UFScanner.UFS_EncryptTemplate(m_hScanner, TemplateInput, TemplateInputSize, TemplateOutput, ref TemplateOutputSize);
        }

        public UFS_STATUS DecryptTemplate(byte[] TemplateInput, int TemplateInputSize, byte[] TemplateOutput, ref int TemplateOutputSize)
        {
            return (UFS_STATUS)_UFScanner.UFS_DecryptTemplate(m_hScanner, TemplateInput, TemplateInputSize, TemplateOutput, ref TemplateOutputSize);
        }

        public UFS_STATUS GetCaptureImageBuffer(out Bitmap bitmap, out int Resolution)
        {
            bitmap = null;
            int width;
            int height;
            int res;
            res = _UFScanner.UFS_GetCaptureImageBufferInfo(m_hScanner, out width, out height, out Resolution);
            // On either failure, bitmap stays null and the native status is returned unchanged.
            if (res != (int)UFS_STATUS.OK)
                return (UFS_STATUS)res;
            byte[] byteData = new byte[width * height];
            res = _UFScanner.UFS_GetCaptureImageBuffer(m_hScanner, byteData);
            if (res != (int)UFS_STATUS.OK)
                return (UFS_STATUS)res;
            int stride = (width % 4 == 0) ? width : width + (4 - width % 4);
            byte[] imageData = new byte[stride * height];
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; ++i)
                {
                    imageData[i + j * stride] = byteData[i + j * width];
                }
                for (int i = width; i < stride; ++i)
                {
                    imageData[i + j * stride] = 255;
                }
            }
            bitmap = new Bitmap(stride, height, PixelFormat.Format8bppIndexed);
            bitmap.Palette = m_Palette;
            // The locked rectangle spans the full padded width, so each Scan0 row is exactly
            // stride bytes and the single bulk copy lines up.
            BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            Marshal.Copy(imageData, 0, bmpData.Scan0, stride * height);
            bitmap.UnlockBits(bmpData);
            return UFS_STATUS.OK;
        }

        public UFS_STATUS GetRawBuffer(Bitmap image, out byte[] rawData)
        {
            try
            {
                // The output is tightly packed at image.Width bytes per row, without the padding
                // GDI+ keeps between rows.
                rawData = new byte[image.Width * image.Height];

                // Lock the entire image
                Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
                // Rows are copied one at a time at bmpData.Stride offsets because Stride can
                // exceed Width. With Width 261 and Stride 264, row j starts at j * 264 in the
                // bitmap but at j * 261 in rawData.
                BitmapData bmpData = image.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);

                // Marshal the bytes from the image
                for (int j = 0; j < image.Height; j++)
                    Marshal.Copy(bmpData.Scan0 + j * bmpData.Stride, rawData, j * image.Width, image.Width);

                // Don't forget to unlock the image
                image.UnlockBits(bmpData);
            }
            catch (Exception)
            {
                // On any exception the caller still gets a zero-filled buffer of the expected
                // size, together with ERROR.
                rawData = new byte[image.Width * image.Height];
                return UFS_STATUS.ERROR;
            }
            return UFS_STATUS.OK;
        }

        private Bitmap GetBitmap(byte[] imageBytes, int width, int height)
        {
            // Converts a packed width x height byte buffer into an 8bpp grayscale bitmap whose
            // width is rounded up to a multiple of 4, with white padding.
            int stride = (width % 4 == 0) ? width : width + (4 - width % 4);
            byte[] imageWithStride = new byte[stride * height];
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; ++i)
                {
                    imageWithStride[i + j * stride] = imageBytes[i + j * width];
                }
                for (int i = width; i < stride; ++i)
                {
                    imageWithStride[i + j * stride] = 255;
                }
            }

            Bitmap BitmapImage = new Bitmap(stride, height, PixelFormat.Format8bppIndexed);
            BitmapImage.Palette = m_Palette;
            BitmapData bmpData = BitmapImage.LockBits(new Rectangle(0, 0, BitmapImage.Width, BitmapImage.Height),
                                     ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);

            Marshal.Copy(imageWithStride, 0, bmpData.Scan0, stride * height);
            BitmapImage.UnlockBits(bmpData);
            return BitmapImage;
		}

		public UFS_STATUS DrawCaptureImageBuffer(Graphics g, Rectangle rect, bool DrawCore)
		{
            // GetHdc locks the Graphics object, and ReleaseHdc in finally unlocks it even if the
            // native draw throws. Right and Bottom are Left + Width and Top + Height.
            IntPtr hdc = g.GetHdc();
			try { return (UFS_STATUS)_UFScanner.UFS_DrawCaptureImageBuffer(m_hScanner, hdc, rect.Left, rect.Top, rect.Right, rect.Bottom,  DrawCore ? 1 : 0); }
			finally { g.ReleaseHdc(hdc); }
		} 

		public UFS_STATUS SaveCaptureImageBufferTo38104(string FileName)
		{
			// File names go through Encoding.ASCII, so non-ASCII path characters become '?'.
			// EnrollUI and VerifyUI encode their directory as UTF-8 instead.
			return (UFS_STATUS)_UFScanner.UFS_SaveCaptureImageBufferTo38104(m_hScanner, Encoding.ASCII.GetBytes(FileName));
		}

		public UFS_STATUS SaveCaptureImageBufferToBMP(string FileName)
		{
			return (UFS_STATUS)_UFScanner.UFS_SaveCaptureImageBufferToBMP(m_hScanner, Encoding.ASCII.GetBytes(FileName));
		}

		public UFS_STATUS SaveCaptureImageBufferTo19794_4(string FileName)
		{
			return (UFS_STATUS)_UFScanner.UFS_SaveCaptureImageBufferTo19794_4(m_hScanner, Encoding.ASCII.GetBytes(FileName));
		}

		public UFS_STATUS SaveCaptureImageBufferToWSQ(string FileName, float ratio)
		{
			// The native call takes ratio before the file name, the reverse of this method's
			// parameter order.
			return (UFS_STATUS)_UFScanner.UFS_SaveCaptureImageBufferToWSQ(m_hScanner, ratio, Encoding.ASCII.GetBytes(FileName));
		}

		public UFS_STATUS SaveCaptureImageBufferToWSQVar(string FileName, float ratio, int nWidth, int nHeight)
		{
			return (UFS_STATUS)_UFScanner.UFS_SaveCaptureImageBufferToWSQVar(m_hScanner, ratio, Encoding.ASCII.GetBytes(FileName), nWidth, nHeight);
		}

		public UFS_STATUS GetCaptureImageBufferToBMPImageBuffer(byte[] imageData, out int nImageDataLength)
		{
			return (UFS_STATUS)_UFScanner.UFS_GetCaptureImageBufferToBMPImageBuffer(m_hScanner, imageData, out nImageDataLength);
		}

        public UFS_STATUS GetCaptureImageBufferTo19794_4ImageBuffer(byte[] imageData, out int nImageDataLength)
        {
            return (UFS_STATUS)_UFScanner.UFS_GetCaptureImageBufferTo19794_4ImageBuffer(m_hScanner, imageData, out nImageDataLength);
        }

        public UFS_STATUS GetCaptureImageBufferTo19794_4ImageBufferEx(byte[] inputImage, int inputImageLength, int inputImageWidth, int inputImageHeight, int fingerPosition, int compressionMode, int version, byte[] ImageData, out int nImageDataLength)
        {
            return (UFS_STATUS)_UFScanner.UFS_GetCaptureImageBufferTo19794_4ImageBufferEx(m_hScanner, inputImage, inputImageLength, inputImageWidth, inputImageHeight, fingerPosition, compressionMode, version, ImageData, out nImageDataLength);
        }

        public UFS_STATUS GetCaptureImageBufferToWSQImageBuffer(byte[] wsqData, out int TemplateSize, float ratio)
		{
			// The native call takes ratio first and the output length last.
			return (UFS_STATUS)_UFScanner.UFS_GetCaptureImageBufferToWSQImageBuffer(m_hScanner, ratio, wsqData, out TemplateSize);
		}

		public UFS_STATUS GetCaptureImageBufferToWSQImageBufferVar(byte[] wsqData, out int TemplateSize, float ratio, int nWidth, int nHeight)
		{
			return (UFS_STATUS)_UFScanner.UFS_GetCaptureImageBufferToWSQImageBufferVar(m_hScanner, ratio, wsqData, out TemplateSize, nWidth, nHeight);
		}

		public UFS_STATUS DecompressWSQBMP(string wsqFileName, string bmpFileName)
		{
			return (UFS_STATUS)_UFScanner.UFS_DecompressWSQBMP(m_hScanner, Encoding.ASCII.GetBytes(wsqFileName), Encoding.ASCII.GetBytes(bmpFileName));
		}

		public UFS_STATUS DecompressWSQBMPMem(byte[] wsqBuffer, int wsqBufferLen, byte[] bmpBuffer, out int bmpBufferLen)
		{
			return (UFS_STATUS)_UFScanner.UFS_DecompressWSQBMPMem(m_hScanner, wsqBuffer, wsqBufferLen, bmpBuffer, out bmpBufferLen);
		}
        
        UFS_STATUS SaveCaptureImageBufferToTIF(string FileName)
        {
            UFS_STATUS Status;
            Bitmap bmp;
            int resolution;

            Status = GetCaptureImageBuffer(out bmp, out resolution);

            if (Status == UFS_STATUS.OK)
            {
                // The saved image has the padded width from GetCaptureImageBuffer, so it can be up
                // to 3 white columns wider than the sensor frame.
                bmp.Save(FileName, ImageFormat.Tiff);
                bmp.Dispose();
                return UFS_STATUS.OK;
            }
            return Status;
        }

        public UFS_STATUS SaveCaptureImageBufferToJPG(string FileName)
        {
            UFS_STATUS Status;
            Bitmap bmp;
            int resolution;

            Status = GetCaptureImageBuffer(out bmp, out resolution);

            if (Status == UFS_STATUS.OK)
            {
                // Same padded width as the TIF path; JPEG compression also applies.
                bmp.Save(FileName, ImageFormat.Jpeg);
                bmp.Dispose();
                return UFS_STATUS.OK;
            }
            return Status;
        }

        public UFS_STATUS ClearCaptureImageBuffer()
        {
            return (UFS_STATUS)_UFScanner.UFS_ClearCaptureImageBuffer(m_hScanner);
        }

        public UFS_STATUS GetFeatureNumber(byte[] Template, int TemplateSize, out int FeatureNumber)
        {
            return (UFS_STATUS)_UFScanner.UFS_GetFeatureNumber(m_hScanner, Template, TemplateSize, out FeatureNumber);
        }

        public static UFS_STATUS GetErrorString(UFS_STATUS res, out string ErrorString)
        {
            // 128-byte buffer. The method is static and uses no scanner handle, so it can be
            // called before SetScanner.
            IntPtr ErrString = Marshal.AllocHGlobal(128);
            int retVal = _UFScanner.UFS_GetErrorString(res, ErrString);
            ErrorString = Marshal.PtrToStringAnsi(ErrString);
            Marshal.FreeHGlobal(ErrString);

            return (UFS_STATUS)retVal;

        }

        public UFS_STATUS DrawFeatureBuffer(Graphics g, Rectangle rect, bool DrawCore)
        {
            IntPtr hdc = g.GetHdc();
            try { return (UFS_STATUS)_UFScanner.UFS_DrawFeatureBuffer(m_hScanner, hdc, rect.Left, rect.Top, rect.Right, rect.Bottom, DrawCore ? 1 : 0); }
            finally { g.ReleaseHdc(hdc); }
        }

        public UFS_STATUS SelectTemplate(byte[,] ppTemplateInput, int[] pnTemplateInputSize, int nTemplateInputNum,
                             byte[,] ppTemplateOutput, int[] pnTemplateOutputSize, int nTemplateOutputNum)
        {
            // 네이티브 함수는 템플릿 포인터 배열을 읽으므로 각 행을 byte[][] 오버로드로 넘긴다.
            byte[][] templateOutput = Rows(ppTemplateOutput);
            // After the call, each output row is copied back to byte offset i * GetLength(1) of
            // the rectangular array. With 2048 columns, row 2 lands at offset 4096.
            UFS_STATUS res = SelectTemplate(Rows(ppTemplateInput), pnTemplateInputSize, nTemplateInputNum, templateOutput, pnTemplateOutputSize, nTemplateOutputNum);
            for (int i = 0; i < templateOutput.Length; i++)
                Buffer.BlockCopy(templateOutput[i], 0, ppTemplateOutput, i * templateOutput[i].Length, templateOutput[i].Length);
            return res;
        }

        private static byte[][] Rows(byte[,] array)
        {
            byte[][] rows = new byte[array.GetLength(0)][];
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = new byte[array.GetLength(1)];
                // A byte[,] is stored row-major, so row i starts at byte i * GetLength(1). In a
                // [3, 1024] array, row 2 occupies bytes 2048-3071.
                Buffer.BlockCopy(array, i * rows[i].Length, rows[i], 0, rows[i].Length);
            }
            return rows;
        }

        public UFS_STATUS SelectTemplateEx(int nBufferSize, byte[,] ppTemplateInput, int[] pnTemplateInputSize, int nTemplateInputNum,
                             byte[,] ppTemplateOutput, int[] pnTemplateOutputSize, int nTemplateOutputNum)
        {
            byte[][] templateOutput = Rows(ppTemplateOutput);
            UFS_STATUS res = SelectTemplateEx(nBufferSize, Rows(ppTemplateInput), pnTemplateInputSize, nTemplateInputNum, templateOutput, pnTemplateOutputSize, nTemplateOutputNum);
            for (int i = 0; i < templateOutput.Length; i++)
                Buffer.BlockCopy(templateOutput[i], 0, ppTemplateOutput, i * templateOutput[i].Length, templateOutput[i].Length);
            return res;
        }

        public UFS_STATUS SelectTemplateEx(int nBufferSize, byte[][] ppTemplateInput, int[] pnTemplateInputSize, int nTemplateInputNum,
                             byte[][] ppTemplateOutput, int[] pnTemplateOutputSize, int nTemplateOutputNum)
        {
            int res;
            IntPtr[] templateInput = new IntPtr[nTemplateInputNum];
            IntPtr[] templateOutput = new IntPtr[nTemplateOutputNum];
            int[] templateOutputSize = new int[nTemplateOutputNum];

            for (int i = 0; i < nTemplateInputNum; i++)
            {
                // Each input template is copied into an unmanaged block of exactly its stated
                // size. pnTemplateInputSize[i] must not exceed ppTemplateInput[i].Length, and
                // nTemplateInputNum must not exceed either array's length.
                templateInput[i] = Marshal.AllocHGlobal(pnTemplateInputSize[i]);
                Marshal.Copy(ppTemplateInput[i], 0, templateInput[i], pnTemplateInputSize[i]);
            }
            for (int i = 0; i < nTemplateOutputNum; i++)
            {
                // Every output slot gets a fixed 2048-byte native buffer, and the native call
                // reports the bytes it wrote in templateOutputSize.
                templateOutput[i] = Marshal.AllocHGlobal(2048);
            }

            res = _UFScanner.UFS_SelectTemplateEx(m_hScanner, nBufferSize, templateInput, pnTemplateInputSize, nTemplateInputNum, templateOutput, templateOutputSize, nTemplateOutputNum);

            for (int i = 0; i < nTemplateOutputNum; i++)
            {
                // Results are copied back regardless of the status. templateOutputSize starts
                // zero-filled, so a slot the native call leaves unset copies nothing. Each
                // ppTemplateOutput[i] must hold templateOutputSize[i] bytes.
                Marshal.Copy(templateOutput[i], ppTemplateOutput[i], 0, templateOutputSize[i]);
                pnTemplateOutputSize[i] = templateOutputSize[i];
            }
            for (int i = 0; i < nTemplateInputNum; i++)
            {
                // The unmanaged blocks are freed only after the copy-back, because that copy still
                // reads from the output pointers.
                Marshal.FreeHGlobal(templateInput[i]);
            }
            for (int i = 0; i < nTemplateOutputNum; i++)
            {
                Marshal.FreeHGlobal(templateOutput[i]);
            }

            return (UFS_STATUS)res;
        }

        public UFS_STATUS SelectTemplate(byte[][] ppTemplateInput, int[] pnTemplateInputSize, int nTemplateInputNum,
                                                byte[][] ppTemplateOutput, int[] pnTemplateOutputSize, int nTemplateOutputNum)
        {
            int res;
            IntPtr[] templateInput = new IntPtr[nTemplateInputNum];
            IntPtr[] templateOutput = new IntPtr[nTemplateOutputNum];
            int[] templateOutputSize = new int[nTemplateOutputNum];

            for (int i = 0; i < nTemplateInputNum; i++)
            {
                // Same marshalling as SelectTemplateEx: inputs are copied into exact-size
                // unmanaged blocks, and outputs go into 2048-byte blocks.
                templateInput[i] = Marshal.AllocHGlobal(pnTemplateInputSize[i]);
                Marshal.Copy(ppTemplateInput[i], 0, templateInput[i], pnTemplateInputSize[i]);
            }
            for (int i = 0; i < nTemplateOutputNum; i++)
            {
                templateOutput[i] = Marshal.AllocHGlobal(2048);
            }

            res = _UFScanner.UFS_SelectTemplate(m_hScanner, templateInput, pnTemplateInputSize, nTemplateInputNum, templateOutput, templateOutputSize, nTemplateOutputNum);

            for (int i = 0; i < nTemplateOutputNum; i++)
            {
                // Copied back regardless of status. Slots with a reported size of 0 copy nothing.
                Marshal.Copy(templateOutput[i], ppTemplateOutput[i], 0, templateOutputSize[i]);
                pnTemplateOutputSize[i] = templateOutputSize[i];
            }
            for (int i = 0; i < nTemplateInputNum; i++)
            {
                // Freed only after the results have been copied out of the output blocks.
                Marshal.FreeHGlobal(templateInput[i]);
            }
            for (int i = 0; i < nTemplateOutputNum; i++)
            {
                Marshal.FreeHGlobal(templateOutput[i]);
            }

            return (UFS_STATUS)res;
        }

        public UFS_STATUS GetFPQuality(byte[] fpImageData, int nWidth, int nHeight, out int nFPQuality)
        {
            return (UFS_STATUS)_UFScanner.UFS_GetFPQuality(m_hScanner, fpImageData, nWidth, nHeight, out nFPQuality);

        }

        public UFS_STATUS EnrollUI(int nTimeout, int nOptions, byte[] pUF_FIR_Buf, int[] pUF_FIR_Buf_Len, byte[] pISO_FIR_Buf, int[] pISO_FIR_Buf_Len, byte[] pImages_Path)
        {
            const int MAX_IMAGE_SIZE = 170000;
            int MAX_ENROLLTIMES = 20;
            // 170000 * 20 = 3,400,000 bytes are allocated for images that this overload never
            // returns to the caller.
            byte[] pImages_Buf = new byte[MAX_IMAGE_SIZE * MAX_ENROLLTIMES];
            int[] pImages_Buf_Len = new int[MAX_ENROLLTIMES];

            return (UFS_STATUS)_UFScanner.UFS_EnrollUI(m_hScanner, nTimeout, nOptions, pUF_FIR_Buf, pUF_FIR_Buf_Len, pISO_FIR_Buf, pISO_FIR_Buf_Len, pImages_Path, pImages_Buf, pImages_Buf_Len);

        }

        public UFS_STATUS EnrollUI(int nTimeout, int nOptions, byte[] pUF_FIR_Buf, int[] pUF_FIR_Buf_Len, byte[] pISO_FIR_Buf, int[] pISO_FIR_Buf_Len, byte[] pImages_Path, byte[] pImages_buf, int[] pImages_Buf_Len)
        {
            return (UFS_STATUS)_UFScanner.UFS_EnrollUI(m_hScanner, nTimeout, nOptions, pUF_FIR_Buf, pUF_FIR_Buf_Len, pISO_FIR_Buf, pISO_FIR_Buf_Len, pImages_Path, pImages_buf, pImages_Buf_Len);
        }

        /// <summary>
        /// Starts the enrollment process with user interface UFS_EnrollUI.
        /// The process will not end until the all template data are collected. The collected templates will stores in the torvinix_templates and iso_templates output parameter. 
        /// Output parameter torvinix_templates indicaties Torvinix's proprietary template data to enroll. Reference iso_templates indicaties ISO/IEC 19794-2 template data to enroll.
        /// </summary>
        /// <param name="nTimeout">ay Time in seconds before aborting the enrollment process. 0 means there is no time limit, 0 - Means is an indefinite time.</param>
        /// <param name="nOptions">Options. From 0x00000000 to 0xffffffff. Reference the detail below.<para>0x00000000 : Use the options of the existing settings</para> <para>0xRRR0SSSS :
        /// Use the options to override the existing settings. This option is effective only for current enrollment.</para> 
        /// <para> RRR : Capture time interval, this value + 1 determines the sampling interval in milliseconds. 0.001~0.256 sec. Default value is 99(0.1 sec.) 
        /// The value of this would be between 000 and 255</para> 
        /// <para>SSSS : Security level, this value determines the template's security level. Use the option value + 1. 0~15 Same as security level of setsecuritylevelDev.</para></param>
        /// <param name="torvinix_templates">This is the secondary output parameter. The 20nd array element is for the second finger.
        /// In most cases, the the memory size of pUF_FIR_Buf parameter is 20000, so developer just pass 20 elements(There is no nOption reference). 
        /// If you want to enroll 2 or more template, you should pass longer array(The maximum array element of the pUF_FIR_Buf_Len is 20)</param>
        /// <param name="iso_templates">Torvinix's proprietary template Buffer Each template Memory size up to 20,000 bit, default 20,000 bit</param>	
        /// <returns>UFS_STATUS</returns>
        public UFS_STATUS EnrollUI(int nTimeout, int nOptions, out List<byte[]> torvinix_templates, out List<byte[]> iso_templates)
        {
            // The null directory is forwarded as a null byte array.
            return EnrollUI(nTimeout, nOptions, out torvinix_templates, out iso_templates, null);
        }

		/// <summary>
        /// Starts the enrollment process with user interface UFS_EnrollUI.
        /// The process will not end until the all template data are collected. The collected templates will stores in the torvinix_templates and iso_templates output parameter. 
        /// the collected images will also stored in the images parameter.
        /// Output parameter torvinix_templates indicaties Torvinix's proprietary template data to enroll. Reference iso_templates indicaties ISO/IEC 19794-2 template data to enroll.
        /// </summary>
        /// <param name="nTimeout">ay Time in seconds before aborting the enrollment process. 0 means there is no time limit, 0 - Means is an indefinite time.</param>
        /// <param name="nOptions">Options. From 0x00000000 to 0xffffffff. Reference the detail below.<para>0x00000000 : Use the options of the existing settings</para> <para>0xRRR0SSSS :
        /// Use the options to override the existing settings. This option is effective only for current enrollment.</para> 
        /// <para> RRR : Capture time interval, this value + 1 determines the sampling interval in milliseconds. 0.001~0.256 sec. Default value is 99(0.1 sec.) 
        /// The value of this would be between 000 and 255</para> 
        /// <para>SSSS : Security level, this value determines the template's security level. Use the option value + 1. 0~15 Same as security level of setsecuritylevelDev.</para></param>
        /// <param name="torvinix_templates">Torvinix's proprietary template Buffer Each template Memory size up to 20,000 bit, default 20,000 bit</param>	
        /// <param name="iso_templates">ISO/IEC 19794-2 template Buffer. Each template size (@2048dpi) up to 170,000 bit, each template size (@750dpi) up to 50,000 bit.</param>	
        /// <param name="images">Enrolled Fingerprint scanned Buffer. Each template Memory size up to 2MB bit, default 300KB.</param>			
        /// <returns>UFS_STATUS</returns>
        public UFS_STATUS EnrollUI(int nTimeout, int nOptions, out List<byte[]> torvinix_templates, out List<byte[]> iso_templates,
            out List<byte[]> images)
        {
            // Forwards a null directory and collects images in memory.
            return EnrollUI(nTimeout, nOptions, out torvinix_templates, out iso_templates, null, out images);
        }

        /// <summary>
        /// Starts the enrollment process with user interface UFS_EnrollUI.
        /// The process will not end until the all template data are collected. The collected templates will stores in the torvinix_templates and iso_templates output parameter. 
        /// the collected images will also stored to designated directory.
        /// Output parameter torvinix_templates indicaties Torvinix's proprietary template data to enroll. Reference iso_templates indicaties ISO/IEC 19794-2 template data to enroll.
        /// </summary>
        /// <param name="nTimeout">ay Time in seconds before aborting the enrollment process. 0 means there is no time limit, 0 - Means is an indefinite time.</param>
        /// <param name="nOptions">Options. From 0x00000000 to 0xffffffff. Reference the detail below.<para>0x00000000 : Use the options of the existing settings</para> <para>0xRRR0SSSS :
        /// Use the options to override the existing settings. This option is effective only for current enrollment.</para> 
        /// <para> RRR : Capture time interval, this value + 1 determines the sampling interval in milliseconds. 0.001~0.256 sec. Default value is 99(0.1 sec.) 
        ///The value of this would be between 000 and 255</para> 
        /// <para>SSSS : Security level, this value determines the template's security level. Use the option value + 1. 0~15 Same as security level of setsecuritylevelDev.</para></param>
        /// <param name="torvinix_templates">Torvinix's proprietary template Buffer Each template Memory size up to 20,000 bit, default 20,000 bit</param>	
        /// <param name="iso_templates">ISO/IEC 19794-2 template Buffer. Each template size (@2048dpi) up to 170,000 bit, each template size (@750dpi) up to 50,000 bit.</param>	
        /// <param name="out_image_dir">The directory to put image files. This can be null if you don't want to store image files in filesystem.</param>
        /// <returns>UFS_STATUS</returns>
        public UFS_STATUS EnrollUI(int nTimeout, int nOptions, out List<byte[]> torvinix_templates, out List<byte[]> iso_templates, string out_image_dir)
        {
            const int MAX_ENROLLTIMES = 20;
            const int TORVINIX_TEMPLATE_SIZE = 2048;
            const int ISO_TEMPLATE_SIZE = 2048;

            // 2048 * 20 = 40960 bytes per template kind.
            byte[] _torvinix_templates = new byte[TORVINIX_TEMPLATE_SIZE * MAX_ENROLLTIMES];
            int[] _torvinix_template_sizes = new int[MAX_ENROLLTIMES];
            byte[] _iso_templates = new byte[ISO_TEMPLATE_SIZE * MAX_ENROLLTIMES];
            int[] _iso_template_sizes = new int[MAX_ENROLLTIMES];

            torvinix_templates = new List<byte[]>();
            iso_templates = new List<byte[]>();

            // Results are unpacked even when retval is not OK; zero-sized slots then become null
            // entries. The directory is UTF-8 encoded, null is forwarded as null, and no image
            // buffers are passed.
            UFS_STATUS retval = (UFS_STATUS)_UFScanner.UFS_EnrollUI(m_hScanner, nTimeout, nOptions, _torvinix_templates, _torvinix_template_sizes, _iso_templates, _iso_template_sizes, out_image_dir != null ? Encoding.UTF8.GetBytes(out_image_dir) : null, null, null);
            int offset_torvinix = 0, offset_iso = 0;

            // The template buffers are read as packed back to back: slot i starts where slot i-1
            // ended, not at i * 2048. Every list always gets exactly 20 entries, with null for
            // slots whose size is 0, so list index i matches enrollment slot i.
            for (int i = 0; i < MAX_ENROLLTIMES; ++i)
            {
                if (_torvinix_template_sizes[i] != 0)
                {
                    byte[] _torvinix = new byte[_torvinix_template_sizes[i]];
                    Array.Copy(_torvinix_templates, offset_torvinix, _torvinix, 0, _torvinix.Length);
                    torvinix_templates.Add(_torvinix);
                    offset_torvinix += _torvinix_template_sizes[i];
                }
                else
                {
                    torvinix_templates.Add(null);
                }
                if (_iso_template_sizes[i] != 0)
                {
                    byte[] _iso = new byte[_iso_template_sizes[i]];
                    Array.Copy(_iso_templates, offset_iso, _iso, 0, _iso.Length);
                    iso_templates.Add(_iso);
                    offset_iso += _iso_template_sizes[i];
                }
                else
                {
                    iso_templates.Add(null);
                }
            }

            return retval;
        }


		/// <summary>
        /// Starts the enrollment process with user interface UFS_EnrollUI.
        /// The process will not end until the all template data are collected. The collected templates will stores in the torvinix_templates and iso_templates output parameter. 
        /// the collected images will also stored in the images parameter.
        /// Output parameter torvinix_templates indicaties Torvinix's proprietary template data to enroll. Reference iso_templates indicaties ISO/IEC 19794-2 template data to enroll.
        /// </summary>
        /// <param name="nTimeout">ay Time in seconds before aborting the enrollment process. 0 means there is no time limit, 0 - Means is an indefinite time.</param>
        /// <param name="nOptions">Options. From 0x00000000 to 0xffffffff. Reference the detail below.<para>0x00000000 : Use the options of the existing settings</para> <para>0xRRR0SSSS :
        /// Use the options to override the existing settings. This option is effective only for current enrollment.</para> 
        /// <para> RRR : Capture time interval, this value + 1 determines the sampling interval in milliseconds. 0.001~0.256 sec. Default value is 99(0.1 sec.) 
        /// The value of this would be between 000 and 255</para> 
        /// <para>SSSS : Security level, this value determines the template's security level. Use the option value + 1. 0~15 Same as security level of setsecuritylevelDev.</para></param>
        /// <param name="torvinix_templates">Torvinix's proprietary template Buffer Each template Memory size up to 20,000 bit, default 20,000 bit</param>	
        /// <param name="iso_templates">ISO/IEC 19794-2 template Buffer. Each template size (@2048dpi) up to 170,000 bit, each template size (@750dpi) up to 50,000 bit.</param>	
        /// <param name="out_image_dir">The directory to put image files. This can be null if you don't want to store image files in filesystem.</param>
        /// <param name="images">Enrolled Fingerprint scanned Buffer. Each template Memory size up to 2MB bit, default 300KB.</param>		
        /// <returns>UFS_STATUS</returns>
        public UFS_STATUS EnrollUI(int nTimeout, int nOptions, out List<byte[]> torvinix_templates, out List<byte[]> iso_templates, string out_image_dir, out List<byte[]> images)
        {
            const int MAX_ENROLLTIMES = 20;
            const int TORVINIX_TEMPLATE_SIZE = 2048;
            const int ISO_TEMPLATE_SIZE = 2048;
            const int MAX_IMAGE_SIZE = 170000;

            byte[] _torvinix_templates = new byte[TORVINIX_TEMPLATE_SIZE * MAX_ENROLLTIMES];
            int[] _torvinix_template_sizes = new int[MAX_ENROLLTIMES];
            byte[] _iso_templates = new byte[ISO_TEMPLATE_SIZE * MAX_ENROLLTIMES];
            int[] _iso_template_sizes = new int[MAX_ENROLLTIMES];
            // 170000 * 20 = 3,400,000 bytes for images. They are read with their own running
            // offset, packed back to back like the templates.
            byte[] _images = new byte[MAX_IMAGE_SIZE * MAX_ENROLLTIMES];
            int[] _image_sizes = new int[MAX_ENROLLTIMES];

            torvinix_templates = new List<byte[]>();
            iso_templates = new List<byte[]>();
            images = new List<byte[]>();

            // Same call as the overload without images, except that the image buffer and its size
            // array are supplied.
            UFS_STATUS retval = (UFS_STATUS)_UFScanner.UFS_EnrollUI(m_hScanner, nTimeout, nOptions, _torvinix_templates, _torvinix_template_sizes, _iso_templates, _iso_template_sizes, out_image_dir != null ? Encoding.UTF8.GetBytes(out_image_dir) : null, _images, _image_sizes);

            int offset_torvinix = 0, offset_iso = 0, offset_images = 0;

            for (int i = 0; i < MAX_ENROLLTIMES; ++i)
            {
                if (_torvinix_template_sizes[i] != 0)
                {
                    byte[] _torvinix = new byte[_torvinix_template_sizes[i]];
                    Array.Copy(_torvinix_templates, offset_torvinix, _torvinix, 0, _torvinix.Length);
                    torvinix_templates.Add(_torvinix);
                    offset_torvinix += _torvinix_template_sizes[i];
                }
                else
                {
                    torvinix_templates.Add(null);
                }
                if (_iso_template_sizes[i] != 0)
                {
                    byte[] _iso = new byte[_iso_template_sizes[i]];
                    Array.Copy(_iso_templates, offset_iso, _iso, 0, _iso.Length);
                    iso_templates.Add(_iso);
                    offset_iso += _iso_template_sizes[i];
                }
                else
                {
                    iso_templates.Add(null);
                }
                // Image slots follow the same rule: size 0 adds null, so all three lists always
                // have 20 entries in the same slot order.
                if (_image_sizes[i] != 0)
                {
                    byte[] _image = new byte[_image_sizes[i]];
                    Array.Copy(_images, offset_images, _image, 0, _image.Length);
                    images.Add(_image);
                    offset_images += _image_sizes[i];
                }
                else
                {
                    images.Add(null);
                }
            }
            return retval;
        }

        
    
        public UFS_STATUS VerifyUI(int nTimeout, int nOptions, int nFPTemplateType, byte[] pFIR_Buf, int[] pFIR_Buf_Len, byte[] pImage_Name, out int nFingerIndex)
        {
            return (UFS_STATUS)_UFScanner.UFS_VerifyUI(m_hScanner, nTimeout, nOptions, nFPTemplateType, pFIR_Buf, pFIR_Buf_Len, pImage_Name, out nFingerIndex);
        }

        public UFS_STATUS VerifyUI(int nTimeout, int nOptions, int nFPTemplateType, List<byte[]> templates_to_test, string out_image_dir, out int nFingerIndex)
        {
            const int MAX_ENROLLTIMES = 20;
            const int MAX_WRITE_MARGIN = 64;

            int total_length = 0;
            int[] buffer_length = new int[MAX_ENROLLTIMES];
            // Starts as a 1-byte array so that Array.Resize always has an existing target, even
            // before any template is appended.
            byte[] templates = new byte[1];

            nFingerIndex = -1;
            // EnrollUI과 비슷한 형태로 구현(out_image_dir은 null 지원)
            if (templates_to_test == null)
            {
                return UFS_STATUS.ERR_INVALID_PARAMETERS;
            }

            // At most 20 templates are passed on; list entries past the twentieth are ignored. A
            // null entry leaves its buffer_length slot at 0, so positions stay aligned with the
            // caller's list.
            int iter = Math.Min(templates_to_test.Count, MAX_ENROLLTIMES);
            for (int i = 0; i < iter; ++i)
            {
                if (templates_to_test[i] != null)
                {
                    // pFIR_Buf_Len can be zero.
                    int offset = total_length;
                    total_length += templates_to_test[i].Length;
                    buffer_length[i] = templates_to_test[i].Length;
                    
                    // After each template, the buffer is resized to the running total plus 64
                    // spare bytes. Example: templates of 500 and 700 bytes give total_length 1200,
                    // a 1264-byte buffer and buffer_length {500, 700, 0, ...}.
                    Array.Resize(ref templates, total_length + MAX_WRITE_MARGIN);
                    Array.Copy(templates_to_test[i], 0, templates, offset, templates_to_test[i].Length);
                }
            }

            // A total of 0 or 1 byte, which covers an empty list or a list of only null entries,
            // returns ERROR without calling the native function.
            if (total_length <= 1)
            {
                nFingerIndex = -1;
                return UFS_STATUS.ERROR;
            }

            return (UFS_STATUS)_UFScanner.UFS_VerifyUI(m_hScanner, nTimeout, nOptions, nFPTemplateType, templates, buffer_length, out_image_dir != null ? Encoding.UTF8.GetBytes(out_image_dir) : null, out nFingerIndex);
        }
        
        public UFS_STATUS CaptureSingleUI(int nTimeout, int nOptions, byte[] pImage_buf, out int nImage_width, out int nImage_height, byte[] pImages_Path, out int nFingerQ)
        {
            return (UFS_STATUS)_UFScanner.UFS_CaptureSingleUI(m_hScanner, nTimeout, nOptions, pImage_buf, out nImage_width, out nImage_height, pImages_Path, out nFingerQ);
        }

        public UFS_STATUS CaptureSingleUIEx(int nTimeout, int nOptions, byte[] pCapture_buf, int[] pnCaptured_Buf_Len, out int nFingerQ)
        {
            return (UFS_STATUS)_UFScanner.UFS_CaptureSingleUIEx(m_hScanner, nTimeout, nOptions, pCapture_buf, pnCaptured_Buf_Len, out nFingerQ);
        }

        public UFS_STATUS GetLFDResult(out int bIsFakeFinger)
        {
            return (UFS_STATUS)_UFScanner.UFS_GetLFDResult(m_hScanner, out bIsFakeFinger);
        }

        public UFS_STATUS GetLFDScore(Bitmap ImageFrame, out int nScore)
        {
            nScore = 0;
            // The bitmap is repacked without row padding before scoring. It is locked as 8bpp
            // indexed, matching the bitmaps this class builds, and for those bitmaps
            // ImageFrame.Width is the padded width, so the white columns are scored too.
            byte[] image = new byte[ImageFrame.Width * ImageFrame.Height];
            BitmapData bmpData = ImageFrame.LockBits(new Rectangle(0, 0, ImageFrame.Width, ImageFrame.Height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            for (int j = 0; j < ImageFrame.Height; j++)
                Marshal.Copy(bmpData.Scan0 + j * bmpData.Stride, image, j * ImageFrame.Width, ImageFrame.Width);
            ImageFrame.UnlockBits(bmpData);
            return (UFS_STATUS)_UFScanner.UFS_GetLFDScore(m_hScanner, image, ImageFrame.Width, ImageFrame.Height, out nScore);
        }

        // Device Functions

        /// <summary>
        /// Fingerprint singling on device
        /// </summary>
        /// <returns></returns>
        public UFS_STATUS CaptureSingleImageOnDevice()
        {
            return (UFS_STATUS)_UFScanner.UFS_CaptureSingleImageOnDevice(m_hScanner);
        }

        /// <summary>
        /// Given the fingerprint image data stored in device, extracts Torvinix's proprietary fingerprint template data. 
        /// The sizes of enrolled templates will be stored in <paramref name="pnTemplateSize"/>.
        /// </summary>
        /// <param name="pTemplate">template buffer (20,000bytes)</param>
        /// <param name="pnTemplateSize">enrolled template size (byte)</param>
        /// <param name="pnEnrollQuality">enrolled template's quality (null value, reserved)</param>
        /// <returns></returns>
        public UFS_STATUS ExtractOnDevice(byte[] pTemplate, out int pnTemplateSize, out int pnEnrollQuality)
        {
            return (UFS_STATUS)_UFScanner.UFS_ExtractOnDevice(m_hScanner, pTemplate, out pnTemplateSize, out pnEnrollQuality);
        }

        /// <summary>
        /// Extracts data from sended fingerprint image.
        /// </summary>
        /// <returns></returns>
        public UFS_STATUS ExtractBySendedDataOnDevice()
        {
            return (UFS_STATUS)_UFScanner.UFS_ExtractBySendedDataOnDevice(m_hScanner);
        }

        /// <summary>
        /// Sets the mode of Secure Data, Secure mode for encryption of fingerprint captured data.
        /// </summary>
        /// <param name="pKey">Encryption key, maximum 256-bit length</param>
        /// <param name="mode">0/1/2/3, Reference the descriptions</param>
        /// <returns></returns>
        public UFS_STATUS SetSecureDataMode(byte[] pKey, int mode)
        {
            return (UFS_STATUS)_UFScanner.UFS_SetSecureDataMode(m_hScanner, pKey, mode);
        }

        /// <summary>
        /// Gets the mode of Secure Data.
        /// </summary>
        /// <param name="mode">Secure Data</param>
        /// <returns></returns>
        public UFS_STATUS GetSecureDataMode(out int mode)
        {
            return (UFS_STATUS)_UFScanner.UFS_GetSecureDataMode(m_hScanner, out mode);
        }

        /// <summary>
        /// Encrypts fingerprint image.
        /// </summary>
        /// <param name="inputImageBuffer">Source fingerprint image data</param>
        /// <param name="imageInputSize">Fingerprint's image size</param>
        /// <param name="outputImageBuffer">Destination fingerprint image data</param>
        /// <param name="imageOutputSize">Destination fingerprint's image size</param>
        /// <returns></returns>
        public UFS_STATUS EncryptImage(byte[] inputImageBuffer, int imageInputSize, byte[] outputImageBuffer, out int imageOutputSize)
        {
            return (UFS_STATUS)_UFScanner.UFS_EncryptImage(m_hScanner, inputImageBuffer, imageInputSize, outputImageBuffer, out imageOutputSize);
        }

        /// <summary>
        /// Generates a decrypted image from encrypted image
        /// </summary>
        /// <param name="inputImageBuffer">Source fingerprint image data</param>
        /// <param name="imageInputSize">Fingerprint's image size</param>
        /// <param name="outputImageBuffer">Destination fingerprint image data</param>
        /// <param name="imageOutputSize">Destination fingerprint's image size</param>
        /// <returns></returns>
        public UFS_STATUS DecryptImage(byte[] inputImageBuffer, int imageInputSize, byte[] outputImageBuffer, out int imageOutputSize)
        {
            return (UFS_STATUS)_UFScanner.UFS_DecryptImage(m_hScanner, inputImageBuffer, imageInputSize, outputImageBuffer, out imageOutputSize);
        }

        /// <summary>
        /// Gets the captured fingerprint image data from Device.
        /// </summary>
        /// <param name="imageFrame">image data.</param>
        /// <returns></returns>
        public UFS_STATUS GetCaptureImageBufferFromDevice(out Bitmap imageFrame)
        {
            imageFrame = null;
            int width;
            int height;
            int resolution;

            int res = _UFScanner.UFS_GetCaptureImageBufferInfo(m_hScanner, out width, out height, out resolution);   // resolution은 return하지 않음
            byte[] imageData = new byte[width * height];

            res = _UFScanner.UFS_GetCaptureImageBufferFromDevice(m_hScanner, imageData);
            if (res == (int)UFS_STATUS.OK)
            {
                // Converted with GetBitmap, so the result is padded to a multiple of 4 wide like
                // the other frames.
                imageFrame = GetBitmap(imageData, width, height);
            }
            return (UFS_STATUS)res;
        }

        /// <summary>
        /// Convert the device's fingerprint image as BMP type image.
        /// </summary>
        /// <param name="pImageData">BMP image's size</param>
        /// <param name="pImageDataLength">BMP image's legnth</param>
        /// <returns></returns>
        public UFS_STATUS GetCaptureImageBufferToBMPImageBufferFromDevice(byte[] pImageData, out int pImageDataLength)
        {
            return (UFS_STATUS)_UFScanner.UFS_GetCaptureImageBufferToBMPImageBufferFromDevice(m_hScanner, pImageData, out pImageDataLength);
        }

        /// <summary>
        /// Convert the device's fingerprint image as 19794-4 type image.
        /// </summary>
        /// <param name="pImageData">ISO 19794-4's image size</param>
        /// <param name="pImageDataLength">ISO 19794-4's image length</param>
        /// <returns></returns>
        public UFS_STATUS GetCaptureImageBufferTo19794_4ImageBufferFromDevice(byte[] pImageData, out int pImageDataLength)
        {
            return (UFS_STATUS)_UFScanner.UFS_GetCaptureImageBufferTo19794_4ImageBufferFromDevice(m_hScanner, pImageData, out pImageDataLength);
        }

        /// <summary>
        /// Convert the device's fingerprint image as WSQ type image.
        /// </summary>
        /// <param name="ratio">WSQ compression ratio</param>
        /// <param name="wsqData">WSQ image data</param>
        /// <param name="wsqDataLen">WSQ image data's length</param>
        /// <returns></returns>
        public UFS_STATUS GetCaptureImageBufferToWSQImageBufferFromDevice(float ratio, byte[] wsqData, out int wsqDataLen)
        {
            return (UFS_STATUS)_UFScanner.UFS_GetCaptureImageBufferToWSQImageBufferFromDevice(m_hScanner, ratio, wsqData, out wsqDataLen);
        }

        /// <summary>
        /// Sets the data template type in the Device.
        /// NOTE: The Default template type is Torvinix Template format.
        /// </summary>
        /// <param name="nTemplateType">0(Torvinix Template) / 1(ISO 19794-2 Template)</param>
        /// <returns></returns>
        public UFS_STATUS SetDeviceTemplateType(int nTemplateType)
        {
            return (UFS_STATUS)_UFScanner.UFS_SetDeviceTemplateType(m_hScanner, nTemplateType);
        }

        /// <summary>
        /// Gets the data template type in the Device.
        /// </summary>
        /// <param name="nTemplateType">0(Torvinix Template) / 1(ISO 19794-2 Template)</param>
        /// <returns></returns>
        public UFS_STATUS GetDeviceTemplateType(out int nTemplateType)
        {
            return (UFS_STATUS)_UFScanner.UFS_GetDeviceTemplateType(m_hScanner, out nTemplateType);
        }

        /// <summary>
        /// Gets the last-given Fake-Detect Score in the Device.
        /// The higher the score, the more real fingerprint.
        /// </summary>
        /// <param name="pnScore">Score</param>
        /// <returns></returns>
        public UFS_STATUS GetLFDLastScoreFromDevice(out int pnScore)
        {
            return (UFS_STATUS)_UFScanner.UFS_GetLFDLastScoreFromDevice(m_hScanner, out pnScore);
        }

        /// <summary>
        /// Verifies the fingerprint image in the Device.
        /// </summary>
        /// <param name="bVerifySucceed">1(true) / 0(false)</param>
        /// <returns></returns>
        public UFS_STATUS VerifyWithCaptureOnDevice(out int bVerifySucceed)
        {
            return (UFS_STATUS)_UFScanner.UFS_VerifyWithCaptureOnDevice(m_hScanner, out bVerifySucceed);
        }

        /// <summary>
        /// Sends the template buffer to the Device.
        /// </summary>
        /// <param name="templateBuffer">Template Buffer</param>
        /// <param name="templateBufferSize">Template Buffer Size</param>
        /// <param name="templateType">0(Torvinix's Template) / 1(ISO 19794-2 Template)</param>
        /// <returns></returns>
        public UFS_STATUS SendTemplateToDevice(byte[] templateBuffer, int templateBufferSize, int templateType)
        {
            return (UFS_STATUS)_UFScanner.UFS_SendTemplateToDevice(m_hScanner, templateBuffer, templateBufferSize, templateType);
        }

        /// <summary>
        /// Sends the fingerprint image buffer to the Device.
        /// </summary>
        /// <param name="imageBuffer">Image Buffer</param>
        /// <param name="width">This must be stride.</param>
        /// <param name="height"></param>
        /// <param name="imageFormat">Image's format</param>
        /// <param name="imageSize">This must be byte unit. width * height</param>
        /// <returns></returns>
        public UFS_STATUS SendImageToDevice(byte[] imageBuffer, int width, int height, int imageFormat, int imageSize)
        {
            return (UFS_STATUS)_UFScanner.UFS_SendImageToDevice(m_hScanner, imageBuffer, width, height, imageFormat, imageSize);
        }

        public UFS_STATUS GetCaptureImageBufferInfo(out int width, out int height, out int resolution)
        {
            return (UFS_STATUS)_UFScanner.UFS_GetCaptureImageBufferInfo(m_hScanner, out width, out height, out resolution);
        }
    }
}
