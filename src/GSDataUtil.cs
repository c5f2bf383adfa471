/*
 * Rebuilds player mechs from GameSparks data. Each entry in the "mechs" list is deserialized with
 * Json.NET into a vehicle record, and a vehicle asset is created from its data id and filled from
 * the record's stored JSON. Each of the mech's attachments is then created and filled the same way
 * and connected to that mech.
 */
using System.Collections.Generic;
using GameSparks.Core;
using Mech.Data;
using Newtonsoft.Json;
using IxsaNia;
using Util;

public class GSDataUtil
{
    // Convert mechData(GS) to playerMech
    public static PlayerMech[] ConvertPlayerMechData(GSData mechData, JsonSerializerSettings settings)
    {
        List<GSData> mechList = mechData.GetGSDataList("mechs");
        PlayerVehicle[] playerVehicles = new PlayerVehicle[mechList.Count];

        for (int j = 0; j < mechList.Count; ++j)
            playerVehicles[j] = JsonConvert.DeserializeObject<PlayerVehicle>(mechList[j].JSON, settings);

        PlayerMech[] playerMechs = new PlayerMech[playerVehicles.Length];

        // Index i lines up with mechList because playerVehicles was filled in the same order.
        for (int i = 0; i < playerVehicles.Length; i++)
        {
            playerMechs[i] = new PlayerMech();
            // A fresh asset is created per mech before PopulateObject writes the saved JSON into
            // it, so any field the JSON omits keeps the asset's value.
            playerMechs[i].Vehicle =
                new VehicleDataAssetCreateRequest(playerVehicles[i].DataId, false).CreatedAsset;
            JsonConvert.PopulateObject(playerVehicles[i].JsonData, playerMechs[i].Vehicle);
            List<GSData> attachmentList = mechList[i].GetGSDataList("attachments");

            for (int j = 0; j < attachmentList.Count; ++j)
            {
                PlayerAttachment playerAttachment =
                    JsonConvert.DeserializeObject<PlayerAttachment>(attachmentList[j].JSON, settings);
                EquippableAttachment attachment =
                    new EquippableAttachmentDataAssetCreateRequest(playerAttachment.DataId, false).CreatedAsset;
                JsonConvert.PopulateObject(playerAttachment.JsonData, attachment);

                // This check sits inside the attachment loop. The grid recalculation therefore
                // runs once per attachment, and not at all for a mech with no attachments.
                if (playerMechs[i].Vehicle.IsFullGridMapEnhance)
                    playerMechs[i].CalculateFullMapGrids();

                playerMechs[i].ConnectToVehicle(attachment);
            }
        }

        return playerMechs;
    }
}
