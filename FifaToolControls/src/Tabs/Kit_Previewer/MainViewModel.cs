/*
 * Holds the scene and display settings for a 3D kit preview. AddMesh puts nodes into one shared
 * group and records which mesh nodes belong to each LOD. ApplySettingsToAllMeshes then shows only
 * the current LOD's meshes and applies the wireframe and texture settings. The texture toggle
 * swaps every mesh's material for a plain diffuse one and keeps the originals in _materials for
 * restoring.
 */
using System;
using System.Collections.Generic;
using HelixToolkit.SharpDX.Model;
using HelixToolkit.SharpDX.Model.Scene;
using HelixToolkit.Wpf.SharpDX;
using HelixToolkit.Wpf.SharpDX.Model;
using SharpDX.Direct3D11;
using System.Linq;
using System.Windows.Media;

namespace Fifa_Tool.Controls.Tabs.Kit_Previewer
{
    public sealed class MainViewModel : Controls.Tabs.Mesh_Editor.BaseViewModel
    {
        /// <summary>
        /// When the value changes, the flag is pushed to every PBR material in the scene; other
        /// materials are left as they are. Defaults to true.
        /// </summary>
        public bool RenderEnvironmentMap
        {
            set
            {
                if (Set(ref field, value))
                {
                    foreach (var sceneNode in HelixToolkit.SharpDX.TreeTraverser.Traverse(GroupModel.SceneNode))
                    {
                        if (sceneNode is MaterialGeometryNode { Material: PBRMaterialCore pbrMaterial })
                        {
                            pbrMaterial.RenderEnvironmentMap = value;
                        }
                    }
                }
            }
            get;
        } = true;

        bool backgroundToggle;


        public SceneNodeGroupModel3D GroupModel { get; } = new SceneNodeGroupModel3D();
        /// <summary>
        /// Original materials keyed by mesh, filled when textures are turned off and read when they
        /// are turned back on.
        /// </summary>
        readonly Dictionary<MeshNode, MaterialCore> _materials = [];

        public bool BackgroundToggle
        {
            get => backgroundToggle;
            set
            {
                if (backgroundToggle == value)
                    return;
                backgroundToggle = value;
                RaisePropertyChanged(nameof(BackgroundToggle));
                // BackgroundColor is computed from this flag, so its change must be announced too.
                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }

        /// <summary>
        /// Light grey (230) when the toggle is on, dark grey (41) when it is off.
        /// </summary>
        public Color BackgroundColor => BackgroundToggle ? Color.FromRgb(230, 230, 230) : Color.FromRgb(41, 41, 41);



        bool wireframe;
        public bool Wireframe
        {
            get => wireframe;
            set
            {
                if (wireframe == value)
                    return;
                wireframe = value;
                // ApplySettingsToAllMeshes shows the nodes that AddMesh listed for CurrentLod.
                ApplySettingsToAllMeshes();
            }
        }

        bool textures = true;
        /// <summary>
        /// The index is the LOD number; each list holds the mesh nodes of that LOD from every mesh
        /// added so far.
        /// </summary>
        readonly List<List<SceneNode>> _lodNodes = [];

        public bool Textures
        {
            get => textures;
            set
            {
                if (textures == value)
                    return;
                textures = value;

                // Breadth-first walk over every node under the scene root, so nested meshes are
                // reached too.
                Queue<SceneNode> queue = new();

                queue.Enqueue(GroupModel.SceneNode);

                while (queue.TryDequeue(out var current))
                {
                    foreach (var item in current.Items)
                        queue.Enqueue(item);

                    if (current is not MeshNode meshNode)
                        continue;

                    if (value)
                    {
                        // Meshes with no stored material keep the one they have.
                        if (_materials.TryGetValue(meshNode, out var mat))
                        {
                            meshNode.Material = mat;
                        }
                    }
                    else
                    {
                        // Each mesh's material is stored for later restore, then the mesh gets its
                        // own plain material.
                        _materials[meshNode] = meshNode.Material;
                        meshNode.Material = new DiffuseMaterial();
                    }
                }
            }
        }

        int lodCount;
        public int LodCount
        {
            get => lodCount;
            private set
            {
                if (lodCount == value)
                    return;
                lodCount = value;
                RaisePropertyChanged(nameof(LodCount));
            }
        }

        /// <summary>
        /// Setting this alone changes no visibility. It takes effect at the next
        /// ApplySettingsToAllMeshes call, which in this class only the Wireframe setter makes.
        /// </summary>
        public int CurrentLod { get; set; }

        public MainViewModel()
        {
            this.EffectsManager = App.SharedEffectsManager;
            // The camera sits at the origin looking along (0, -1, -1) and draws from 0.1 to 200
            // units.
            Camera = new PerspectiveCamera
            {
                Position = new System.Windows.Media.Media3D.Point3D(0, 0, 0),
                LookDirection = new System.Windows.Media.Media3D.Vector3D(0, -1, -1),
                UpDirection = new System.Windows.Media.Media3D.Vector3D(0, 1, 0),
                FarPlaneDistance = 200,
                NearPlaneDistance =  0.1
            };
        }

        /// <summary>
        /// Adds the node to the scene. Each top-level group under it is one LOD, and its mesh nodes
        /// join that LOD's list of visible nodes.
        /// </summary>
        public void AddMesh(SceneNode sceneNode)
        {
            GroupModel.AddNode(sceneNode);
            for (int lod = 0; lod < sceneNode.ItemsCount; lod++)
            {
                // Lists grow on demand: a first mesh with three groups makes three lists, and a
                // second mesh with two groups adds to lists 0 and 1, leaving LodCount at 3.
                if (lod == _lodNodes.Count)
                    _lodNodes.Add([]);
                _lodNodes[lod].AddRange(HelixToolkit.SharpDX.TreeTraverser.Traverse(sceneNode.Items[lod]).OfType<MeshNode>());
            }
            LodCount = _lodNodes.Count;
        }

        void ApplySettingsToAllMeshes(SceneNode rootNode = null)
        {
            // CurrentLod must index an existing list, so at least one mesh must have been added
            // first. The set gives quick membership checks for each node.
            HashSet<SceneNode> currentLodNodes = new(_lodNodes[CurrentLod]);

            foreach (var node in HelixToolkit.SharpDX.TreeTraverser.Traverse(rootNode ?? GroupModel.SceneNode))
            {
                if (node is not MeshNode meshNode)
                    continue;

                ApplySettingsToMesh(meshNode, currentLodNodes);
            }
        }

        void ApplySettingsToMesh(MeshNode meshNode, HashSet<SceneNode> currentLodNodes)
        {
            ArgumentNullException.ThrowIfNull(meshNode);
            // Meshes outside the current LOD's list are hidden.
            meshNode.Visible = currentLodNodes.Contains(meshNode);
            meshNode.FillMode = Wireframe ? FillMode.Wireframe : FillMode.Solid;

            if (Textures)
            {
                if (_materials.TryGetValue(meshNode, out var mat))
                {
                    meshNode.Material = mat;
                }
            }
            else
            {
                // Assigns a fresh plain material without touching _materials.
                meshNode.Material = new DiffuseMaterial();
            }
        }
    }
}
