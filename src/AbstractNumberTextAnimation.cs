/*
 * Declares components that take an initial value of type T and animate changes to new values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractNumberTextAnimation<T> : MonoBehaviour
{
	//初始化数字
	public abstract void InitNumber(T number);

	//设置新的数字,触发动画
	public abstract void SetNewValue(T number);

	//播放动画
	protected abstract IEnumerator Play(T number, T targetNumber); 


}
