/*
 * Plain description of one example: its folder, project file, preview image, display name,
 * editability and child examples.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Sumo.Support.Examples
{
	class Example
	{
		public Image Image { get; set; }
		public List<Example> Children { get; set; }
		public string DirPath { get; set; }
		public string FullPath { get; set; }
		public bool Editable { get; set; }
		public string Name { get; set; }
	}
}
