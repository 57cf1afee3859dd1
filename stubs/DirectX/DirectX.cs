// Stand-in for the namespace Microsoft.DirectX of Managed DirectX, which no registry serves and
// which runs only on Windows: only the members that the viewer calls.
using System;

namespace Microsoft.DirectX
{
    public class DirectXException : Exception
    {
    }

    /// <summary>
    /// A transform; the stand-in device draws nothing, so it carries no values.
    /// </summary>
    public struct Matrix
    {
    }
}
