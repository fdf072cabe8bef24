using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;


namespace Brirono
{
    /// <summary>
    /// Brirono UFSManager Scanner List의 변동사항 Event가 발생할 때 넘어오는 정보 Class 입니다.
    /// </summary>
    public class UFScannerManagerScannerEventArgs : System.EventArgs
    {
        /// <summary>
        /// 이벤트가 발생한 Scanner의 ID입니다.
        /// </summary>
        public string ScannerID;

        /// <summary>
        /// 이벤트가 발생한 Scanner의 센서상태 변경 정보 입니다.
        /// </summary>
        public bool SensorOn;
    }

    /// <summary>
    /// Brirono UFScanner의 Capture Event가 발생할 때 넘어오는 정보 Class 입니다.
    /// </summary>
    public class UFScannerCaptureEventArgs : System.EventArgs
    {
        /// <summary>
        /// 캡쳐된 Frame 이미지 입니다.
        /// </summary>
        public Bitmap ImageFrame;

        /// <summary>
        /// ImageFrame의 해상도 입니다.
        /// </summary>
        public int Resolution;

        /// <summary>
        /// 이벤트 발생 당시 손가락의 픽업정보입니다.
        /// </summary>
        public bool FingerOn;

    }

    /// <summary>
    /// Brirono UFS 지문센서를 장치(Scanner)의 변동사항을 제어하는 Class 입니다.
    /// UFScannerManager의 instance를 선언하면 UFS에서 관리하는
    /// Scanner는 모두 UFScannerManager.Scanners 속성으로 사용할 수 있으며,
    /// 또한 Scanner의 변화(Add, Remove)를 추적할 수 있습니다.
    /// 
    /// Scanner를 인식하려면 Init() 함수를 이용하여 초기화 과정을 거쳐야 하며 탈착 상황을 감시하기 위해 이벤트 설정 및 Update() 함수를 이용하여 상황 인식을 할 수 있도록 폴링 방식으로 설정 해야 합니다.
    /// Uninit() 함수는 UFSManager의 종료를 위한 함수입니다.
    /// </summary>
    public sealed class UFScannerManager
    {
        /// <summary>
        /// Callbacks arrive on a library thread. ScannerEvent is raised only through BeginInvoke on
        /// this object, so handlers run on its thread and the callback does not wait for them.
        /// </summary>
        private ISynchronizeInvoke m_synInvoke = null;
        private ArrayList m_LocalScannerArray = null;
        private ScannerList m_ScannerList = null;
        /// <summary>
        /// Holds the delegate handed to the native library. Without this field the delegate could
        /// be garbage collected while native code still calls it.
        /// </summary>
        private _UFScanner.UFS_SCANNER_PROC _ScannerProc = null;

        //UFScannerManager Scanners 읽기 전용 속성
        /// <summary>
        /// UFS 라이브러리에 의해 관리하는 Scanner List 입니다.
        /// </summary>
        public ScannerList Scanners
        {
            get { return m_ScannerList; }
        }

        /// <summary>
        /// UFScannerManager의 생성자 입니다.
        /// UFScannerManager를 새로 만들어 장치의 정책을 제어 하게 됩니다.
        /// UFS 라이브러리에서 호출되는 Callback의 Thread가 다르므로 Scanner Event를 전달할 ISynchronizeInvoke를 파라미터로 요구합니다.
        /// </summary>
        /// <param name="synInvoke">Scanner의 Event Thread 루틴과 동기화 시킬 ISynchronizeInvoke 객체 입니다.</param>
        public UFScannerManager(ISynchronizeInvoke synInvoke)
        {
            // synInvoke must not be null once ScannerEvent has handlers, because it is
            // dereferenced whenever an event is raised.
            m_synInvoke = synInvoke;
            // Created once here, so every Init registers the same instance.
            _ScannerProc = new _UFScanner.UFS_SCANNER_PROC(ScannerProc);
            m_LocalScannerArray = new ArrayList();
            m_ScannerList = new UFScannerManager.ScannerList(this);
        }

        /// <summary>
        /// Native plug callback. bSensorOn is 1 for an attached scanner and any other value for a
        /// removed one. On attach it returns 1 whenever a handler exists, even if the ID was not
        /// found. On removal it returns 1 only when an event was queued. Otherwise it returns 0.
        /// </summary>
        private int ScannerProc(IntPtr szScannerID, int bSensorOn, IntPtr pParam)
        {
            int index;
            int RetVal = 0;
            string NewScannerID = Marshal.PtrToStringAnsi(szScannerID);

            if (bSensorOn == 1)
            {
                // The list is rebuilt first because the new scanner only appears in it afterwards.
                // The event is raised only if its ID is found there.
                UpdateScannerList();

                if (ScannerEvent != null)
                {
                    UFScannerManagerScannerEventArgs e = new UFScannerManagerScannerEventArgs();

                    for (index = 0; index < m_LocalScannerArray.Count; index++)
                    {
                        if (((UFScanner)m_LocalScannerArray[index]).ID == NewScannerID)
                            break;
                    }

                    // An ID the library reported that is not in the rebuilt list raises no event.
                    if (index != m_LocalScannerArray.Count)
                    {
                        e.ScannerID = NewScannerID;
                        e.SensorOn = true;
                        // BeginInvoke returns at once, so the list may have been rebuilt again by
                        // the time the handler runs.
                        m_synInvoke.BeginInvoke(ScannerEvent, new Object[] { this, e });
                    }
                    RetVal = 1;
                }
                else
                {
                    RetVal = 0;
                }
            }
            else
            {
                // On removal the scanner is looked up before any rebuild, because the rebuilt list
                // no longer holds it. An ID not in the list does nothing: no event and no rebuild.
                for (index = 0; index < m_LocalScannerArray.Count; index++)
                {
                    if (((UFScanner)m_LocalScannerArray[index]).ID == NewScannerID)
                        break;
                }

                int ListIndex;
                if (index != m_LocalScannerArray.Count)
                {
                    ListIndex = index;
                }
                else
                {
                    ListIndex = -1;
                }


                if (ListIndex != -1)
                {
                    if (ScannerEvent != null)
                    {
                        for (index = 0; index < m_LocalScannerArray.Count; index++)
                        {
                            if (((UFScanner)m_LocalScannerArray[index]).ID == NewScannerID)
                                break;
                        }

                        if (index != m_LocalScannerArray.Count)
                        {
                            UFScannerManagerScannerEventArgs e = new UFScannerManagerScannerEventArgs();
                            e.ScannerID = NewScannerID;
                            e.SensorOn = false;
                            // The arguments are built before the rebuild, so handlers get the
                            // removed ID while Scanners no longer lists it.
                            Object[] Params = new Object[] { this, e };

                            UpdateScannerList();

                            m_synInvoke.BeginInvoke(ScannerEvent, Params);
                            RetVal = 1;
                        }
                        else
                        {
                            RetVal = 0;
                        }
                    }
                    else
                    {
                        // Without handlers the list is still rebuilt, so Scanners drops the
                        // removed scanner.
                        UpdateScannerList();
                        RetVal = 0;
                    }
                }

            }

            return RetVal;
        }

        /// <summary>
        /// Every entry is replaced by a new UFScanner bound to library index i. Objects taken from
        /// Scanners before a rebuild are therefore no longer the ones in the list. A count of zero
        /// leaves the list empty.
        /// </summary>
        private void UpdateScannerList()
        {
            m_LocalScannerArray.Clear();

            int ScannerNum;
            _UFScanner.UFS_GetScannerNumber(out ScannerNum);

            for (int i = 0; i < ScannerNum; i++)
            {
                m_LocalScannerArray.Add(new UFScanner());
                ((UFScanner)m_LocalScannerArray[i]).SetScanner(i);
            }
        }
        /// <summary>
        /// UFS 라이브러리의 Scanner Callback 해제를 호출하고 그 결과를 반환합니다.
        /// </summary>
        /// <returns>UFS_OK(0) : Success, 0보다 작을 시 Error</returns>
        public UFS_STATUS GetLFDReslut()
        {

			// After this the library no longer calls ScannerProc, so plugging or unplugging raises
			// no ScannerEvent. Update still rebuilds the list.
			return ((UFS_STATUS)_UFScanner.UFS_RemoveScannerCallback());
		}


        /// <summary>
        /// MCU Polling을 위한 초기화 함수
        /// 이 함수의 결과로 성공적인 Return 값이 나오게 되면 Polling 함수인 Update를 호출하여 Scanner의 상태를 감시 할 수 있게 됩니다.
        /// </summary>
        /// <returns>UFS_OK(0) : Success, 0보다 작을 시 Error</returns>
        public UFS_STATUS Init()
        {
            // On failure nothing is registered and the list keeps its previous contents.
            int RetVal = _UFScanner.UFS_Init();
            if (RetVal != (int)UFS_STATUS.OK)
            {
                return (UFS_STATUS)RetVal;
            }

            // The callback is registered only after UFS_Init succeeds. The list is then built from
            // the scanners already attached.
            _UFScanner.UFS_SetScannerCallback(this._ScannerProc, IntPtr.Zero);
            UpdateScannerList();

            return (UFS_STATUS)RetVal;
        }
        /// <summary>
        /// MCU Polling을 위한 Polling 함수
        /// Scanner의 Monitoring을 위한 Polling 함수입니다. 실행 후 UFS_OK(0) 값을 Return하지 못하는 경우 Scanner의 상태 진단을 시도하여야 합니다.
        /// 성공 시 Scanner List를 다시 구성합니다.
        /// </summary>
        /// <returns>UFS_OK(0) : Success, 0보다 작을 시 Error</returns>
        public UFS_STATUS Update()
        {
            int RetVal = _UFScanner.UFS_Update();
            if (RetVal != (int)UFS_STATUS.OK)
            {
                return (UFS_STATUS)RetVal;
            }

            // A failed poll returns before this point, so Scanners keeps the last known list.
            UpdateScannerList();

            return (UFS_STATUS)RetVal;
        }
        /// <summary>
        /// MCU Polling을 종료하기 위한 종료 함수
        /// </summary>
        /// <returns>UFS_OK(0) : Success, 0보다 작을 시 Error</returns>
        public UFS_STATUS Uninit()
        {
            int RetVal = _UFScanner.UFS_Uninit();
            if (RetVal != (int)UFS_STATUS.OK)
            {
                return (UFS_STATUS)RetVal;
            }

            // The list is cleared only after a successful shutdown. Count then reads 0 until Init
            // builds it again.
            m_LocalScannerArray.Clear();

            return (UFS_STATUS)RetVal;
        }


        /// <summary>
        /// Scanner의 변동사항을 전달하는 Event Handler 선언
        /// UFS에서 관리하는 Scanner의 List가 변경 시 호출되며 Delegate로 전달된 event arguments를 사용하여 정보를 알아 낼 수 있습니다.
        /// UFScannerManagerScannerEventArgs Class의 정보를 References하여 변경 내용을 파악하여 처리하면 됩니다.
        /// 변경된 사항이 즉시 확인되는 것이 아니므로 프로그램 구동 중에 폴링 방식의 Event Timer에서 Update 함수를 호출하는 방식으로 처리해 주시는 것이 좋습니다.
        /// </summary>
        public event UFS_SCANNER_PROC ScannerEvent;


        //Scanner List Class
        /// <summary>
        /// UFS 라이브러리에 의해 관리하는 Scanner List입니다.
        /// UFS 라이브러리를 초기화 되어 있는 상태에서 정상적인 Scanner를 하나 이상 접속하면 List에 정상적으로 List된 Scanner들에 관한 정보를 얻어 볼 수 있습니다.
        /// 예) Scanners.Count; 나 Scanners[Index]; 와 같은 방식을 제공합니다.
        /// </summary>
        /// 
        public sealed class ScannerList
        {
            /// <summary>
            /// ScannerList holds no copy. Every member reads the owner's current array, so a kept
            /// ScannerList follows each rebuild.
            /// </summary>
            private UFScannerManager m_Owner;
            public ScannerList(UFScannerManager Owner)
            {
                m_Owner = Owner;
            }

            /// <summary>
            /// UFScannerManager가 인지한 Scanner 중 Index에 위치한 Scanner의 정보를 검색합니다.
            /// </summary>
            public UFScanner this[int Index]
            {
                get
                {
                    // An out-of-range index returns null rather than throwing.
                    if (Index >= 0 && Index < m_Owner.m_LocalScannerArray.Count)
                    {
                        return (UFScanner)m_Owner.m_LocalScannerArray[Index];
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            /// <summary>
            /// UFScannerManager가 인지한 Scanner의 ID에 위치한 Scanner의 정보를 검색합니다.
            /// </summary>
            public UFScanner this[string ScannerID]
            {
                get
                {
                    IntPtr ScannerHandle;
                    // The ID is sent to the library as ASCII bytes, and a null ID makes GetBytes
                    // throw. The returned handle is matched against the local list, so null also
                    // comes back when the library knows the ID but the list has not been rebuilt
                    // since.
                    if (_UFScanner.UFS_GetScannerHandleByID(Encoding.ASCII.GetBytes(ScannerID), out ScannerHandle) != (int)UFS_STATUS.OK)
                    {
                        return null;
                    }
                    else
                    {
                        return this[ScannerHandle];
                    }
                }
            }

            /// <summary>
            /// UFScannerManager가 인지한 Scanner의 고유 HANDLE에 위치한 Scanner의 정보를 검색합니다.
            /// </summary>
            public UFScanner this[IntPtr ScannerHandle]
            {
                get
                {
                    int index;
                    // Linear search; the first scanner with an equal handle wins.
                    for (index = 0; index < m_Owner.m_LocalScannerArray.Count; index++)
                    {
                        if (((UFScanner)m_Owner.m_LocalScannerArray[index]).Handle == ScannerHandle)
                            break;
                    }

                    if (index != m_Owner.m_LocalScannerArray.Count)
                    {
                        return (UFScanner)m_Owner.m_LocalScannerArray[index];
                    }
                    else
                    {
                        return null;
                    }
                }
            }


            /// <summary>
            /// Scanner List 의 총 개수를 알려 주는 Read Only 속성 입니다.
            /// </summary>
            public int Count
            {
                get { return m_Owner.m_LocalScannerArray.Count; }
            }
        }
    }

}
