using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace App.Utils
{
    /// <summary>
    /// Keeps the prefabs of Resources/Prefabs by name and clones them into the scene.
    /// </summary>
    public static class PrefabLoader
    {
        private static Dictionary<string, GameObject> _prefabs = new();

        public static void LoadAllPrefabs()
        {
            _prefabs = Resources.LoadAll<GameObject>("Prefabs").ToDictionary(prefab => prefab.name);
        }

        public static GameObject Clone(string name, float x, float y)
        {
            return Object.Instantiate(_prefabs[name], new Vector3(x, y), Quaternion.identity);
        }

        public static void DestroyObject(GameObject gameObject)
        {
            Object.Destroy(gameObject);
        }
    }
}
