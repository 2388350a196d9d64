using Newtonsoft.Json.Linq;
using UnityEngine;

namespace App.Services
{
    public static class Auth
    {
        /// <summary>
        /// Registers this device with the server and keeps its token in PlayerPrefs "DeviceToken".
        /// </summary>
        public static async void CreateDevice()
        {
            (bool, JObject) value = await Request.Post(new JObject(), "/api/devices");

            if (value.Item1)
            {
                PlayerPrefs.SetString("DeviceToken", value.Item2["token"].ToString());
            }
        }
    }
}
