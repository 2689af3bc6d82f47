// Stand-in for HelixToolkit.SharpDX's Assimp importer and SharpAssimp's post-process flags (not
// served here). It imports nothing: Load gives null, as for a file it cannot read.
using HelixToolkit.SharpDX.Model.Scene;

namespace SharpAssimp
{
    [Flags]
    public enum PostProcessSteps
    {
        JoinIdenticalVertices = 0x2,
        FlipUVs = 0x800000
    }
}

namespace HelixToolkit.SharpDX.Assimp
{
    public sealed class ImporterConfiguration
    {
        public global::SharpAssimp.PostProcessSteps AssimpPostProcessSteps { get; set; }
    }

    public sealed class HelixToolkitScene(SceneNode root)
    {
        public SceneNode Root { get; } = root;
    }

    public sealed class Importer : IDisposable
    {
        /// <summary>Raised for an error of the Assimp library; the stand-in runs none.</summary>
        public event EventHandler<Exception>? AssimpExceptionOccurred { add { } remove { } }

        public ImporterConfiguration Configuration { get; } = new();

        public HelixToolkitScene? Load(string path) => null;

        public void Dispose()
        {
        }
    }
}
