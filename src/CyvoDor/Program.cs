/*
 * Starts the main form through SingleInstance.Run, passing the first command-line argument when
 * there is one; any further arguments are ignored.
 */
namespace CyvoDor
{
	using System;
	using System.Windows.Forms;
	using SingleInstance;

	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] arg)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			if (arg.Length > 0)
			{
				SingleInstance.Run(new CyvoDor.FormMain(arg[0]));
			}
			else
			{
				SingleInstance.Run(new CyvoDor.FormMain());
			}
		}
	}
}
