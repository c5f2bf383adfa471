/*
 * Builds an equippable attachment from saved player data by creating a fresh asset for the data's
 * id and then filling it from the stored JSON.
 */
using Mech.Data;
using Newtonsoft.Json;
using IxsaNia;
using Util;

public class AttachmentFactory
{
    static private JsonSerializerSettings jsonSettings = new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.None,
    };

    public static Mech.Data.EquippableAttachment CreateAttachment(PlayerAttachment data)
    {
        var result = new EquippableAttachmentDataAssetCreateRequest(data.DataId, false).CreatedAsset;
        // Only members present in the JSON are overwritten, so any field the saved data omits
        // keeps the value the new asset was created with.
        JsonConvert.PopulateObject(data.JsonData, result, jsonSettings);
        return result;
    }
}
