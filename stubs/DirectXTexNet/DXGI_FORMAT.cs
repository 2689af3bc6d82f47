// Stand-in for DirectXTexNet's DXGI_FORMAT (the package is not served here): the values the tool
// names, with DXGI's numbers.
namespace DirectXTexNet;

public enum DXGI_FORMAT
{
    BC3_UNORM = 77
}
