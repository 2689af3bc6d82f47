// Stand-in for the WPF side of HelixToolkit.Wpf.SharpDX (not served here): the viewport and the
// elements the kit preview puts in it, its camera, effects manager and materials. It draws
// nothing: the viewport shows its background colour, the elements have no look of their own.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.SharpDX.Model;
using SharpDX;
using Color = System.Windows.Media.Color;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf/SharpDX", "HelixToolkit.Wpf.SharpDX")]

namespace HelixToolkit.Wpf.SharpDX;

public class Viewport3DX : ItemsControl
{
    public static readonly DependencyProperty CameraProperty = DependencyProperty.Register(
        nameof(Camera), typeof(Camera), typeof(Viewport3DX),
        new PropertyMetadata(null, (d, _) => ((Viewport3DX)d).CameraChanged?.Invoke(d, new RoutedEventArgs())));

    public static readonly DependencyProperty EffectsManagerProperty = DependencyProperty.Register(
        nameof(EffectsManager), typeof(EffectsManager), typeof(Viewport3DX));

    public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(
        nameof(BackgroundColor), typeof(Color), typeof(Viewport3DX),
        new PropertyMetadata(Colors.White, (d, e) => ((Viewport3DX)d).Background = new SolidColorBrush((Color)e.NewValue)));

    /// <summary>Raised when another camera is set.</summary>
    public event RoutedEventHandler? CameraChanged;

    public Camera? Camera
    {
        get => (Camera?)GetValue(CameraProperty);
        set => SetValue(CameraProperty, value);
    }

    public EffectsManager? EffectsManager
    {
        get => (EffectsManager?)GetValue(EffectsManagerProperty);
        set => SetValue(EffectsManagerProperty, value);
    }

    public Color BackgroundColor
    {
        get => (Color)GetValue(BackgroundColorProperty);
        set => SetValue(BackgroundColorProperty, value);
    }

    public bool ShowCoordinateSystem { get; set; }

    public bool EnableD2DRendering { get; set; }

    public bool EnableSwapChainRendering { get; set; }
}

public abstract class Element3D : FrameworkElement
{
}

public abstract class Light3D : Element3D
{
    public Color Color { get; set; }
}

public sealed class AmbientLight3D : Light3D
{
}

public sealed class DirectionalLight3D : Light3D
{
    public Vector3D Direction { get; set; }
}

public sealed class Element3DPresenter : Element3D
{
    public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
        nameof(Content), typeof(object), typeof(Element3DPresenter));

    public object? Content
    {
        get => GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }
}

/// <summary>Holds a scene graph under <see cref="SceneNode"/>.</summary>
public sealed class SceneNodeGroupModel3D
{
    public HelixToolkit.SharpDX.Model.Scene.SceneNode SceneNode { get; } = new();

    public void AddNode(HelixToolkit.SharpDX.Model.Scene.SceneNode node) => SceneNode.Items.Add(node);
}

public abstract class Camera
{
    public Point3D Position { get; set; }

    public Vector3D LookDirection { get; set; }

    public Vector3D UpDirection { get; set; }
}

public sealed class PerspectiveCamera : Camera
{
    public double FarPlaneDistance { get; set; }

    public double NearPlaneDistance { get; set; }
}

/// <summary>The renderer's shaders and states, shared by viewports; the stand-in holds none.</summary>
public sealed class EffectsManager : IDisposable
{
    public void Dispose()
    {
    }
}

public sealed class PhongMaterial : MaterialCore
{
    public Color4 AmbientColor { get; set; }

    public Color4 DiffuseColor { get; set; }

    public Color4 SpecularColor { get; set; }

    public float SpecularShininess { get; set; }

    public TextureModel? DiffuseMap { get; set; }

    public TextureModel? NormalMap { get; set; }
}

/// <summary>A texture given as an image file's stream.</summary>
public sealed class TextureModel(Stream stream)
{
    public Stream Stream { get; } = stream;
}

public static class Extensions
{
    /// <summary>Fits the camera to the scene; the stand-in has no scene bounds, so it leaves the camera as it is.</summary>
    public static void ZoomExtents(this Camera camera, Viewport3DX viewport)
    {
    }

    public static Color4 ToColor4(this Color color) => new(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
}
