/*
 * Declares user32 imports for posting window messages and registering named ones. WM_SHOWME holds
 * the identifier registered for that string during static initialization.
 */
using System;
using System.Runtime.InteropServices;

namespace BrileRex
{ 

	internal class NativeMethods
	{
		public const int HWND_BROADCAST = 0xffff;
		
		[DllImport( "user32" )]
		public static extern bool PostMessage( IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam );
		
		[DllImport( "user32" )]
		public static extern int RegisterWindowMessage( string message );
				
		public static readonly int WM_SHOWME = RegisterWindowMessage( "WM_SHOWME" );
	}
}
