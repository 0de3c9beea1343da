/*
 * Creates a new GameObject with one added component, optionally named, and returns the component
 * rather than the object. The extension method recolours every active Renderer on an object and
 * its children.
 */
using UnityEngine;

namespace lemon
{
    public static class GameObjectUtils
    {
        public static T GenerateObjectWithComponent<T>() where T : UnityEngine.Component
        {
            GameObject go = new GameObject();
            return go.AddComponent<T>();
        }

        public static T GenerateObjectWithComponent<T>(string name) where T : UnityEngine.Component
        {
            GameObject go = new GameObject(name);
            return go.AddComponent<T>();
        }

        public static void SetChildrenColor(this GameObject gameObject, Color color)
        {
            var meshRenders = gameObject.GetComponentsInChildren<Renderer>();

            for (int i = 0; i < meshRenders.Length; i++)
            {
                var rendered = meshRenders[i];
                // Setting .material gives each renderer its own material instance, so shared
                // materials are left unchanged.
                rendered.material.color = color;
            }
        }
    }
}
