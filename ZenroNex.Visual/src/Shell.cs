/*
 * Fetches shell icons for folders, files, extensions and paths through SHGetFileInfo, imported
 * from coredll.dll. The public methods choose only the path string, the file attributes and the
 * flags. get_icon adds the icon and size flags, makes the call, copies the result into a managed
 * Icon and destroys the native handle. A zero return raises Win32Exception, which picks up the
 * last Win32 error because the import sets SetLastError.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.IO;


namespace ZenroNex.Visual
{
	public static class Shell
	{
		private class Platform
		{
			public const int MAX_PATH = 260; 
			public const int NAME_SIZE = 80;  
			public const UInt32 SHGFI_ICON = 0x000000100;     
			public const UInt32 SHGFI_DISPLAYNAME = 0x000000200;     
			public const UInt32 SHGFI_TYPENAME = 0x000000400;     
			public const UInt32 SHGFI_ATTRIBUTES = 0x000000800;     
			public const UInt32 SHGFI_ICONLOCATION = 0x000001000;     
			public const UInt32 SHGFI_EXETYPE = 0x000002000;     
			public const UInt32 SHGFI_SYSICONINDEX = 0x000004000;     
			public const UInt32 SHGFI_LINKOVERLAY = 0x000008000;     
			public const UInt32 SHGFI_SELECTED = 0x000010000;     
			public const UInt32 SHGFI_ATTR_SPECIFIED = 0x000020000;     
			public const UInt32 SHGFI_LARGEICON = 0x000000000;     
			public const UInt32 SHGFI_SMALLICON = 0x000000001;     
			public const UInt32 SHGFI_OPENICON = 0x000000002;     
			public const UInt32 SHGFI_SHELLICONSIZE = 0x000000004;     
			public const UInt32 SHGFI_PIDL = 0x000000008;     
			public const UInt32 SHGFI_USEFILEATTRIBUTES = 0x000000010;     
			public const UInt32 SHGFI_ADDOVERLAYS = 0x000000020;     
			public const UInt32 SHGFI_OVERLAYINDEX = 0x000000040;     
			public const UInt32 FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
			public const UInt32 FILE_ATTRIBUTE_NORMAL = 0x00000080;

		
			[DllImport("coredll.dll", SetLastError = true)]
			public static extern IntPtr SHGetFileInfo(
				string pszPath,
				UInt32 dwFileAttributes,
				ref SHFILEINFO psfi,
				UInt32 cbFileInfo,
				UInt32 uFlags
				);

			[DllImport("coredll.dll")]
			public static extern int DestroyIcon(
				IntPtr h
				);

			/// <summary>
			/// Field order and string buffer sizes must match the native structure, since its
			/// marshalled size is passed as cbFileInfo.
			/// </summary>
			public struct SHFILEINFO
			{
				public IntPtr hIcon;
				public Int32  iIcon;
				public UInt32 dwAttributes;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
				public string szDisplayName;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = NAME_SIZE)]
				public string szTypeName;
			};
		}

		public static Icon get_folder_icon_generic(FolderState state, IconSize size)
		{
			// With SHGFI_USEFILEATTRIBUTES the shell acts as if the path exists with the given
			// attributes, so "\\" plus the directory attribute yields the generic folder icon.
			UInt32 flags = Platform.SHGFI_USEFILEATTRIBUTES;
			if (state == FolderState.OPENED)
				flags |= Platform.SHGFI_OPENICON;

			return get_icon("\\", size, flags, Platform.FILE_ATTRIBUTE_DIRECTORY);
		}

		public static Icon get_file_icon_generic(IconSize size)
		{
			return get_icon("\\", size, Platform.SHGFI_USEFILEATTRIBUTES, Platform.FILE_ATTRIBUTE_NORMAL);
		}

		public static Icon get_file_icon_by_extension(string path_or_ext, IconSize size)
		{
			bool has_extension = false;

			// GetExtension keeps the dot, so "report.txt" gives ".txt". A name with no extension,
			// or a bare "txt", gives an empty string and falls back to the generic file icon.
			string ext = Path.GetExtension(path_or_ext);
			if (!String.IsNullOrEmpty(ext))
				has_extension = true;

			Icon result;
			if (has_extension)
				result = get_icon(ext, size, Platform.SHGFI_USEFILEATTRIBUTES, Platform.FILE_ATTRIBUTE_NORMAL);
			else
				result = get_file_icon_generic(size);

			return result;
		}

		public static Icon get_path_icon(string path, IconSize size)
		{
			// With no SHGFI_USEFILEATTRIBUTES flag the shell looks at the real path, so it must
			// exist or the call fails and throws.
			return get_icon(path, size, 0, Platform.FILE_ATTRIBUTE_NORMAL);
		}

		private static Icon get_icon(string path, IconSize size, UInt32 flags, UInt32 attrs)
		{
			Icon icon = null;

			// SHGFI_LARGEICON is zero, so LARGE adds no size bit and anything else adds the
			// small-icon bit.
			flags |= Platform.SHGFI_ICON | (size == IconSize.LARGE ? Platform.SHGFI_LARGEICON : Platform.SHGFI_SMALLICON);

			Platform.SHFILEINFO shfi = new Platform.SHFILEINFO();

			IntPtr result = Platform.SHGetFileInfo(
				path,
				attrs,
				ref shfi,
				(UInt32)Marshal.SizeOf(shfi),
				flags);

			if (result != IntPtr.Zero)
			{
				// The caller gets the clone, and the handle filled in by SHGetFileInfo is released
				// right after.
				icon = (Icon)Icon.FromHandle(shfi.hIcon).Clone();
				Platform.DestroyIcon(shfi.hIcon);
			}
			else
			{
				throw new Win32Exception();
			}

			return icon;
		}


		public enum FolderState { OPENED, CLOSED }
		public enum IconSize { SMALL, LARGE }
	}
}
