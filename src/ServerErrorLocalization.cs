/*
 * Turns a server error string into a player message. Any string containing "timeout" gets a fixed
 * connection message, and text without a "##" marker passes through unchanged. Otherwise the part
 * before the first marker is matched against known codes, and anything else gives a generic server
 * error.
 */
using UnityEngine;
using Mech.Data;

public static class ServerErrorLocalization 
{
    static string[] strSymbol = new string[] { "##" };
    static string serverError = "Server Error.";

    public static string GetLocalization(string strJson)
    {
        if(strJson.Contains(TimeoutError))
            return UnableConnectMsg;

        if (!strJson.Contains(strSymbol[0]))
            return strJson;
        
        string[] splitString = strJson.Split(strSymbol, System.StringSplitOptions.None);
        // "error_101##details" splits into "error_101" and maps to its text. "##details" leaves an
        // empty first part, which gives the generic error.
        if(string.IsNullOrEmpty(splitString[0]))
            return serverError;

        if (splitString[0] == "error_101")
            return "error_101_Test";
        if (splitString[0] == "error_102")
            return "error_102_Test";

        Debug.LogWarning("Invalid server code => " + splitString[0]);
        
        return serverError;
    }

    public const string TimeoutError = "timeout";
    public const string UnableConnectMsg = "Unable to connect server, please check your network and try again.";
}
