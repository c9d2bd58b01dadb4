/*
 * Names an image file, plus the name and description ReportMaker writes into the picture's drawing
 * properties.
 */
namespace Sumo.Support.Reporting
{
    internal class FillingImage
    {
        public string FileName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public FillingImage(string filename, string name, string description)
        {
            FileName = filename;
            Name = name;
            Description = description;
        }
    }
}
