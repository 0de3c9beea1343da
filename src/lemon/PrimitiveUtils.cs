/*
 * Builds an empty parent with a primitive child placed at offset, so the parent's position acts as
 * the primitive's pivot. The child's collider is queued for destruction, and the method returns
 * the parent.
 */
using System;

namespace lemon
{
    using UnityEngine;

    public class PrimitiveUtils
    {
        public static GameObject GeneratePivoted(PrimitiveType primitiveType, Vector3 offset)
        {
            GameObject go = new GameObject();
            UnityEngine.Object.Destroy(go.GetComponent<Collider>());

            var mesh = GameObject.CreatePrimitive(primitiveType);
            UnityEngine.Object.Destroy(mesh.GetComponent<Collider>());
            mesh.transform.ResetLocal();

            mesh.transform.parent = go.transform;
            mesh.transform.localPosition = offset;

            return go;
        }
    }
}
