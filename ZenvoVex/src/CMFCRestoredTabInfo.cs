/*
 * The string at the start of the 24-byte struct is copied through a fresh handle and the remaining
 * 20 bytes are copied raw. The destructor releases only that handle.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct CMFCRestoredTabInfo
{
    // Methods
    [SpecialName]
    public unsafe static void ctor(CMFCRestoredTabInfo* self, CMFCRestoredTabInfo* other)
    {
        NativeModule.CopyRestoredTabInfo(self, other);
    }

    [SpecialName]
    public unsafe static void dtor(CMFCRestoredTabInfo* self)
    {
        NativeModule.destructor((ATL.StringData*)self);
    }
}
