/*
 * Holds one active graph's type, title, stored query text and axis column names.
 */
namespace Model
{
    public class Graph
	{
		public string GraphType { get; set; }
		public string GraphTitle { get; set; }
		public string GraphQuery { get; set; }
		public string GraphX { get; set; }
		public string GraphY { get; set; }
    }
}
