/*
 * A Status subtype that adds no members of its own.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

namespace DraraVan
{
	public class MechShield : Status
	{
    }
}
