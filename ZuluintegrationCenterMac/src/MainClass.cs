/*
 * Entry point: initialises AppKit, then runs the application's main event loop.
 */
using AppKit;
using Common;

namespace ZuluintegrationCenterMac
{
	class MainClass
	{
		static void Main (string[] args)
		{
			NSApplication.Init ();
			NSApplication.Main(args);
		}
	}
}
