// Stand-in for the scene graph and material cores of HelixToolkit.SharpDX (not served here):
// nodes that hold their children, visibility, material and fill mode, with nothing rendered.
using SharpDX.Direct3D11;
using HelixToolkit.SharpDX.Model;
using HelixToolkit.SharpDX.Model.Scene;

namespace HelixToolkit.SharpDX.Model.Scene
{
    public class SceneNode
    {
        public List<SceneNode> Items { get; } = [];

        public int ItemsCount => Items.Count;

        public bool Visible { get; set; } = true;
    }

    public class MaterialGeometryNode : SceneNode
    {
        public MaterialCore? Material { get; set; }
    }

    public sealed class MeshNode : MaterialGeometryNode
    {
        public FillMode FillMode { get; set; } = FillMode.Solid;
    }
}

namespace HelixToolkit.SharpDX.Model
{
    public abstract class MaterialCore
    {
    }

    public sealed class PBRMaterialCore : MaterialCore
    {
        public bool RenderEnvironmentMap { get; set; }
    }
}

namespace HelixToolkit.Wpf.SharpDX.Model
{
    /// <summary>A plain material of one colour.</summary>
    public sealed class DiffuseMaterial : MaterialCore
    {
    }
}

namespace HelixToolkit.SharpDX
{
    public static class TreeTraverser
    {
        /// <summary>The node and every node below it, depth first.</summary>
        public static IEnumerable<SceneNode> Traverse(SceneNode root)
        {
            yield return root;
            foreach (SceneNode child in root.Items)
            {
                foreach (SceneNode node in Traverse(child))
                {
                    yield return node;
                }
            }
        }
    }
}
