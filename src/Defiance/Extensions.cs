/*
 * Unity helpers: AsText gives an enum value's declared name, GetBoundsWithChildren merges the
 * world bounds of a GameObject's enabled renderers, and FocusOn uses those bounds with a camera's
 * field of view to compute a position set back from the object.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Defiance
{
    public static class Extensions
    {
        public static string AsText<T>(this T value) where T : Enum
        {
            // Enum.GetName returns null when the value matches no declared member, such as a
            // combined flags value.
            return Enum.GetName(typeof(T), value);
        }

        //https://forum.unity.com/threads/center-camera-on-object.19161/
        //https://forum.unity.com/threads/how-to-calculate-the-bounding-box-for-a-game-object-with-children.86619/
        public static Bounds GetBoundsWithChildren(this GameObject gameObject)
        {
            Renderer baseObjectRender = gameObject.GetComponent<Renderer>();
            // GetComponentsInChildren also returns the object's own renderer, so that renderer is
            // encapsulated again below when it is enabled, which leaves the bounds unchanged.
            Renderer[] targetChildObjectRenders = gameObject.GetComponentsInChildren<Renderer>();

            // The object's own renderer is used as the starting bounds even when it is disabled;
            // without one, the first enabled child is used, and with no enabled renderer the
            // bounds are empty.
            Bounds bounds =
                baseObjectRender != null ? baseObjectRender.bounds : targetChildObjectRenders.FirstOrDefault(x => x.enabled)?.bounds ?? new Bounds();

            if (targetChildObjectRenders.Length > 0) {
                foreach (Renderer childRend in targetChildObjectRenders) {
                    if (childRend.enabled) {
                        bounds.Encapsulate(childRend.bounds);
                    }
                }
            }

            return bounds;
        }

        //https://forum.unity.com/threads/center-camera-on-object.19161/
        public static Vector3 FocusOn(this Camera camera, GameObject focusedObject, float marginPercentage, float overTime = 0)
        {
            Bounds bounds = focusedObject.GetBoundsWithChildren();
            // The bounds' half-diagonal is scaled by the margin and divided by the sine of half
            // the vertical field of view; for example, extents magnitude 2, margin 1.5 and
            // fieldOfView 60 give 3 / 0.5 = 6.
            float distance = (bounds.extents.magnitude * marginPercentage) / Mathf.Sin(Mathf.Deg2Rad * camera.fieldOfView / 2.0f);
            // The offset is taken along world forward rather than the camera's facing. The camera
            // is not moved; the caller receives the position.
            Vector3 movement = focusedObject.transform.position - (Vector3.forward * distance);

            return movement;
        }
    }
}
