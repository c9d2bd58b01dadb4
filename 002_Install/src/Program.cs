/*
 * Reads command-line words into `Utility` flags, hooks assembly resolution so referenced DLLs can
 * be loaded from bytes embedded in the resources, then runs `Form1` until it closes.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace Install
{
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] args) {
			for (int i = 0; i < args.Length; i++) {
				switch (args[i]) {
				case "config":
					// "config" consumes the following argument as its value, so it cannot be the
					// last argument.
					Utility.CommandConfig = args[i + 1];
					i++;
					break;
				case "uninstall":
					Utility.CommandUninstall = true;
					break;
				case "exitonfinish":
					Utility.CommandExitOnFinish = true;
					break;
				}
			}

			// Install dependencies here
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Form1());
		}

		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
			// "Ionic.Zip, Version=..." becomes "Ionic_Zip", the resource name that is looked up.
			// Names ending in "_resources" are declined with `null` so the default lookup
			// continues.
			string dllName = args.Name.Contains(',') ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", "");
			dllName = dllName.Replace(".", "_");

			if (dllName.EndsWith("_resources")) {
				return null;
			}

			ResourceManager rm = new ResourceManager("Install.Properties.Resources", Assembly.GetExecutingAssembly());
			byte[] bytes = (byte[])rm.GetObject(dllName);
			if (bytes == null) {
				return null;
			}
			return Assembly.Load(bytes);
		}
	}
}
