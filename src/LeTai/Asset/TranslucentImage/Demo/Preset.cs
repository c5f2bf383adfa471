/*
 * Serializable per-platform blur settings: size, iteration count, downsample factor and maximum
 * update rate.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace LeTai.Asset.TranslucentImage.Demo
{
[Serializable]
public struct Preset
{
	public RuntimePlatform platform;
	public float           size;
	public int             iteration;
	public int             downsample;
	public float           maxUpdateRate;
}
}
