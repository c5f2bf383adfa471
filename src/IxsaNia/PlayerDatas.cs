/*
 * Serializable records pairing a data id, or for gun specs a name, with a JSON payload.
 */
using System;
using Mech.Data;

namespace IxsaNia
{
	[Serializable]
	public class PlayerItem
	{
		public int DataId;
		public string JsonData;
	}

	[Serializable]
	public class PlayerAttachment
	{
		public int DataId;
		public string JsonData;
	}

	[Serializable]
	public class PlayerGunSpec
	{
		public string Name;
		public string JsonData;
	}
}
