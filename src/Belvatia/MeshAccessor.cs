/*
 * Gives a MeshFilter its own editable mesh instance and writes changes back to it. It follows the
 * same Attach, edit, reassign and destroy cycle as MaterialAccessor, and the instance read in Init
 * is destroyed together with the component.
 */
using System;
using UnityEngine;

namespace Belvatia
{
    public class MeshAccessor : MonoBehaviour
    {
        /// <summary>
        /// Only Init sets this field, so GetMesh's setter and With throw on an accessor not created
        /// through Attach.
        /// </summary>
        protected MeshFilter meshFilter;
        private Mesh instancedMesh;
        private Mesh mesh;

        public Mesh GetMesh
        {
            get => mesh;
            set
            {
                mesh = value;
                meshFilter.mesh = mesh;
            }
        }

        // 使用例
        // meshAccessor
        //					.With( (mesh) =>	{
        //						mesh.SetUVs( 0, newUVs.ToList() );
        //					});
        public void With(Action<Mesh> action)
        {
            if (action != null)
            {
                action(mesh);
            }

            // Reassigned even when action is null, so the filter afterwards uses the edited or
            // replaced mesh.
            meshFilter.mesh = mesh;
        }

        /// <summary>
        /// Reading MeshFilter.mesh makes Unity clone the shared mesh for this filter. The clone is
        /// kept both as the working mesh and as the one OnDestroy destroys.
        /// </summary>
        private void Init(MeshFilter meshFilter)
        {
            this.meshFilter = meshFilter;

            // glメッシュインスタンス化
            instancedMesh = meshFilter.mesh;

            // get
            mesh = meshFilter.mesh;
        }

        #region Factory

        public static MeshAccessor Attach(MeshFilter meshFilter)
        {
            if (meshFilter == null) return null;

            var meshAccessor = meshFilter.GetComponent<MeshAccessor>();
            // After Init the filter already holds the accessor's mesh, so a match here reuses the
            // accessor. A mismatch, such as a mesh swapped onto the filter directly, adds another
            // accessor.
            if (meshAccessor != null &&
                meshAccessor.mesh == meshFilter.mesh)
            {
                return meshAccessor;
            }

            meshAccessor = meshFilter.gameObject.AddComponent<MeshAccessor>();
            meshAccessor.Init(meshFilter);

            return meshAccessor;
        }

        public static MeshAccessor Attach(GameObject gameObjectHasMeshFilter)
        {
            var meshFilter = gameObjectHasMeshFilter.GetComponent<MeshFilter>();

            // A missing MeshFilter is logged, and Attach(null) then returns null.
            if (meshFilter == null)
            {
                Debug.LogError(gameObjectHasMeshFilter.name + " has no MeshFilter.",
                    gameObjectHasMeshFilter);
            }

            return Attach(meshFilter);
        }

        #endregion

        #region UnityMessage

        private void OnDestroy()
        {
            if (instancedMesh == null) return;

            Destroy(instancedMesh);
        }

        #endregion
    }
}
