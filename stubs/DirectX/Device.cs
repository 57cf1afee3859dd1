// Stand-in for the graphics device of Managed DirectX (Microsoft.DirectX.Direct3D), which no
// registry serves and which runs only on Windows. The device draws nothing: it lets the viewer's
// code run, while TextureLoader does the real work of loading and saving images.
using System;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware }

    public enum CreateFlags { SoftwareVertexProcessing }

    public enum SwapEffect { Discard }

    public enum DepthFormat { D16 }

    public enum TransformType { Texture0 }

    public enum Format
    {
        Unknown, R8G8B8, A8R8G8B8, R5G6B5, X1R5G5B5, A1R5G5B5, A4R4G4B4, R3G3B2, A8, A8R3G3B2,
        L8, A8L8, A4L4, Dxt1, Dxt3, Dxt5
    }

    public enum ImageFileFormat { Tga, Dds, Png, Jpg, Bmp }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
        public bool EnableAutoDepthStencil;
        public DepthFormat AutoDepthStencilFormat;
        public Control DeviceWindow;
    }

    public sealed class CustomVertex
    {
        public struct PositionTextured
        {
        }
    }

    public class Device
    {
        public Device(int adapter, DeviceType deviceType, IntPtr renderWindowHandle, CreateFlags behaviorFlags, PresentParameters presentationParameters)
        {
        }

        public void SetTransform(TransformType state, Matrix matrix)
        {
        }
    }
}
