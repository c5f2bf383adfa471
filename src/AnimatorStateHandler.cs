using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorStateHandler : MonoBehaviour
{

    // Assistant tool for animator interaction
    public static Dictionary<string, int> HashIDs = new Dictionary<string, int>();

    private Animator selfAnimator;

    #region 속성
    public bool IsApplyRootMotion { get { return selfAnimator.applyRootMotion; } set { selfAnimator.applyRootMotion = value; } }

    public AnimatorUpdateMode UpdateMode { get { return selfAnimator.updateMode; } set { selfAnimator.updateMode = value; } }
    public float Speed { get { return selfAnimator.speed; } set { selfAnimator.speed = value; } }
    public Vector3 RootPosition { get { return selfAnimator.rootPosition; } }

    private void Awake()
    {
        // RequireComponent ensures an Animator exists. Members used before Awake would still find
        // this field null.
        selfAnimator = GetComponent<Animator>();
    }
    #endregion
    #region 상태 체크


    /// <summary>
    /// 상태 체크
    /// </summary>
    /// <param name="layer">상태가 있는 레이어 번호</param>
    /// <param name="stateName">상태 이름</param>
    /// <param name="state">체크 현재 상태 혼은 이전 상태 구분</param>
    public bool IsStateByName(int layer, string stateName, RunningState state)
    {
        return IsStateByName(layer, FullPathHash(layer, stateName), state);
    }

    /// <summary>
    /// State hashes use the full path, as in "Base Layer.Idle", so they match fullPathHash. The
    /// cache is keyed by that full path, so each layer gets its own entry.
    /// </summary>
    private int FullPathHash(int layer, string stateName)
    {
        string fullPath = selfAnimator.GetLayerName(layer) + "." + stateName;
        if (!HashIDs.ContainsKey(fullPath))
        {
            HashIDs.Add(fullPath, Animator.StringToHash(fullPath));
        }

        return HashIDs[fullPath];
    }

    /// <summary>
    /// 상태 체크
    /// </summary>
    /// <param name="layer">레이어 번호</param>
    /// <param name="nameHash">상태 이름 해쉬 id</param>
    /// <param name="state">체크 현재 상태 혼은 이전 상태 구분</param>
    public bool IsStateByName(int layer, int nameHash, RunningState state)
    {
        // Next matches only while a transition is running on that layer.
        switch (state)
        {
            case RunningState.Next:
                return (selfAnimator.GetNextAnimatorStateInfo(layer).fullPathHash == nameHash);
            case RunningState.Current:
                return (selfAnimator.GetCurrentAnimatorStateInfo(layer).fullPathHash == nameHash);
            case RunningState.Both:
                return ((selfAnimator.GetCurrentAnimatorStateInfo(layer).fullPathHash == nameHash) || (selfAnimator.GetNextAnimatorStateInfo(layer).fullPathHash == nameHash));
        }

        // Reached only when a value outside the defined enum members is cast in.
        return false;
    }

    /// <summary>
    /// 트랜지션 중인지 체크
    /// </summary>
    public bool IsInTransition(int layer)
    {
        return selfAnimator.IsInTransition(layer);
    }

    /// <summary>
    /// 상태 태그 체크
    /// </summary>
    /// <param name="layer">상태가 있는 레이어 번호</param>
    /// <param name="tagName">태그 이름</param>
    /// <param name="state">체크 현재 상태 혼은 이전 상태 구분</param>
    public bool IsStateByTag(int layer, string tagName, RunningState state)
    {
        if (!HashIDs.ContainsKey(tagName))
        {
            // Tags are hashed without a layer prefix because tagHash is built from the bare tag.
            HashIDs.Add(tagName, Animator.StringToHash(tagName));
        }

        switch (state)
        {
            case RunningState.Next:
                return (selfAnimator.GetNextAnimatorStateInfo(layer).tagHash == HashIDs[tagName]);
            case RunningState.Current:
                return (selfAnimator.GetCurrentAnimatorStateInfo(layer).tagHash == HashIDs[tagName]);
            case RunningState.Both:
                return ((selfAnimator.GetCurrentAnimatorStateInfo(layer).tagHash == HashIDs[tagName]) || (selfAnimator.GetNextAnimatorStateInfo(layer).tagHash == HashIDs[tagName]));
        }

        return false;
    }

    /// <summary>
    /// 상태 체크 (이전 상태 또는 다음상태 여부)
    /// </summary>
    /// <param name="layer">상태가 있는 레이어 번호</param>
    /// <param name="stateName">상태 이름</param>
    public bool IsStateByName(int layer, string stateName)
    {
        // Same result as the RunningState.Both overload.
        int fullPathHash = FullPathHash(layer, stateName);

        if (selfAnimator.GetCurrentAnimatorStateInfo(layer).fullPathHash == fullPathHash)
        {
            return true;
        }
        else if (selfAnimator.GetNextAnimatorStateInfo(layer).fullPathHash == fullPathHash)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 상태 체크 (이전 상태 또는 다음상태 여부)
    /// </summary>
    /// <param name="layer">상태가 있는 레이어 번호</param>
    /// <param name="tagName">태그 이름</param>
    public bool IsStateByTag(int layer, string tagName)
    {
        if (!HashIDs.ContainsKey(tagName))
        {
            HashIDs.Add(tagName, Animator.StringToHash(tagName));
        }

        // Next is tested before current. The order does not change the result.
        if (selfAnimator.GetNextAnimatorStateInfo(layer).tagHash == HashIDs[tagName])
        {
            return true;
        }
        else if (selfAnimator.GetCurrentAnimatorStateInfo(layer).tagHash == HashIDs[tagName])
        {
            return true;
        }

        return false;
    }
    #endregion

    #region 변수 제어
    /// <summary>
    /// Parameter names are hashed bare, with no layer prefix, unlike state names.
    /// </summary>
    public bool GetBool(string varName)
    {
        if (!HashIDs.ContainsKey(varName))
        {
            HashIDs.Add(varName, Animator.StringToHash(varName));
        }

        return selfAnimator.GetBool(HashIDs[varName]);
    }
    public int GetInteger(string varName)
    {
        if (!HashIDs.ContainsKey(varName))
        {
            HashIDs.Add(varName, Animator.StringToHash(varName));
        }

        return selfAnimator.GetInteger(HashIDs[varName]);
    }

    public void SetBool(string varName, bool val)
    {
        if (!HashIDs.ContainsKey(varName))
        {
            HashIDs.Add(varName, Animator.StringToHash(varName));
        }
        selfAnimator.SetBool(HashIDs[varName], val);
    }

    public void SetTrigger(string varName)
    {
        if (!HashIDs.ContainsKey(varName))
        {
            HashIDs.Add(varName, Animator.StringToHash(varName));
        }
        selfAnimator.SetTrigger(HashIDs[varName]);
    }

    public void SetInteger(string varName, int val)
    {
        if (!HashIDs.ContainsKey(varName))
        {
            HashIDs.Add(varName, Animator.StringToHash(varName));
        }
        selfAnimator.SetInteger(HashIDs[varName], val);
    }

    public void SetLayerWeight(int layer, float weight)
    {
        selfAnimator.SetLayerWeight(layer, weight);
    }


    public void ResetTrigger(string varName)
    {
        if (!HashIDs.ContainsKey(varName))
        {
            HashIDs.Add(varName, Animator.StringToHash(varName));
        }
        selfAnimator.ResetTrigger(HashIDs[varName]);
    }

    public float GetLayerWeight(int layer)
    {
        return selfAnimator.GetLayerWeight(layer);
    }
    #endregion

    #region 애니매니션 강제 실행
    /// <summary>
    /// 애니매니션 실행하기
    /// </summary>
    /// <param name="stateName">상태 이름</param>
    /// <param name="layer">레이어 번호</param>
    /// <param name="normalizedTime">정규화 된 시작 시간</param>
    public void Play(string stateName, int layer = 0, float normalizedTime = 0f)
    {
        // The layer-prefixed hash is the one Play(int) expects.
        Play(FullPathHash(layer, stateName), layer, normalizedTime);
    }

    /// <summary>
    /// 애니매니션 실행하기
    /// </summary>
    /// <param name="nameHash">상태 이름</param>
    /// <param name="layer">레이어 번호</param>
    /// <param name="normalizedTime">정규화 된 시작 시간</param>
    public void Play(int nameHash, int layer = 0, float normalizedTime = 0f)
    {
        selfAnimator.Play(nameHash, layer, normalizedTime);
    }
    #endregion
    #region 값 가져오기 설정
    public float GetFloat(string varName)
    {
        if (!HashIDs.ContainsKey(varName))
        {
            HashIDs.Add(varName, Animator.StringToHash(varName));
        }

        return selfAnimator.GetFloat(HashIDs[varName]);
    }

    public void SetFloat(string varName, float val)
    {
        if (!HashIDs.ContainsKey(varName))
        {
            HashIDs.Add(varName, Animator.StringToHash(varName));
        }
        selfAnimator.SetFloat(HashIDs[varName], val);
    }
    #endregion
    public void Stop()
    {
        // This leaves the Animator's recorder playback mode. It does not halt the state that is
        // playing.
        selfAnimator.StopPlayback();
    }

    #region 상태 ENUM
    public enum RunningState
    {
        Next,
        Current,
        Both,
    }

    /// <summary>
    /// State names passed here follow the same layer-prefixed caching rule as Play.
    /// </summary>
    public void CrossFade(string stateName, float transitionDuration, int layer = 0, float normalizedTime = 0)
    {
        selfAnimator.CrossFade(FullPathHash(layer, stateName), transitionDuration, layer, normalizedTime);
    }

    /// <summary>
    /// 레이어별 현재 애님 정규화 된 시간 반환
    /// </summary>
    /// <param name="layer">레이어 번호.</param>
    public float GetCurrentStateNormalizedTime(int layer = 0)
    {
        // The integer part counts completed loops. For example, 2.25 is a quarter of the way
        // through the third loop.
        return selfAnimator.GetCurrentAnimatorStateInfo(layer).normalizedTime;
    }

    public int GetAnimatorHash(int layer, RunningState state)
    {
        if (state == RunningState.Current)
        {
            return selfAnimator.GetCurrentAnimatorStateInfo(layer).fullPathHash;
        }
        else if(state == RunningState.Next)
        {
            return selfAnimator.GetNextAnimatorStateInfo(layer).fullPathHash;
        }

        // Both has no single hash, so it falls through to 0 here.
        return 0;
    }
    #endregion

    public void Rebind()
    {
        selfAnimator.Rebind();
    }

    public void OverrideController(RuntimeAnimatorController controller)
    {
        // Hashes already cached by name are kept. They still reflect the layer names seen when
        // each name was first used.
        selfAnimator.runtimeAnimatorController = controller;
    }
}
