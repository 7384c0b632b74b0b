using System;
using System.Runtime.InteropServices;

/// <summary>
/// The test projects run side by side on one display. The ones whose tests move the real pointer, send keys,
/// read the screen or use the clipboard take turns through this lock: the first window a test of theirs opens
/// waits for it, and the test process holds it until it ends (the kernel lets it go with the process).
/// </summary>
internal static class DisplayLock
{
	[DllImport("libc")] private static extern int open(string path, int flags, int mode);
	[DllImport("libc")] private static extern int flock(int fd, int operation);

	private static int fLock = -1;

	public static void Hold()
	{
		if (fLock != -1) return;
		fLock = open("/tmp/NordeRixSuite.Tests-display" + Environment.GetEnvironmentVariable("DISPLAY") + ".lock", 0x42 /* O_CREAT | O_RDWR */, 438);
		flock(fLock, 2 /* LOCK_EX */);
	}
}
