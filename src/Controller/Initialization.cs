/*
 * Prepares stored preferences at scene start: "prod" mode creates a device through Auth only when
 * no DeviceToken is stored, and any other mode wipes all preferences and stores a fixed
 * DeviceToken.
 */
using App.Buildings;
using App.Items;
using App.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace App.Controller
{
    public class Initialization : MonoBehaviour
    {
        private readonly string _mode = "prod";
        
        private void Start()
        {
            PlayerPrefs.SetString("Mode", _mode);
            
            if (_mode == "prod")
            {
                if (!PlayerPrefs.HasKey("DeviceToken"))
                {
                    Auth.CreateDevice();
                }
            }
            else
            {
                PlayerPrefs.DeleteAll();
                
                PlayerPrefs.SetString("DeviceToken", "DEVICE_TOKEN_PLACEHOLDER");
            }
            
            // Rewritten because DeleteAll above erases the first write, and Room.OnApplicationQuit
            // reads Mode.
            PlayerPrefs.SetString("Mode", _mode);
        }
    }
}
