// Stand-in for the optional hanging plug-in (items hung from hooks), written from what the mod
// and the tests call. Its assembly is loaded only when a host "installs" it.
using System.Collections.Generic;
using UnityEngine;

namespace HooksHangMore
{
    public static class HHM_Plugin
    {
        /// <summary>Hook offsets by item name.</summary>
        public static readonly Dictionary<string, KeyValuePair<Vector3, Vector3>> offsets = new Dictionary<string, KeyValuePair<Vector3, Vector3>>();

        /// <summary>Keeps the offsets for the item's name; answers whether they were added.</summary>
        public static bool AddAttachedOffset(string itemName, Vector3 position, Vector3 rotation)
        {
            if (offsets.ContainsKey(itemName)) return false;
            offsets[itemName] = new KeyValuePair<Vector3, Vector3>(position, rotation);
            return true;
        }
    }

    /// <summary>Places the item on the hook it hangs from, with its offsets.</summary>
    public class AttachableItem : MonoBehaviour
    {
        public Transform hook;
        public Vector3 PositionOffset { get; set; }
        public Vector3 RotationOffset { get; set; }

        void LateUpdate()
        {
            if (hook == null) return;
            transform.position = hook.TransformPoint(PositionOffset);
            transform.rotation = hook.rotation * Quaternion.Euler(RotationOffset);
        }
    }
}
