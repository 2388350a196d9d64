using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace App.Services
{
    public static class Request
    {
        /// <summary>
        /// The game server's address.
        /// </summary>
        public static string BaseUrl { get; set; } = "http://localhost:5080";

        /// <summary>
        /// POSTs the JSON to the server with the stored device token. Answers true and the body on
        /// success, false otherwise.
        /// </summary>
        public static async Task<(bool, JObject)> Post(JObject data, string path)
        {
            using UnityWebRequest request = UnityWebRequest.Post(BaseUrl + path, data.ToString(), "application/json");
            request.SetRequestHeader("Authorization", $"Bearer {PlayerPrefs.GetString("DeviceToken")}");

            UnityWebRequestAsyncOperation operation = request.SendWebRequest();
            while (!operation.isDone)
            {
                await Task.Yield();
            }

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.Log($"Erreur de requête {path} : {request.result} {request.downloadHandler.text}");
                return (false, null);
            }

            return (true, JObject.Parse(request.downloadHandler.text));
        }
    }
}
