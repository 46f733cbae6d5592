/*
 * Four int edges: Left, Top, Right and Bottom, stored in that order.
 */
namespace SoldaZa.App;

internal struct NativeRect
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
}
