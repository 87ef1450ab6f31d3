/*
 * Gives a prefab the wood look of the vanilla wooden sword by copying that sword's first mesh
 * material onto the target's renderers. Particle renderers are skipped, so effects keep their own
 * materials. If the sword, a mesh renderer on it, or its material cannot be found, the target is
 * left unchanged.
 */
using Jotunn.Managers;
using System.Linq;
using UnityEngine;

namespace WoodenCrossbow.Utilities
{
    public static class MaterialHelper
    {
        public static void ApplyWoodenWeaponsMaterial(GameObject targetPrefab)
        {
            if (targetPrefab == null)
            {
                return;
            }

            var vanillaSword = PrefabManager.Instance.GetPrefab("SwordWood");
            if (vanillaSword == null)
            {
                return;
            }

            // Inactive children are searched as well.
            var vanillaRenderer = vanillaSword.GetComponentsInChildren<Renderer>(true)
                .FirstOrDefault(static r => r is MeshRenderer || r is SkinnedMeshRenderer);

            if (vanillaRenderer?.sharedMaterial == null)
            {
                return;
            }

            var woodMaterial = vanillaRenderer.sharedMaterial;

            var targetRenderers = targetPrefab.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in targetRenderers)
            {
                if (renderer is ParticleSystemRenderer)
                {
                    continue;
                }

                renderer.sharedMaterial = woodMaterial;
            }
        }
    }
}
