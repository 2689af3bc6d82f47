/*
 * Builds a 3D kit preview by loading fixed body, kit, shoe, head and hair mesh assets and
 * exporting each to a temporary OBJ file. Each OBJ is re-imported through Assimp into a
 * HelixToolkit scene and added to the view model. Colour and normal textures are then attached as
 * Phong materials, and jersey colour maps get two image overlays composited with ImageSharp first.
 * Loading runs once, on the first Loaded event. After a render-priority dispatcher pass the camera
 * is zoomed to fit everything. The rest of the class handles the collapsible property-grid column,
 * the camera-following light and cleanup on close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Editor.Lib.Configuration;
using Editor.Lib.Exporters;
using Editor.Lib.Utilities;
using Fifa_Tool.Controls.Editors;
using HelixToolkit.SharpDX.Assimp;
using HelixToolkit.Wpf.SharpDX;
using Sdk;
using Sdk.Assets;
using Sdk.Ebx;
using Sdk.Legacy;
using Sdk.Managers;
using Sdk.Resources;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Processing;
using Point = SixLabors.ImageSharp.Point;
using Size = SixLabors.ImageSharp.Size;

namespace Fifa_Tool.Controls.Tabs
{
    /// <summary>
    ///     Interaction logic for KitPreviewEditor.xaml
    /// </summary>
    public sealed partial class KitPreviewEditor : AssetEditor
    {
        /// <summary>
        /// Guards UserControl_Loaded, because WPF can raise Loaded again when the control is
        /// re-attached; without it the meshes would be added a second time.
        /// </summary>
        private bool _hasLoaded = false;
        private Kit_Previewer.MainViewModel _viewModel;
        public Kit_Previewer.MainViewModel ViewModel
        {
            get { return _viewModel; }
            set { if (_viewModel != value) { _viewModel = value; RaisePropertyChanged(nameof(ViewModel)); } }
        }

        /// <summary>
        /// Inverts the configuration flag, so the grid starts expanded unless the configuration
        /// asks to hide it on mesh views.
        /// </summary>
        public static bool IsPropertyGridExpanded => !EditorConfiguration.Current.HidePropertyGridOnMeshView;
        protected override PropertyGrid.PropertyGrid PropertyGrid => PART_AssetPropertyGrid;

        /// <summary>
        /// Holds the column width from the last collapse so expanding restores it; stays null until
        /// the first collapse, and Expanded then falls back to 1.5 star.
        /// </summary>
        private GridLength? _propertyGridLength = null;

        public KitPreviewEditor(AssetManager assetManager, LegacyFileManager legacyFileManager) 
            : base(assetManager, legacyFileManager)
        {
            InitializeComponent();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is set before the first await, so a second Loaded raised during that await
            // returns here.
            if (_hasLoaded) return;
            _hasLoaded = true;

            // The view model must exist before LoadAllMeshes, since LoadAndProcessMesh calls
            // ViewModel.AddMesh.
            ViewModel = new Kit_Previewer.MainViewModel();
            LoadAllMeshes();

            // Awaiting an empty action at Render priority yields until the dispatcher reaches that
            // priority, so ZoomExtents below runs after the newly added meshes have had a layout
            // and render pass.
            await Dispatcher.InvokeAsync(() =>
            {
            }, DispatcherPriority.Render);

            Viewport.Camera.ZoomExtents(Viewport);
            Viewport.EnableD2DRendering = false;
            Viewport.EnableSwapChainRendering = true;
        }

        private void LoadAllMeshes()
        {
            // With genderInt fixed at 0, genderString is always "male" and the first head path is
            // always chosen.
            int genderInt = 0; // Male for now
            string genderString = (genderInt == 0) ? "male" : "female";
            var head = (genderInt == 0) ? "158000/lionel_messi_158023/var_0/head_158023_0_0_mesh" : "226000/christine_sinclair_226359/var_0/head_226359_0_0_mesh";

            // Each loader adds its mesh to the view model in call order; a loader whose mesh entry
            // is missing adds nothing and the rest still run.
            LoadJersey(genderInt, genderString, head);
            LoadShorts(genderInt, genderString, head);
            LoadSocks(genderInt, genderString, head);
            LoadShoes(genderInt, genderString, head);
            LoadHead(genderInt, genderString, head);
            LoadHair();
        }

        private void LoadJersey(int genderInt, string genderString, string head)
        {
            // The Replace calls fill the placeholders present in the template; here
            // "<GenderString>" and "<GenderInt>" become "male" and "0", and "<Head>" does not
            // occur.
            var jerseyMesh = "content/character/body/body_simhigh_0/jersey_0_adidaschippedcenter1_long_noband_tucked_regular_<GenderString>/jersey_0_13_1_0_0_0_<GenderInt>_mesh".Replace("<GenderString>", genderString).Replace("<GenderInt>", genderInt.ToString()).Replace("<Head>", head);
            LoadAndProcessMesh(jerseyMesh, "content/character/kit/kit_131500/milano_fc_131681/home_0_0/jersey_131681_0_0_color", "content/character/kit/kit_131500/milano_fc_131681/home_0_0/jersey_131681_0_0_normal");
        }

        private void LoadShorts(int genderInt, string genderString, string head)
        {
            var shortsMesh = "content/character/body/body_simhigh_0/shorts_regular_<GenderString>/shorts_0_0_<GenderInt>_mesh".Replace("<GenderString>", genderString).Replace("<GenderInt>", genderInt.ToString()).Replace("<Head>", head);
            LoadAndProcessMesh(shortsMesh, "content/character/kit/kit_0/fc_barcelona_241/home_0_0/shorts_241_0_0_color", "content/character/kit/kit_0/fc_barcelona_241/home_0_0/shorts_241_0_0_normal");
        }

        private void LoadSocks(int genderInt, string genderString, string head)
        {
            var sockMesh = "content/character/body/body_simhigh_0/socks_regular_long_<GenderString>/sock_0_2_<GenderInt>_mesh".Replace("<GenderString>", genderString).Replace("<GenderInt>", genderInt.ToString()).Replace("<Head>", head);
            LoadAndProcessMesh(sockMesh, "content/character/Kit/kit_0/fc_barcelona_241/home_0_0/socks_241_0_0_color", "content/character/Kit/kit_0/fc_barcelona_241/home_0_0/socks_241_0_0_normal");
        }

        private void LoadShoes(int genderInt, string genderString, string head)
        {
            // The shoe path has no placeholders, so the Replace calls return it unchanged.
            var shoesMesh = "content/character/shoe/shoe_317/shoe_317_mesh".Replace("<GenderString>", genderString).Replace("<GenderInt>", genderInt.ToString()).Replace("<Head>", head);
            LoadAndProcessMesh(shoesMesh, "content/character/shoe/shoe_317/shoe_317_0_color", "content/character/shoe/shoe_317/shoe_317_0_normal");
        }

        private void LoadHead(int genderInt, string genderString, string head)
        {
            // Only "<Head>" occurs here, so the head fragment from LoadAllMeshes is appended after
            // "player_" to form the full mesh path.
            var headMesh = "content/character/player/player_<Head>".Replace("<GenderString>", genderString).Replace("<GenderInt>", genderInt.ToString()).Replace("<Head>", head);
            LoadAndProcessMesh(headMesh, "content/character/player/player_158000/lionel_messi_158023/var_0/face_158023_0_0_color", "content/character/player/player_158000/lionel_messi_158023/var_0/face_158023_0_0_normal");
        }

        private void LoadHair()
        {
            var hairMesh = "content/character/player/player_158000/lionel_messi_158023/var_0/hair_158023_0_0_mesh";
            // A null normal name makes LoadAndProcessMesh skip the normal map, so hair gets only a
            // diffuse texture.
            LoadAndProcessMesh(hairMesh, "content/character/player/player_158000/lionel_messi_158023/var_0/hair_158023_0_0_color", null);
        }

        /// <summary>
        /// Hotspot holds normalised coordinates: X,Y the top-left and Z,W the bottom-right corner
        /// as fractions of the target size. Example: width 1024 with X 0.25 and Z 0.5 gives 512 -
        /// 256 = 256 pixels. Casting to int truncates the fraction.
        /// </summary>
        private static Size DetermineOverlaySizeForHotspot(int targetWidth, int targetHeight, Vector4 hotspot)
        {
            int width = (int)((targetWidth * hotspot.Z) - (targetWidth * hotspot.X));
            int height = (int)((targetHeight * hotspot.W) - (targetHeight * hotspot.Y));
            return new Size(width, height);
        }

        /// <summary>
        /// Resizes the named overlay to fill the hotspot rectangle and draws it at full opacity
        /// onto targetImage, changing it in place; returns without drawing if the texture asset is
        /// not found.
        /// </summary>
        private void ApplyOverlay(Image targetImage, string overlayTextureName, Vector4 hotspot)
        {
            using Texture overlayTexture = LoadTextureAsTexture(overlayTextureName);
            if (overlayTexture == null) return;
            MemoryStream overlayStream = TextureUtils.ConvertTextureToPngStream(overlayTexture);
            using Image overlayImage = Image.Load(overlayStream);
            Size overlaySize = DetermineOverlaySizeForHotspot(targetImage.Width, targetImage.Height, hotspot);

            overlayImage.Mutate(x => x.Resize(overlaySize));
            // The draw origin is the hotspot's top-left corner scaled to pixels, e.g. 1024 * 0.25
            // = 256 on the X axis.
            targetImage.Mutate(x => x.DrawImage(overlayImage, new Point((int)(targetImage.Width * hotspot.X), (int)(targetImage.Height * hotspot.Y)), 1.0f));
        }

        /// <summary>
        /// Pipeline for one mesh: find the EBX entry, convert it to a Helix scene via LoadMesh, add
        /// the scene root to the view model, then give every mesh node a Phong material built from
        /// the named textures. A missing entry or a failed import returns quietly.
        /// </summary>
        private void LoadAndProcessMesh(string meshName, string colourTextureName, string normalTextureName)
        {
            EbxAssetEntry entry = AssetManager.GetEbxEntry(meshName);
            if (entry == null) return;
            EbxPartition meshAsset = AssetManager.GetEbxPartition(entry);
            (HelixToolkitScene? scene, MeshSet? meshSet) = LoadMesh(meshAsset);

            if (scene == null || meshSet == null)
            {
                return;
            }

            ViewModel.AddMesh(scene.Root);
            // Runs after AddMesh, so a root whose first child holds no items throws with the scene
            // already added to the view model.
            if (scene.Root.Items[0].Items.Count == 0)
                 throw new InvalidDataException();

            for (int i = 0; i < scene.Root.ItemsCount; i++)
            {
                foreach (var item in scene.Root.Items[i].Items)
                {
                    if (item is MeshNode mesh)
                    {
                        // Textures are reloaded for every mesh node; the colour Texture is
                        // disposed at the end of each iteration once it has been converted to PNG.
                        using var colourTexture = colourTextureName == null ? null : LoadTextureAsTexture(colourTextureName);
                        var normalTexture = normalTextureName == null ? null : LoadTexture(normalTextureName);

                        // Black specular with zero shininess gives no visible highlight; gray
                        // ambient keeps unlit sides from going fully black.
                        PhongMaterial material = new()
                        {
                            AmbientColor = Colors.Gray.ToColor4(),
                            DiffuseColor = Colors.White.ToColor4(),
                            SpecularColor = Colors.Black.ToColor4(),
                            SpecularShininess = 0,
                        };

                        if (colourTexture != null)
                        {
                            MemoryStream originalStream = TextureUtils.ConvertTextureToPngStream(colourTexture);

                            // Fractional rectangles in the X,Y,Z,W layout read by
                            // DetermineOverlaySizeForHotspot.
                            var overlayHotspotAdidas = new Vector4(408871f / 1000000f, 592935f / 1000000f, 461326f / 1000000f, 653203 / 1000000f);
                            var overlayHotspotCrest = new Vector4(544300f / 1000000f, 620600f / 1000000f, 642400f / 1000000f, 668600f / 1000000f);

                            MemoryStream textureStream = new MemoryStream();

                            // Overlays are only composited onto colour maps whose asset name
                            // contains "jersey"; all other colour maps are re-encoded to PNG
                            // unchanged.
                            if (colourTextureName.Contains("jersey"))
                            {
                                // Apply overlays
                                using (var originalImage = Image.Load(originalStream))
                                {
                                    // The brand overlay is drawn first and the crest second, so
                                    // where the two rectangles overlap the crest is on top.
                                    ApplyOverlay(originalImage, "content/character/kit/kit_0/fc_barcelona_241/home_0_0/brand_jersey_241_0_0_color", overlayHotspotAdidas);
                                    ApplyOverlay(originalImage, "content/character/kit/kit_131500/milano_fc_131681/home_0_0/crest_131681_0_0_color", overlayHotspotCrest);
                                    
                                    originalImage.Save(textureStream, new PngEncoder());
                                }
                            }
                            else
                            {
                                using (var originalImage = Image.Load(originalStream))
                                {
                                    originalImage.Save(textureStream, new PngEncoder());
                                }
                            }

                            // Rewinds the stream after saving so TextureModel reads the PNG from
                            // its start.
                            textureStream.Position = 0;

                            material.DiffuseMap = new TextureModel(textureStream);
                        }

                        if (normalTexture != null)
                        {
                            material.NormalMap = new TextureModel(normalTexture);
                        }

                        mesh.Material = material;

                        // Only meshes under the first child of the root stay visible; those under
                        // later children get the same material but are hidden.
                        if (i > 0)
                        {
                            mesh.Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the texture asset's resource reference to a resource entry and returns a
        /// DDS-encoded copy in a new stream positioned at 0, which the caller owns. Returns null
        /// when the EBX entry is not found.
        /// </summary>
        private MemoryStream LoadTexture(string name)
        {
            EbxAssetEntry textureEntry = AssetManager.GetEbxEntry(name);
            if (textureEntry == null)
            {
                return null;
            }

            EbxPartition textureAsset = AssetManager.GetEbxPartition(textureEntry);
            // The primary instance is read through dynamic, and its Resource field is cast to
            // ResourceRef and then to ulong, the key GetResEntry takes.
            ulong textureSha1 = (ulong)(ResourceRef)((dynamic)textureAsset.PrimaryInstance!).Resource;
            var resEntry = AssetManager.GetResEntry(textureSha1);
            using MemoryStream rawTextureStream = AssetManager.GetResStream(resEntry);
            using var texture = new Texture(App.GameInfo, rawTextureStream, AssetManager, false);

            MemoryStream memoryStream = new MemoryStream();
            new DDSTextureExporter().Export(texture, memoryStream);

            memoryStream.Position = 0;
            return memoryStream;
        }

        /// <summary>
        /// Same lookup as LoadTexture but returns the parsed Texture itself, which the caller must
        /// dispose; null when the entry is not found.
        /// </summary>
        private Texture LoadTextureAsTexture(string name)
        {
            EbxAssetEntry textureEntry = AssetManager.GetEbxEntry(name);
            if (textureEntry == null)
            {
                return null;
            }

            EbxPartition textureAsset = AssetManager.GetEbxPartition(textureEntry);
            ulong textureSha1 = (ulong)(ResourceRef)((dynamic)textureAsset.PrimaryInstance!).Resource;
            var resEntry = AssetManager.GetResEntry(textureSha1);
            using MemoryStream rawTextureStream = AssetManager.GetResStream(resEntry);
            return new Texture(App.GameInfo, rawTextureStream, AssetManager, false);
        }

        public override List<(System.Windows.Input.KeyGesture KeyGesture, Func<Task> Action)> GetKeyGestures()
        {
            // Returns an empty list, so this editor registers no keyboard shortcuts.
            return new List<(System.Windows.Input.KeyGesture KeyGesture, Func<Task> Action)>();
        }

        private void PropertyGridExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // Skipped before load, so an Expanded event raised while the XAML initialises does not
            // resize the columns.
            if (!IsLoaded) return;

            SplitterColumn.Width = new GridLength(5);
            PropertyGridColumn.MinWidth = 25;
            PropertyGridColumn.Width = _propertyGridLength ?? new GridLength(1.5, GridUnitType.Star);
        }

        private void PropertyGridExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            _propertyGridLength = PropertyGridColumn.Width;
            // The stored width is rebuilt with a non-negative value and the same unit, which is
            // the form GridLength accepts when it is restored.
            _propertyGridLength = new GridLength(Math.Abs(_propertyGridLength.Value.Value), _propertyGridLength.Value.GridUnitType);
            SplitterColumn.Width = new GridLength(0);
            PropertyGridColumn.MinWidth = 0;
            // Auto width with zero minimum and a zero-width splitter lets the collapsed expander
            // shrink to its header.
            PropertyGridColumn.Width = GridLength.Auto;
        }

        public async override Task RefreshAsync(bool ignorePropertyGrid = false)
        {
            await base.RefreshAsync(ignorePropertyGrid);
            // Re-reads the partition for the current entry after the base refresh, so _asset
            // reflects the reloaded data.
            _asset = AssetManager.GetEbxPartition((EbxAssetEntry)AssetEntry);
        }

        private (HelixToolkitScene?, MeshSet?) LoadMesh(EbxPartition meshAsset)
        {
            // The mesh is exported to a temporary OBJ file and read back with Assimp to get a
            // HelixToolkit scene. The MeshSet is returned with it so callers can tell a failed
            // import, where both values are null.
            MeshSet meshSet = MeshSetLoader.LoadMeshSet(AssetManager, meshAsset.PrimaryInstance!);

            var meshExporter = new MeshToFbxExporter();
            string exportDir = string.Empty;
            // Every call writes the same file in the editor data folder, overwriting the previous
            // mesh.
            string tempFilePath = Path.Combine(EditorConfiguration.Current.EditorDataFolderAbsolute, "temporary_mesh.obj");
            meshExporter.Export(AssetManager, tempFilePath, "2020", "Meters", false, exportDir, "obj", Properties.Resources.AppTitle, App.Version, meshSet);

            if (!File.Exists(tempFilePath))
            {
                Serilog.Log.Error("Temporary mesh file does not exist.");
                return (null, null);
            }

            using Importer importer = new();
            importer.AssimpExceptionOccurred += (object? _, Exception e) => Serilog.Log.Error(e, "Failed to import temporary mesh due to Assimp error.");
            // Disabling vertex joining keeps the exported vertices as they are. FlipUVs inverts
            // the V coordinate of the texture coordinates.
            importer.Configuration.AssimpPostProcessSteps &= ~SharpAssimp.PostProcessSteps.JoinIdenticalVertices;
            importer.Configuration.AssimpPostProcessSteps |= SharpAssimp.PostProcessSteps.FlipUVs;
            HelixToolkitScene? scene = importer.Load(tempFilePath);

            if (scene == null)
            {
                Serilog.Log.Error("Failed to load the .obj file.");
                return (null, null);
            }

            return (scene, meshSet);
        }

        private void Camera_Changed(object sender, EventArgs e)
        {
            // Pointing the directional light along the camera's look direction keeps the visible
            // side of the model lit as the view orbits.
            MainDirectionalLight.Direction = ViewModel.Camera.LookDirection;
        }

        public override void Closed()
        {
            base.Closed();
            Viewport.EffectsManager = null;
            // The null-conditional is needed because ViewModel is only created in
            // UserControl_Loaded, which may not have run before the editor closes.
            ViewModel?.Dispose();
        }
    }
}
