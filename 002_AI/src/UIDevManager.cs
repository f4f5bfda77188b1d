using NewtonVR;
using EvviNex;
using UnityEngine;

/// <summary>
/// UI 개발을 위한 매니저.
/// NVR 에서 일부 기능 추가
/// </summary>
internal sealed class UIDevManager : SingleMonoBehaviour<UIDevManager>
{
    [System.Serializable]
    class Data
    {
        /// <summary>
        /// 관리자 페이지 열기 터치 카운트
        /// (최소 터치 카운트로 변경한다)
        /// </summary>
        [SerializeField]
        internal int touchCount = 4;
    }

    /// <summary>
    /// Stays null until assigned, and no touch opens the panel before then.
    /// </summary>
    private Data _data;

    void Update()
    {
        UpdateOpenAdminTool();
    }

    private void UpdateOpenAdminTool()
    {
        //어드민 로그인에 실패했다면 패스
        if(!LoginManager.isAdmin)
            return;

        //어드민 패널이 활성화 중이라면 패스
        if(SingleWindow<AdminTool>.instance.isActiveAndEnabled)
            return;

        //NOTE: 데이터를 가져오기 전이라면 패스
        if(_data == null)
            return;

        // Needs strictly more than touchCount fingers, so the default 4 needs five. Push repeats
        // each frame until the panel is active.
        if(Input.touchCount > _data.touchCount)
        {
            SingleWindow<AdminTool>.instance.Push(false);
        }
    }
}
