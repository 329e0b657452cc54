// Stand-in for TextMesh Pro: a text component with its font material.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        /// <summary>
        /// A plain field here, unlike TextMesh Pro, where setting text also marks the mesh for a
        /// rebuild.
        /// </summary>
        public string text;
        public Material fontMaterial;
    }
}
