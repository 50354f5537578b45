/*
 * Walks a DirectX .x file depth-first and calls the subclass's Process on each data object before
 * its children. Load registers the templates, enumerates the top-level objects and disposes
 * everything it opened.
 */
using System.Runtime.InteropServices;

using SlimDX;
using SlimDX.Direct3D9;

namespace LorneRel
{
	public abstract class XFileFileLoader
	{
		protected abstract void Process(XFileData xdata);
		
		/// <summary>
		/// Each child is disposed once its subtree returns, so Process must not keep the XFileData
		/// it receives.
		/// </summary>
		void Parse(XFileData xdata)
		{
			Process(xdata);
			
			int count = unchecked((int)xdata.ChildCount);
			
			for (int i = 0; i < count; i++)
			{
				XFileData child = xdata.GetChild(i);
				Parse(child);
				child.Dispose();
			}
		}
		
		protected virtual void RegisterTemplates(XFile xfile)
        {
            xfile.RegisterTemplates(XFile.DefaultTemplates);
			xfile.RegisterTemplates(XFile.ExtensionTemplates);
        }
		
		public void Load(string filename)
		{
			// read the file from Direct3D
			XFile xfile = new XFile();

			RegisterTemplates(xfile);

			// load the file from the drive
			XFileEnumerationObject file = xfile.CreateEnumerationObject(filename, System.Runtime.InteropServices.CharSet.Auto);
			int count = unchecked((int)file.ChildCount);
			for (int i = 0; i < count; i++)
			{
				XFileData child = file.GetChild(i);
				Parse(child);
				child.Dispose();
			}
			file.Dispose();
			xfile.Dispose();
		}
	}
}
