/*
 * Holds a graph definition with its numeric ID, active flag and description, plus every field that
 * Graph carries.
 */
namespace Model
{
    public class GraphSettings
	{
		public int GraphID { get; set; }
		public string GraphType { get; set; }
		public string GraphTitle { get; set; }
		public string GraphQuery { get; set; }
		public int Active { get; set; }
		public string GraphDescription { get; set; }
		public string GraphX { get; set; }
		public string GraphY { get; set; }
	}
}
