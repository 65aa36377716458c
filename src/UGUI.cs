using System.Collections.Generic;
using UnityEngine;

namespace UGUI
{
    // The base of the game's UI panels.
    public class UIPanel : MonoBehaviour
    {
    }

    public static class UIUtil
    {
        // Loads the panel's prefab from Resources and instantiates it under the canvas layer.
        public static T CreatePanelUI<T>(string path, CanvasManager.Layer layer) where T : Component
        {
            GameObject panel = Object.Instantiate(Resources.Load<GameObject>(path), CanvasManager.GetLayer(layer));
            return panel.GetComponent<T>();
        }
    }

    public static class CanvasManager
    {
        public enum Layer
        {
            SceneUI,
        }

        private static readonly Dictionary<Layer, Transform> layers = new Dictionary<Layer, Transform>();

        public static Transform GetLayer(Layer layer)
        {
            if (!layers.ContainsKey(layer))
            {
                layers[layer] = new GameObject(layer.ToString()).transform;
            }
            return layers[layer];
        }
    }
}
