// Stand-in for the tool's exporters on the game's formats (Editor.Lib.Exporters). The game's mesh
// and texture data can't be had here, so there is nothing to write: they write no file and no bytes.
using Sdk.Managers;
using Sdk.Resources;

namespace Editor.Lib.Exporters;

public sealed class MeshToFbxExporter
{
    public void Export(AssetManager assetManager, string filePath, string formatVersion, string units, bool flattenHierarchy,
        string exportDirectory, string fileType, string creatorName, string creatorVersion, MeshSet meshSet)
    {
    }
}

public sealed class DDSTextureExporter
{
    public void Export(Texture texture, Stream output)
    {
    }
}
