/*
 * Gives each component its own bit, so values combine with bitwise OR; for example, renderer |
 * collider = 5.
 */
using UnityEngine;

namespace lemon {
    public enum ComponentList {
        RendererComponent    = 1 << 0,
        RigidBodyComponent    = 1 << 1,
        ColliderComponent    = 1 << 2
    }
}
