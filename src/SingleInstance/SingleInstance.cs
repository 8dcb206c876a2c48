namespace SingleInstance
{
	using System;
	using System.IO;
	using System.Windows.Forms;

	/// <summary>
	/// Runs the program's main form once per user: a second start while the first runs opens no
	/// window. The first instance holds a lock on a file in the user's local application data folder;
	/// the lock is the operating system's, so it is seen by every process and falls when the first
	/// one ends.
	/// </summary>
	public static class SingleInstance
	{
		public static void Run(Form mainForm)
		{
			string lockFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			Directory.CreateDirectory(lockFolder);
			string lockPath = Path.Combine(lockFolder, Application.ProductName + ".lock");
			using (FileStream lockFile = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
			{
				try
				{
					lockFile.Lock(0, 1);
				}
				catch (IOException)
				{
					return;
				}
				Application.Run(mainForm);
			}
		}
	}
}
