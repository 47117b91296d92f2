/*
 * Declares IWshShortcut, a dispatch-only COM interface embedded as a type-equivalent interop type
 * (TypeIdentifier), so no separate interop assembly is needed at run time. Each member binds by
 * its DispId: callers read or set the shortcut's arguments, description, target path and working
 * directory as BSTR strings, then call Save to persist them.
 */
namespace IWshRuntimeLibrary
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("FullName")]
    public interface IWshShortcut
    {
        [DispId(1000)]
        string Arguments { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1000)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(1000)] set; }
        [DispId(1001)]
        string Description { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1001)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(1001)] set; }
        [DispId(1005)]
        string TargetPath { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1005)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(1005)] set; }
        [DispId(1007)]
        string WorkingDirectory { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1007)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(1007)] set; }
        [DispId(0x7d1)]
        void Save();
    }
}
