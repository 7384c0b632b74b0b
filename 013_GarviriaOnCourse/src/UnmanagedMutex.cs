/*
 * A mutex shared by all processes of one user, named after the product: it tells the first
 * instance of the application from later launches. It is an exclusive lock on a file in the temp
 * folder, held for the life of the process (the system drops it when the process ends, even on a
 * crash), because named mutexes do not reach across processes under Mono.
 */
using System;
using System.IO;

namespace Garviria.OnCourse
{
	public class UnmanagedMutex
	{
		private string fPath;
		private FileStream fStream;
		private bool fLocked;

		public UnmanagedMutex(string name)
		{
			fPath = Path.Combine(Path.GetTempPath(), name + "-" + Environment.UserName + ".lock");
		}

		public void Create()
		{
			if (fStream == null)
			{
				fStream = new FileStream(fPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
			}
		}

		/// <summary>
		/// Takes the lock without waiting; false when another process holds it.
		/// </summary>
		public bool Lock()
		{
			try
			{
				fStream.Lock(0, 1);
				fLocked = true;
			}
			catch (IOException)
			{
				fLocked = false;
			}
			return fLocked;
		}

		public void Release()
		{
			if (fStream != null)
			{
				if (fLocked)
				{
					fStream.Unlock(0, 1);
					fLocked = false;
				}
				fStream.Close();
				fStream = null;
			}
		}
	}
}
