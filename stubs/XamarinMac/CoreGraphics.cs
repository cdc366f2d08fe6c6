// Stands in for macOS CoreGraphics: the app only names the namespace, so it holds no public type.
namespace CoreGraphics
{
	internal struct CGPoint
	{
	}
}
