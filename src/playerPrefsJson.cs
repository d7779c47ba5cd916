/*
 * Stores JSON strings in PlayerPrefs under a key and reads them back parsed with LitJson into
 * infoData_Json. JsonDataContainsKey returns false for null data, or for data that is not a JSON
 * object, before it asks ContainsKey.
 */
using UnityEngine;
using LitJson;

namespace PelveTro.API
{
    public class playerPrefsJson
    {
        public JsonData infoData_Json;

        public static bool JsonDataContainsKey(JsonData data, string key)
        {
            return data != null && data.IsObject && data.ContainsKey(key);
        }

        public static bool checkPlayerPrefs(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public static void savePlayerPrefs(string key, string json)
        {
            PlayerPrefs.SetString(key, json);
        }

        public static playerPrefsJson getInfo(string key)
        {
            playerPrefsJson info = new playerPrefsJson();
            info.infoData_Json = JsonMapper.ToObject(PlayerPrefs.GetString(key));
            return info;
        }
    }
}
