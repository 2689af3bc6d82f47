// Stand-in for the game's asset system (Sdk.Managers, Sdk.Legacy, Sdk.Assets, Sdk.Ebx, Sdk.ResourceRef
// and the mesh sets of Sdk.Resources). The game's files can't be had here, so it holds no game
// data: its lookups find nothing and a mesh set has nothing in it.
using Sdk.Assets;
using Sdk.Ebx;
using Sdk.Managers;

namespace Sdk.Managers
{
    public sealed class AssetManager
    {
        public EbxAssetEntry? GetEbxEntry(string name) => null;

        /// <summary>An empty partition, with no primary instance, for an entry that holds nothing.</summary>
        public EbxPartition GetEbxPartition(EbxAssetEntry? entry) => new();

        public ResAssetEntry? GetResEntry(ulong resourceId) => null;

        public MemoryStream? GetResStream(ResAssetEntry? entry) => null;
    }
}

namespace Sdk.Legacy
{
    public sealed class LegacyFileManager
    {
    }
}

namespace Sdk.Assets
{
    public abstract class AssetEntry
    {
    }

    public sealed class EbxAssetEntry : AssetEntry
    {
    }

    public sealed class ResAssetEntry : AssetEntry
    {
    }
}

namespace Sdk.Ebx
{
    public sealed class EbxPartition
    {
        public object? PrimaryInstance { get; }
    }
}

namespace Sdk
{
    /// <summary>A reference to a game resource by its id.</summary>
    public readonly struct ResourceRef(ulong resourceId)
    {
        private readonly ulong _resourceId = resourceId;

        public static explicit operator ulong(ResourceRef resourceRef) => resourceRef._resourceId;
    }
}

namespace Sdk.Resources
{
    public sealed class MeshSet
    {
    }

    public static class MeshSetLoader
    {
        public static MeshSet LoadMeshSet(AssetManager assetManager, object meshAsset) => new();
    }
}
