/*
 * Wraps a Renderer's per-object material copies so callers can edit them and push them back.
 * Attach finds or adds the component and runs Init, which reads Renderer.materials and so makes
 * the renderer use instanced copies. The edit methods pass the cached array to a callback and then
 * reassign it to the renderer. OnDestroy destroys the instances captured at Init.
 */
using System;
using UnityEngine;

namespace Belvatia
{
    public class MaterialAccessor : MonoBehaviour
    {
        /// <summary>
        /// Only Init sets this field. A component added any way other than Attach has a null
        /// renderer, so the edit methods and the Materials setter throw on it.
        /// </summary>
        protected Renderer rndr;
        private Material[] instancedMaterials;

        private Material[] materials;

        public Material[] Materials
        {
            get => materials;
            set
            {
                // Assigning a new array replaces both the cached array and the renderer's
                // materials. OnDestroy still only destroys the instances captured at Init.
                materials = value;
                rndr.materials = materials;
            }
        }

        // MaterialAccessor.Attach(renderer)
        //			.With( materials => {
        //				materials[0].SetColor("_Color", targetColor);
        //				materials[1].SetColor("_Color", targetColor);
        //			});
        public void With(Action<Material[]> action)
        {
            if (action != null)
            {
                action(materials);
            }

            // Reassigning after the callback makes element replacements inside the array reach the
            // renderer. This happens even when action is null.
            rndr.materials = materials;
        }

        // MaterialAccessor.Attach(renderer)
        //			.ForEach( material => material.SetColor("_Color", targetColor) );
        public void ForEach(Action<Material> action)
        {
            for (var i = 0; i < materials.Length; i++)
            {
                if (action != null)
                {
                    action(materials[i]);
                }
            }

            rndr.materials = materials;
        }

        // MaterialAccessor.Attach(renderer)
        //			.ForEachWithIndex( (material, index) => {
        //				if( index == 0 ) return;
        //				material.SetColor("_Color", targetColor);
        //			});
        public void ForEachWithIndex(Action<Material, int> action)
        {
            for (var i = 0; i < materials.Length; i++)
            {
                if (action != null)
                {
                    action(materials[i], i);
                }
            }

            rndr.materials = materials;
        }

        /// <summary>
        /// Reading Renderer.materials makes Unity give this renderer its own material copies. Both
        /// reads are kept: one as the array OnDestroy cleans up, the other as the working array.
        /// </summary>
        private void Init(Renderer renderer)
        {
            rndr = renderer;

            // インスタンス化
            instancedMaterials = rndr.materials;

            // get
            materials = rndr.materials;
        }

        #region Factory

        public static MaterialAccessor Attach(Renderer renderer)
        {
            if (renderer == null) return null;

            var materialAccess =
                renderer.GetComponent<MaterialAccessor>();
            // Reuses an existing accessor only if it was initialised for this same renderer.
            // GetComponent returns only the first accessor on the object, so in any other case a
            // further accessor is added.
            if (materialAccess != null &&
                materialAccess.rndr == renderer)
            {
                return materialAccess;
            }

            materialAccess =
                renderer.gameObject.AddComponent<MaterialAccessor>();
            materialAccess.Init(renderer);

            return materialAccess;
        }

        public static MaterialAccessor Attach(GameObject gameObjectHasRenderer)
        {
            var renderer =
                gameObjectHasRenderer.GetComponent<Renderer>();

            // Without a Renderer, the error is logged and Attach(null) then returns null.
            if (renderer == null)
            {
                Debug.LogError(gameObjectHasRenderer.name + " has no Renderer.",
                    gameObjectHasRenderer);
            }

            return Attach(renderer);
        }

        #endregion

        #region  UnityMessage

        private void OnDestroy()
        {
            // Nothing is destroyed when Init never ran.
            if (instancedMaterials == null) return;

            for (var i = 0; i < instancedMaterials.Length; i++)
            {
                Destroy(instancedMaterials[i]);
            }
        }

        #endregion
    }
}
