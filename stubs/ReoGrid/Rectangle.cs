// Replacement for ReoGrid's Rectangle (unvell.ReoGrid.Graphics; ReoGrid is not served by NuGet): a rectangle in
// float coordinates, with the members the add-in's grid layout calls.
namespace unvell.ReoGrid.Graphics
{
	public struct Rectangle
	{
		public Rectangle(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public float X { get; }

		public float Y { get; }

		public float Width { get; }

		public float Height { get; }

		public float GetTop() => Y;
	}
}
